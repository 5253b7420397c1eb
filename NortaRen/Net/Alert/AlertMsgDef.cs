/*
 * Holds the fixed strings and the message-type enum for the alert message format: element tag
 * names, the one attribute name, a separate set of key names, and the kinds of message an
 * AlertMsgObj can carry. AlertMsgObj takes ITEM, MEMBER and the KEY attribute name from here when
 * it builds and reads item elements, so changing those three values changes what it accepts and
 * writes. All values are compile-time constants, so any other assembly that uses them has them
 * copied in at build time and must be rebuilt to see a change.
 */
namespace NortaRen.Net.Alert
{
    public class AlertMsgDef
    {
        #region XML constants

        /// <summary>
        /// Element names for the message XML; XML names are case-sensitive, so each value must
        /// match the text in the documents exactly.
        /// </summary>
        public static class AlertTAG
        {
            /// <summary>
            /// Named as the root tag; AlertMsgObj itself only builds the ITEM level and below, so
            /// it does not use this or MSG_HEAD and MSG_DATA.
            /// </summary>
            public const string MSG_ROOT = "seldeno_msg";
            public const string MSG_HEAD = "header";
            public const string MSG_DATA = "data";
            /// <summary>
            /// AlertMsgObj.AddItem keeps only elements with this local name, and GetItem gives new
            /// items this name.
            /// </summary>
            public const string ITEM = "item";
            public const string SUBITEM = "subitem";
            /// <summary>
            /// Each member element holds one field under its key attribute; GetMembers reads only
            /// members whose direct parent is named ITEM, so members nested under a SUBITEM element
            /// are not returned.
            /// </summary>
            public const string MEMBER = "member";
            
            // Message tags
            public const string MSG_TYPE = "msg_type";
            public const string MSG_ID = "msg_id";
            public const string USER_ID = "user_id";
            public const string PASSWORD = "password";
            public const string SESSION_ID = "session_id";
            public const string TOTAL_RECORD = "total_record";
            public const string STATUS = "status";
            public const string STATUS_INFO = "status_info";
            public const string ALERT_CATEGORY = "alert_category";
            public const string ALERT_SECTOR = "alert_sector";
            public const string CRITERIA = "criteria";
            public const string CRITERION = "criterion";
            public const string CRITERION_ID = "criterion_id";
            public const string COND_SETS = "cond_sets";
            public const string COND_SET = "cond_set";
            public const string COND_SET_ID = "cond_set_id";
            public const string COND_ID = "cond_id";
            public const string INPUT_SETS = "input_sets";
            public const string INPUT_SET = "input_set";
            public const string INPUT_SET_ID = "input_set_id";
            public const string INPUT_ID = "input_id";
            public const string PAGE_TYPE_SETS = "page_type_sets";
            public const string PAGE_TYPE_SET = "page_type_set";
            public const string PAGE_TYPE_SET_ID = "page_type_set_id";
            public const string PAGE_TYPE_ID = "page_type_id";
            public const string PAGE_TYPE = "page_type";
            public const string PAGE_DETAILS = "page_details";
            public const string PAGE_LINK = "page_link";
            public const string PAGE = "page";
            public const string CAT_ID = "cat_id";
            public const string NAME_EN = "eng_name";
            public const string NAME_TC = "chi_name";
            public const string NAME_SC = "schi_name";
            public const string SNAME_EN = "eng_sname";
            public const string SNAME_TC = "chi_sname";
            public const string SNAME_SC = "schi_sname";
            public const string MNAME_EN = "eng_mname";
            public const string MNAME_TC = "chi_mname";
            public const string MNAME_SC = "schi_mname";
            public const string NAME = "name";
            public const string XML_NAME = "xml_name";
            public const string DISPLAY_NAME = "display_name";
            public const string SHORT_NAME = "short_name";
            public const string LONG_SHORT_ID = "long_sort_id";
            public const string GROUP_ID = "group_id";
            public const string EFFECTIVE = "effective";
            public const string IND_ID = "ind_id";
        }

        /// <summary>
        /// Attribute names; KEY is the only one, and AlertMsgObj puts it on every member element it
        /// creates to hold the field name.
        /// </summary>
        public static class AlertATT
        {
            public const string KEY = "key";
        }

        /// <summary>
        /// A set of field names kept apart from AlertTAG; some values repeat a tag value exactly
        /// (SESSION_ID, CRITERION_ID, INPUT_ID, COND_ID, PAGE), so either constant matches the same
        /// text.
        /// </summary>
        public static class AlertKEY
        {
            public const string SESSION_ID = "session_id";
            public const string ADMIN_RIGHT = "admin_right";
            public const string NS_IP = "ns_ip";
            public const string PRIVILEGE = "privilege";

            public const string MSG_CODE = "msg_code";
            public const string MSG_INFO = "msg_info";
            public const string APP_ID = "app_id";

