/*
 * Defines the result codes AlertDataCtrl reports through MessageDelegate and the request paths it
 * appends to the domain when posting. Each message type maps to one path in GetRequestUrl and to
 * one msg_id in AlertMsgGenerator, so the two must be kept in step.
 */
namespace NortaRen.Net.Alert
{
    public class AlertDataCtrlDef
    {
        #region Structure/Class/Enum/Delegate

        /// <summary>
        /// LoginSuccess comes only when the login chain reaches Connected. LoginOTPNeed,
        /// ERR_InvalidOTP, LoginTokenChg and LoginRebuild come from login replies with codes 40002,
        /// 30034 or 30035, and 20001. ERR_InvalidSession comes from code 30004, and ERR_SendFail
        /// from a refused SendMsg.
        /// </summary>
        public enum AlertMsgCode
        {
            None,
            LoginSuccess,
            LoginOTPNeed,
            LoginTokenChg,
            LoginRebuild,
            ERR_LoginFail,
            ERR_InvalidOTP,
            ERR_InvalidParam,
            ERR_InvalidSession,
            ERR_InvalidPacket,
            ERR_CreateAccount,
            ERR_SendFail,
        };

        #endregion


        #region Constant

        /// <summary>
        /// These paths are relative to the domain passed to UpdateParams; AlertDataCtrl.GetRequestUrl
        /// picks one for each message type. The trailing comments give the msg_id sent with each one.
        /// </summary>
        public static class URLPATH
        {
            public const string USER_LOGIN = "asdbhandler/UserLogon.aspx";                                              // api_logon
            public const string USER_LOGOUT = "asdbhandler/UserLogout.aspx";                                            // api_logout
            /// <summary>
            /// Chosen by Login only when both sms and email are non-empty.
            /// </summary>
            public const string CREATE_ACCOUNT = "asdbhandler/UserLogonAndCreate.aspx";                                 // api_logon_create_account
            /// <summary>
            /// Posted by ChangeToken after a 20001 login reply whose token differs from the one
            /// held.
            /// </summary>
            public const string UPDATE_APP_TOKEN = "asdbhandler/UserUpdateAppToken.aspx";                               // fe_update_app_token
            public const string RESET_PWD = "asweb/UserResetPassword.aspx";

            public const string REG_BROKER = "asdbhandler/Broker_Info_add.aspx";                                        // api_broker_info_add
            public const string UNREG_BROKER = "asdbhandler/Broker_Info_remove.aspx";                                    // api_broker_info_remove
            public const string VERIFY_OTP_CREATE_ACCOUNT = "asdbhandler/account_otp_input.aspx";                       // api_account_otp_input
            public const string VERIFY_OTP_REG_BROKER = "asdbhandler/broker_otp_input.aspx";                            // api_broker_otp_input

            public const string CREATE_USER_ALERT = "asdbhandler/UserCreateAlert.aspx";                                 // api_create_replace_user_alert
            public const string DELETE_USER_ALERT = "asdbhandler/UserDeleteAlerts.aspx";                                // api_delete_user_alerts
            public const string MODIFY_USER_INFO = "asdbhandler/UserUpdateNotifications.aspx";                          // api_update_user_notifications

            /// <summary>
            /// GET_CRITERIONS, GET_USER_INFO, GET_USER_ALERTS and GET_BROKER_LIST are requested
            /// automatically, in that order, during login; the other paths are used only when a
            /// caller sends that message type.
            /// </summary>
            public const string GET_CRITERIONS = "asdbhandler/UserGetAlertFields.aspx";                                 // mapi_get_alerts_criteria
            public const string GET_HIT_ALERTS = "asdbhandler/UserGetHitAlertDetails.aspx";                             // mapi_get_hit_alert_details
            public const string GET_BROKER_ALERTS = "asdbhandler/UserGetOTPMessage.aspx";                               // api_get_otp_message
            public const string GET_USER_ALERTS = "asdbhandler/UserGetAlerts.aspx";                                     // mapi_get_user_alerts
            public const string GET_REG_BROKER_LIST = "asdbhandler/Broker_Info_get.aspx";                               // api_broker_info_get
            public const string GET_BROKER_LIST = "asdbhandler/UserGetBrokerList.aspx";                                 // api_user_get_broker_list

            public const string GET_USER_INFO = "asdbhandler/UserDetails.aspx";                                         // api_get_account_details
        }

        #endregion
    }
}
