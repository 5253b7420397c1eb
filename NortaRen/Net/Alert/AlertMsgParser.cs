/*
 * Turns a raw byte buffer holding an XML reply into an AlertMsgObj, or null when no usable reply
 * is found. The buffer is converted to text with CommUtil.SubStringFromByte and parsed with
 * XDocument. An object is created only when the root's header says the message is a "response".
 * GetMsgType then maps the header's id to a message type. If that object exists, the root's data
 * section supplies the status code, status text, record total and every item element. Any
 * exception during this work gives null, as does empty input.
 */
using NortaRen.Common;
using System.Xml.Linq;
using NortaRen.ObjectExtra;

namespace NortaRen.Net.Alert
{
    public class AlertMsgParser
    {
        #region Public Function
        /// <summary>
        /// Returns null for a null or empty buffer, malformed XML, a missing header, a header whose
        /// type is not "response", or any exception thrown while filling the object.
        /// </summary>
        public static AlertMsgObj ParseMsg(ref byte[] data)
        {
            if (data == null || data.Length == 0) return null;
            AlertMsgObj obj = null;
            try
            {
                string msg = CommUtil.SubStringFromByte(ref data, 0, 0);
                // XDocument.Parse throws on text that is not well-formed XML. The catch below
                // turns that into a null result.
                XDocument xDoc = XDocument.Parse(msg);
                if (xDoc != null && xDoc.Root != null && xDoc.Root.HasElements)
                {
                    XElement xHeader = xDoc.Root.Element(AlertMsgDef.AlertTAG.MSG_HEAD);
                    if (xHeader != null)
                    {
                        string msgType = xHeader.GetString(AlertMsgDef.AlertTAG.MSG_TYPE);
                        // The match is exact and case-sensitive. Any other type leaves obj null,
                        // so the data section below is skipped and the method returns null.
                        if (msgType == "response")
                        {
                            string msgID = xHeader.GetString(AlertMsgDef.AlertTAG.MSG_ID);
                            // An unknown msg_id still builds an object, typed None, so the
                            // caller can inspect RawData.
                            AlertMsgDef.AlertMsgType type = GetMsgType(msgID);

                            obj = new AlertMsgObj(type)
                            {
                                RawData = xDoc.Root,
                            };
                        }
                    }

                    // The data section is looked up whether or not a header matched. It is used
                    // only when an object was built and the section has child elements, so an
                    // object with no data keeps its default status and has no items.
                    XElement xData = xDoc.Root.Element(AlertMsgDef.AlertTAG.MSG_DATA);
                    if (obj != null && xData != null && xData.HasElements)
                    {
                        obj.StatusCode = xData.GetInt32(AlertMsgDef.AlertTAG.STATUS);
                        obj.StatusInfo = xData.GetString(AlertMsgDef.AlertTAG.STATUS_INFO);
                        obj.TotalRecords = xData.GetInt32(AlertMsgDef.AlertTAG.TOTAL_RECORD);

                        // Descendants finds item elements at any depth under the data section, not
                        // only its direct children. Items with no child elements are skipped.
                        foreach (var evt in xData.Descendants(AlertMsgDef.AlertTAG.ITEM))
                        {
                            if (evt != null && evt.HasElements)
                            {
                                obj.AddItem(evt, false);
                            }
                        }
                    }
                }
            }
            catch
            {
                // A partly filled object is thrown away here, so callers never receive a
                // half-parsed result.
                obj = null;
            }

            return obj;
        }
        #endregion

        #region Private Function
        /// <summary>
        /// Maps the wire msg_id to a message type by exact, case-sensitive match. Null, empty or
        /// unlisted ids give None.
        /// </summary>
        private static AlertMsgDef.AlertMsgType GetMsgType(string data)
        {
            if (string.IsNullOrEmpty(data)) return AlertMsgDef.AlertMsgType.None;

            // The default value also covers every id that no case below lists.
            AlertMsgDef.AlertMsgType retVal = AlertMsgDef.AlertMsgType.None;
            switch (data)
            {
                case "api_logon":
                    retVal = AlertMsgDef.AlertMsgType.Login;
                    break;
                case "api_logout":
                    retVal = AlertMsgDef.AlertMsgType.Logout;
                    break;
                case "api_logon_create_account":
                    retVal = AlertMsgDef.AlertMsgType.CreateAcct;
                    break;
                case "fe_update_app_token":
                    retVal = AlertMsgDef.AlertMsgType.UpdateToken;
                    break;
                case "api_broker_info_add":
                    retVal = AlertMsgDef.AlertMsgType.RegBroker;
                    break;
                case "api_broker_info_remove":
                    retVal = AlertMsgDef.AlertMsgType.UnregBroker;
                    break;
                case "api_account_otp_input":
                    retVal = AlertMsgDef.AlertMsgType.VerifyOTPCreateAcct;
                    break;
                case "api_broker_otp_input":
                    retVal = AlertMsgDef.AlertMsgType.VerifyOTPRegBroker;
                    break;
                case "api_create_replace_user_alert":
                    retVal = AlertMsgDef.AlertMsgType.CreateUserAlert;
                    break;
                case "api_delete_user_alerts":
                    retVal = AlertMsgDef.AlertMsgType.DeleteUserAlert;
                    break;
                case "api_update_user_notifications":
                    retVal = AlertMsgDef.AlertMsgType.ModifyUserInfo;
                    break;
                case "mapi_get_alerts_criteria":
                    retVal = AlertMsgDef.AlertMsgType.Criterions;
                    break;
                case "mapi_get_hit_alert_details":
                    retVal = AlertMsgDef.AlertMsgType.HitAlerts;
                    break;
                case "api_get_otp_message":
                    retVal = AlertMsgDef.AlertMsgType.BrokerAlerts;
                    break;
                case "mapi_get_user_alerts":
                    retVal = AlertMsgDef.AlertMsgType.UserAlerts;
                    break;
                case "api_user_get_broker_list":
                    retVal = AlertMsgDef.AlertMsgType.BrokerList;
                    break;
                case "api_broker_info_get":
                    retVal = AlertMsgDef.AlertMsgType.RegBrokerList;
                    break;
                case "api_get_account_details":
                    retVal = AlertMsgDef.AlertMsgType.UserInfo;
                    break;
            }

            return retVal;
        }
        #endregion
    }
}
