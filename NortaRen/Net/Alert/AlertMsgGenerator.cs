/*
 * Turns an AlertMsgObj into the XML text that AlertDataCtrl posts as its xml form field. The
 * document holds a header with the fixed type request, the msg_id string for the object's type,
 * and the user, password and session when they are non-empty. When the object has items, a data
 * element follows with an optional record count and then the items.
 */
using NortaRen.ObjectExtra;
using System;
using System.Xml.Linq;

namespace NortaRen.Net.Alert
{
    public class AlertMsgGenerator
    {
        public static string GenMsg(AlertMsgObj obj)
        {
            if (obj == null || obj.MsgType == AlertMsgDef.AlertMsgType.None)
                return null;

            // Null and type None return null. Any other object produces a document, even if its
            // type has no msg_id.
            XDocument doc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), new XElement(AlertMsgDef.AlertTAG.MSG_ROOT));

            // header
            XElement xHeader = new XElement(AlertMsgDef.AlertTAG.MSG_HEAD);
            xHeader.Add(new XElement(AlertMsgDef.AlertTAG.MSG_TYPE, "request"));
            // A type missing from GetMsgTypeStr gets an empty msg_id element here rather than an
            // error.
            xHeader.Add(new XElement(AlertMsgDef.AlertTAG.MSG_ID, GetMsgTypeStr(obj.MsgType)));
            if (!string.IsNullOrEmpty(obj.UserID))
                xHeader.Add(new XElement(AlertMsgDef.AlertTAG.USER_ID, obj.UserID));
            if (!string.IsNullOrEmpty(obj.Password))
                xHeader.Add(new XElement(AlertMsgDef.AlertTAG.PASSWORD, obj.Password));
            if (!string.IsNullOrEmpty(obj.SessionID))
                xHeader.Add(new XElement(AlertMsgDef.AlertTAG.SESSION_ID, obj.SessionID));
            doc.Root.Add(xHeader);

            // data
            if (obj.HasItems())
            {
                XElement xData = new XElement(AlertMsgDef.AlertTAG.MSG_DATA);
                if (obj.TotalRecords > 0)
                    xData.Add(new XElement(AlertMsgDef.AlertTAG.TOTAL_RECORD, obj.TotalRecords));
                // XContainer.Add copies an element that already has a parent and otherwise
                // reparents it, so items may end up under this document's data element.
                foreach (XElement item in obj.Items)
                {
                    xData.Add(item);
                }
                doc.Root.Add(xData);
            }

            // XDocument.ToString alone leaves out the XDeclaration built above.
            return doc.ToStringWithDec();
        }

        /// <summary>
        /// Each string pairs with the path GetRequestUrl picks for the same type; the pairs appear
        /// beside AlertDataCtrlDef.URLPATH.
        /// </summary>
        private static string GetMsgTypeStr(AlertMsgDef.AlertMsgType type)
        {
            string tag = null;
            switch (type)
            {
                case AlertMsgDef.AlertMsgType.Login: tag = "api_logon"; break;
                case AlertMsgDef.AlertMsgType.Logout: tag = "api_logout"; break;
                case AlertMsgDef.AlertMsgType.CreateAcct: tag = "api_logon_create_account"; break;
                case AlertMsgDef.AlertMsgType.RegBroker: tag = "api_broker_info_add"; break;
                case AlertMsgDef.AlertMsgType.UnregBroker: tag = "api_broker_info_remove"; break;
                case AlertMsgDef.AlertMsgType.VerifyOTPCreateAcct: tag = "api_account_otp_input"; break;
                case AlertMsgDef.AlertMsgType.VerifyOTPRegBroker: tag = "api_broker_otp_input"; break;
                case AlertMsgDef.AlertMsgType.CreateUserAlert: tag = "api_create_replace_user_alert"; break;
                case AlertMsgDef.AlertMsgType.DeleteUserAlert: tag = "api_delete_user_alerts"; break;
                case AlertMsgDef.AlertMsgType.ModifyUserInfo: tag = "api_update_user_notifications"; break;
                case AlertMsgDef.AlertMsgType.Criterions: tag = "mapi_get_alerts_criteria"; break;
                case AlertMsgDef.AlertMsgType.HitAlerts: tag = "mapi_get_hit_alert_details"; break;
                case AlertMsgDef.AlertMsgType.BrokerAlerts: tag = "api_get_otp_message"; break;
                case AlertMsgDef.AlertMsgType.UserAlerts: tag = "mapi_get_user_alerts"; break;
                case AlertMsgDef.AlertMsgType.BrokerList: tag = "api_user_get_broker_list"; break;
                case AlertMsgDef.AlertMsgType.RegBrokerList: tag = "api_broker_info_get"; break;
                case AlertMsgDef.AlertMsgType.UserInfo: tag = "api_get_account_details"; break;
                case AlertMsgDef.AlertMsgType.UpdateToken: tag = "fe_update_app_token"; break;
            }

            // Types with no entry, None included, give an empty string rather than null.
            return tag ?? String.Empty;
        }
    }
}