            /// <summary>
            /// APPID, DEVICEID and LANGID differ from APP_ID, DEVICE_ID and LANG_ID only by the
            /// missing underscore in their values, so they match different names and cannot be
            /// swapped for one another.
            /// </summary>
            public const string APPID = "appid";
            public const string TOKEN = "token";
            public const string DEVICE_ID = "device_id";
            public const string DEVICEID = "deviceid";
            public const string LANG_ID = "lang_id";
            public const string LANGID = "langid";
            public const string OTP_ID = "otp_id";
            public const string OTP_TYPE = "otp_type";
            public const string OTP_EN = "otp_eng";
            public const string OTP_TC = "otp_chi";
            public const string OTP_SC = "otp_schi";
            public const string OTP_EXPIRED_SECOND = "otp_expired_second";

            public const string TRADE_OTP = "trade_otp";
            public const string TRADE_BROKER_ID = "trade_broker_id";
            public const string TRADE_ACCOUNT_ID = "trade_account_id";

            public const string USER_BINFO_ID = "user_binfo_id";
            public const string ENABLE_GET_OTP_MSG = "enable_get_otp_message";
            public const string ENABLE_EMAIL = "email_enable";
            public const string ENABLE_SMS = "sms_enable";
            public const string ENABLE_MOBILE = "mobile_enable";
            public const string EMAIL = "email";
            public const string SMS = "sms";
            public const string WHATSAPP = "whatsapp";
            public const string LANGUAGE = "language";

            public const string SRC = "src";
            public const string SRC_TYPE = "src_type";
            public const string FULL_NAME = "full_name";
            public const string ALLOW_ALERT = "allowed_alert";
            public const string ALLOW_MONITOR = "allowed_monitor";
            public const string ALLOW_CRITERIA = "allowed_criteria";
            public const string PAGE = "page";
            public const string ACTIVATED = "activated";
            public const string ORG_USER_ALERT_ID = "org_user_alert_id";
            public const string USER_ALERT_ID = "user_alert_id";
            public const string DESCRIPTION = "desc";
            public const string CUST_NOTES = "cust_notes";

            public const string CRITERION_ID = "criterion_id";
            public const string INPUT = "input";
            public const string INPUT_ID = "input_id";
            public const string STORAGE_ID = "storage_id";

            public const string MSG_TIME = "msg_time";
            public const string GEN_TIME = "gen_time";
            public const string ALERT_TIME = "alert_time";

            public const string ALERT_EN = "alert_eng";
            public const string ALERT_TC = "alert_chi";
            public const string ALERT_SC = "alert_schi";
            public const string MONITOR_EN = "monitor_eng";
            public const string MONITOR_TC = "monitor_chi";
            public const string MONITOR_SC = "monitor_schi";

            public const string COND_ID = "cond_id";
            public const string COND = "cond";

            /// <summary>
            /// These values use mixed case, unlike the rest; the dictionary from GetMembers uses
            /// the default case-sensitive comparer, so a lookup must use exactly this casing.
            /// </summary>
            public const string IS_EXPIRED = "Is_Expired";
            public const string COMPANY_EN = "Company_EN";
            public const string COMPANY_TC = "Company_TC";
            public const string COMPANY_SC = "Company_SC";
            public const string ICON_URL = "Icon_URL";
            public const string ICON_SMALL = "IconSmall";
            public const string ICON_LARGE_EN = "IconLarge_EN";
            public const string ICON_LARGE_TC = "IconLarge_TC";
            public const string ICON_LARGE_SC = "IconLarge_SC";
            public const string MESSAGE = "message";
            public const string STOCK_EN = "stock_eng";
            public const string STOCK_TC = "stock_chi";
            public const string STOCK_SC = "stock_schi";

            public const string TIMESTAMP = "timestamp";
            public const string VALID_DATE = "valid_date";
        }
        #endregion

        /// <summary>
        /// Kinds of message an AlertMsgObj can represent. Only None has an explicit value, and each
        /// later member takes the previous value plus one, so Login is 1 and UserInfo is 18.
        /// </summary>
        public enum AlertMsgType
        {
            /// <summary>
            /// None is the type a new AlertMsgObj holds until one is given through the public
            /// constructor.
            /// </summary>
            None = 0,
            Login,
            Logout,
            CreateAcct,
            UpdateToken,
            RegBroker,
            UnregBroker,
            /// <summary>
            /// Inserting or reordering members shifts the number of every member after the change;
            /// adding one before VerifyOTPCreateAcct turns it from 7 into 8, which matters wherever
            /// the numeric value is stored or compared instead of the name.
            /// </summary>
            VerifyOTPCreateAcct,
            VerifyOTPRegBroker,
            CreateUserAlert,
            DeleteUserAlert,
            ModifyUserInfo,
            Criterions,
            HitAlerts,
            BrokerAlerts,
            UserAlerts,
            RegBrokerList,
            BrokerList,
            UserInfo,
        }
    }
}
