/*
 * Runs a login session against an HTTP service by posting XML requests and reports results through
 * two events. Login posts a login or create-account message. A reply with code 20001 stores the
 * session ID and sets reqStatus to UpdateToken. From there ProcessMessage walks a fixed chain of
 * requests: token update, criteria, user info, user alerts and broker list. reqStatus advances one
 * step per successful reply until Connected. Each outstanding WebClient is mapped to its sender ID
 * and request type in dictSenderInfo, so WebReqCtrl's success and error callbacks can route the
 * reply and then drop the entry. Logout clears that map, the session and the state.
 */
using NortaRen.Common;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Timers;

namespace NortaRen.Net.Alert
{
    /// <summary>
    /// Each instance owns at most one WebReqCtrl, created on demand, and one one-second timer
    /// started by the constructor and stopped by the finalizer.
    /// </summary>
    public class AlertDataCtrl
    {
        /// <summary>
        /// The connection timeout is passed to WebReqCtrl once, when it is created. DEF_TIMEOUT_REQ
        /// is the per-request timeout that Login uses when msTO is not positive. Both are in
        /// milliseconds; WebReqCtrl takes whole seconds, so they are divided by 1000 on the way.
        /// </summary>
        private const int DEF_TIMEOUT_CONN = 40000;
        private const int DEF_TIMEOUT_REQ = 60000;

        /// <summary>
        /// Static, so every instance shares one culture object; the first InitData builds it and
        /// every later construction reuses it.
        /// </summary>
        static private CultureInfo RegionSet = null;
        static private Logger Log = LogManager.GetCurrentClassLogger();

        #region Structure/Class/Enum/Delegate

        /// <summary>
        /// The values are not in the order they are used: ProcessLogin sets UpdateToken, then
        /// ProcessMessage moves through WaitCriteria, WaitUserInfo, WaitUserAlert and
        /// WaitBrokerList to Connected, one step per successful reply.
        /// </summary>
        private enum ConnState
        {
            None,
            Send,
            UpdateToken,
            WaitUserInfo,
            WaitCriteria,
            WaitUserAlert,
            WaitBrokerList,
            Connected,
        }

        #endregion


        #region Constructor/Destructor

        /// <summary>
        /// No network object exists after construction; CreateWebClient runs only from UpdateParams
        /// with bCreate true, or from Login.
        /// </summary>
        public AlertDataCtrl()
        {
            InitData();
            StartTimer();
        }

        ~AlertDataCtrl()
        {
            EndTimer();
            DeinitData();
        }

        #endregion


        #region Public Method

        /// <summary>
        /// Initial Setting
        /// </summary>
        /// <param name="domain">domain</param>
        /// <param name="token">token</param>
        /// <param name="bCreate">To create instance or not</param>
        public void UpdateParams(string domain, string token = null, bool bCreate = false)
        {
            // sDomain becomes the prefix of every URL GetRequestUrl builds. sToken is only
            // compared with the token in a 20001 login reply. With bCreate false an existing
            // WebReqCtrl is kept as is.
            sDomain = domain;
            sToken = token;

            if (bCreate)
                CreateWebClient();
        }


        /// <summary>
        /// Login
        /// </summary>
        /// <param name="senderID">sender ID</param>
        /// <param name="uid">uid</param>
        /// <param name="pwd">pwd</param>
        /// <param name="sms">sms</param>
        /// <param name="email">email</param>
        /// <param name="msTO">timeout in ms</param>
        public void Login(int senderID, string uid, string pwd, string sms = null, string email = null, int msTO = int.MinValue)
        {
            // A second Login while one is in flight returns without raising any event.
            if (reqStatus == ConnState.Send)
                return;

            AlertDataCtrlDef.AlertMsgCode msgCode = AlertDataCtrlDef.AlertMsgCode.None;
            string strErr = null;

            // sms and email may be null or empty; only the domain, uid and pwd are required here.
            if (string.IsNullOrEmpty(sDomain) ||
                string.IsNullOrEmpty(uid) ||
                string.IsNullOrEmpty(pwd))
            {
                msgCode = AlertDataCtrlDef.AlertMsgCode.ERR_InvalidParam;
                strErr = "Invalid Params";
            }
            else
            {
                // A previous session, or a chain still in progress, is torn down first, so its
                // state and sender map do not mix with the new attempt.
                if (reqStatus != ConnState.None)
                    Logout();

                // Send marks the attempt as in flight. ProcessLogin later moves it to UpdateToken
                // or back to None.
                reqStatus = ConnState.Send;
                sUserID = uid;

                // GenLoginObj picks CreateAcct only when both sms and email are non-empty,
                // otherwise Login, and that type decides both the URL path and the msg_id in the
                // XML.
                AlertMsgObj obj = GenLoginObj(uid, pwd, sms, email);
                string msgStr = AlertMsgGenerator.GenMsg(obj);
                if (!string.IsNullOrEmpty(msgStr))
                {
                    string strURL = GetRequestUrl(obj.MsgType);
                    string param = string.Format("xml={0}", msgStr);
                    CreateWebClient();
                    // The timeout is passed in whole seconds. With msTO at int.MinValue or 0,
                    // 60000/1000 gives 60. With msTO 2500, integer division gives 2, and with msTO
                    // 500 it gives 0.
                    WebClient client = reqCtrl.SendRequestByte(strURL, param, WebReqCtrl.Method.POST, (msTO > 0 ? msTO : DEF_TIMEOUT_REQ) / 1000);
                    if (client != null)
                    {
                        // Registering the client lets the reply callbacks recover senderID and the
                        // request type. AddSenderInfo skips a senderID of int.MinValue, and such a
                        // reply is then dropped in WebReqCtrl_OnMessage.
                        AddSenderInfo(client, senderID, obj.MsgType);
                        Log.Debug("LoginUrl={0}", strURL);
                    }
                    else
                    {
                        msgCode = AlertDataCtrlDef.AlertMsgCode.ERR_LoginFail;
                        strErr = "Cannot create WebClient";
                    }
                }
                else
                {
                    msgCode = AlertDataCtrlDef.AlertMsgCode.ERR_InvalidParam;
                    strErr = "Invalid Params";
                }
            }

            // Every failure is reset through Logout before the event is raised, so a handler may
            // call Login again at once.
            if (msgCode != AlertDataCtrlDef.AlertMsgCode.None)
            {
                Logout();
                AlertMsgObj errObj = null;
                if (!string.IsNullOrEmpty(strErr))
                {
                    errObj = new AlertMsgObj(AlertMsgDef.AlertMsgType.CreateAcct);
                    errObj.ErrMessage = strErr;
                }
                MessageDelegate?.Invoke(this, senderID, msgCode, errObj);
            }
        }

        /// <summary>
        /// Change token
        /// </summary>
        public void ChangeToken(int senderID, string uid)
        {
            // This only works after ProcessLogin has seen code 20001 with a different token; at
            // any other time the call is ignored without an event.
            if (reqStatus != ConnState.UpdateToken)
                return;

            AlertDataCtrlDef.AlertMsgCode msgCode = AlertDataCtrlDef.AlertMsgCode.None;
            // The uid must equal the one given to Login, and both a session ID from the login
            // reply and a token from UpdateParams must be held.
            if (string.IsNullOrEmpty(uid) ||
                !uid.Equals(sUserID) ||
                string.IsNullOrEmpty(sSessionID) ||
                string.IsNullOrEmpty(sToken))
            {
                msgCode = AlertDataCtrlDef.AlertMsgCode.ERR_InvalidParam;
            }

            if (msgCode != AlertDataCtrlDef.AlertMsgCode.None)
            {
                MessageDelegate?.Invoke(this, senderID, msgCode, null);
            }
            else
            {
                // ProcessMessage's UpdateToken case handles the reply, and on success it continues
                // the chain with a Criterions request.
                AlertMsgObj obj = new AlertMsgObj(AlertMsgDef.AlertMsgType.UpdateToken);
                SendMsg(senderID, obj);
            }
        }

        /// <summary>
        /// Logout
        /// </summary>
        public void Logout()
        {
            // A logout request is posted only once the chain has reached Connected, and it uses
            // sender ID 0. Its reply never reaches this instance because the handlers are detached
            // just below.
            if (reqStatus == ConnState.Connected)
            {
                SendMsg(0, new AlertMsgObj(AlertMsgDef.AlertMsgType.Logout));
            }

            // After this, replies to requests still pending on the old WebReqCtrl no longer reach
            // WebReqCtrl_OnMessage or WebReqCtrl_OnError.
            DestroyWebClient();
            ClearSenderInfo();

            sSessionID = null;
            sUserID = null;
            reqStatus = ConnState.None;
        }

        /// <summary>
        /// Send request message
        /// </summary>
        /// <param name="senderID">sender ID</param>
        /// <param name="obj">message object</param>
        /// <param name="bForce">To send message in force</param>
        public void SendMsg(int senderID, AlertMsgObj obj, bool bForce = false)
        {
            if (obj == null || obj.MsgType == AlertMsgDef.AlertMsgType.None)
                return;

            bool bSent = true;

            // FinalizeMsgObj writes the current user and session into the caller's obj before
            // serializing it, so obj is changed even when the send is refused below.
            string strURL = GetRequestUrl(obj.MsgType);
            string msgStr = FinalizeMsgObj(obj);
            // bForce waives only the user and session checks. An unknown type (empty URL), an
            // empty XML string, a sender ID of int.MinValue or a missing WebReqCtrl still refuse
            // the send.
            if (senderID == int.MinValue ||
                string.IsNullOrEmpty(strURL) ||
                (!bForce && string.IsNullOrEmpty(sUserID)) ||
                (!bForce && string.IsNullOrEmpty(sSessionID)) ||
                string.IsNullOrEmpty(msgStr) ||
                reqCtrl == null)
            {
                bSent = false;
            }

            if (bSent)
            {
                string param = string.Format("xml={0}", msgStr);
                // Every non-login request uses the fixed 60 s timeout; msTO applies only to Login.
                WebClient client = reqCtrl.SendRequestByte(strURL, param, WebReqCtrl.Method.POST, DEF_TIMEOUT_REQ / 1000);
                if (client != null)
                {
                    AddSenderInfo(client, senderID, obj.MsgType);
                    Log.Debug("SendMsg={0}, {1}", strURL, obj.MsgType);
                    bSent = true;
                }
            }

            // ERR_SendFail is raised with no message object, so a handler gets only the sender ID
            // and code.
            if (!bSent)
                MessageDelegate?.Invoke(this, senderID, AlertDataCtrlDef.AlertMsgCode.ERR_SendFail);
        }

        #endregion


        #region Private Method

        private void InitData()
        {
            // The separators are fixed so that numbers and dates format the same whatever culture
            // the machine uses.
            if (RegionSet == null)
            {
                RegionSet = new CultureInfo("en-US");
                RegionSet.NumberFormat.NumberDecimalSeparator = ".";
                RegionSet.NumberFormat.NumberGroupSeparator = ",";
                RegionSet.NumberFormat.NegativeSign = "-";
                RegionSet.NumberFormat.NumberNegativePattern = 1;
                RegionSet.DateTimeFormat.DateSeparator = "/";
                RegionSet.DateTimeFormat.TimeSeparator = ":";
            }

            // Assigned on every construction, so WebReqCtrl holds the same shared culture object.
            WebReqCtrl.RegionSet = RegionSet;
        }

        private void DeinitData()
        {
        }

        private void StartTimer()
        {
            if (timer_CheckEvent == null)
            {
                timer_CheckEvent = new System.Timers.Timer(1000);   // Raise every second
                timer_CheckEvent.AutoReset = true;
                // AutoReset true makes the handler fire every second until EndTimer stops it.
                timer_CheckEvent.Elapsed += new ElapsedEventHandler(TimedEvent_HealthCheck);
                timer_CheckEvent.Start();
            }
        }

        private void EndTimer()
        {
            if (timer_CheckEvent != null)
            {
                // Unsubscribing with a new delegate works because delegates compare equal when
                // target and method match.
                timer_CheckEvent.Elapsed -= new ElapsedEventHandler(TimedEvent_HealthCheck);
                timer_CheckEvent.Stop();
                timer_CheckEvent.Close();
                timer_CheckEvent = null;
            }
        }

        private void TimedEvent_HealthCheck(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so this sets the culture only of the thread
            // running this tick.
            Thread.CurrentThread.CurrentCulture = RegionSet;
            Thread.CurrentThread.CurrentUICulture = RegionSet;
        }

        private void CreateWebClient()
        {
            if (reqCtrl == null)
            {
                // The connection timeout is 40000/1000, that is 40 s. The handlers are attached
                // only when the object is created, so repeated calls never subscribe twice.
                reqCtrl = new WebReqCtrl(DEF_TIMEOUT_CONN / 1000, true);
                reqCtrl.DidReceivedDataDelegate += WebReqCtrl_OnMessage;
                reqCtrl.DidFailWithErrorDelegate += WebReqCtrl_OnError;
            }
        }

        private void DestroyWebClient()
        {
            if (reqCtrl != null)
            {
                reqCtrl.DidReceivedDataDelegate -= WebReqCtrl_OnMessage;
                reqCtrl.DidFailWithErrorDelegate -= WebReqCtrl_OnError;
                reqCtrl = null;
            }
        }

        private void WebReqCtrl_OnMessage(object sender, WebClient client, byte[] data)
        {
            // Replies for clients that are not in the map are ignored, for example after Logout
            // cleared it or when the sender ID was int.MinValue.
            AlertSenderInfo si = GetSenderInfo(client);
            if (si == null)
                return;

            // data is passed by ref, so the logged length and text come from whatever array the
            // parser leaves in it.
            AlertMsgObj obj = AlertMsgParser.ParseMsg(ref data);
            Log.Debug(string.Format("RespReq: {0} >>> [{1}|{2}] {3}", si.MsgType,
                        data == null ? "-" : data.Length.ToString(),
                        obj == null ? "F" : "T",
                        CommUtil.SubStringFromByte(ref data, 0, 0) ?? "EMPTY CONTENT"
                        ));

            // A reply that fails to parse still becomes an object of the request's type, so
            // ProcessData can route it. A parsed reply with no type of its own takes the request's
            // type.
            if (obj == null)
                obj = new AlertMsgObj(si.MsgType);
            else if (obj.MsgType == AlertMsgDef.AlertMsgType.None)
                obj.MsgType = si.MsgType;

            // SenderID comes from the request map rather than the reply, so events reach the
            // sender that made the request.
            obj.SenderID = si.SenderID;
            ProcessData(si, obj);
            // The entry is removed only after processing, and ProcessData may already have
            // registered the next chain request under a different client.
            RemoveSenderInfo(client);
        }

        private void WebReqCtrl_OnError(object sender, WebClient client, int code, string errMsg)
        {
            AlertSenderInfo si = GetSenderInfo(client);
            if (si == null)
                return;

            Log.Debug("RespReq: {0} >>> [FAIL][{1}] {2}", si.MsgType, code, errMsg);
            // A transport error becomes an empty object of the request's type. With no items its
            // ErrCode is not read from a reply, so a login request ends with ProcessLogin's
            // default failure code.
            AlertMsgObj obj = new AlertMsgObj(si.MsgType);
            ProcessData(si, obj);
            RemoveSenderInfo(client);
        }

        private void ProcessData(AlertSenderInfo senderInfo, AlertMsgObj obj)
        {
            if (senderInfo == null || obj == null)
                return;

            // Routing uses the type that was sent, not the reply's. Replies to Logout and None are
            // discarded.
            switch (senderInfo.MsgType)
            {
                case AlertMsgDef.AlertMsgType.Login:
                case AlertMsgDef.AlertMsgType.CreateAcct:
                case AlertMsgDef.AlertMsgType.VerifyOTPCreateAcct:
                    ProcessLogin(obj);
                    break;
                case AlertMsgDef.AlertMsgType.None:
                case AlertMsgDef.AlertMsgType.Logout:
                    break;
                default:
                    ProcessMessage(obj);
                    break;
            }
        }

        /// <summary>
        /// Process login messages
        /// </summary>
        /// <param name="obj"></param>
        private void ProcessLogin(AlertMsgObj obj)
        {
            if (obj == null)
                return;

            // This is the default outcome when no known code is found. For example, a CreateAcct
            // object with no items reports ERR_CreateAccount, while Login or VerifyOTPCreateAcct
            // reports ERR_LoginFail.
            AlertDataCtrlDef.AlertMsgCode msgCode = (obj.MsgType == AlertMsgDef.AlertMsgType.CreateAcct) ? AlertDataCtrlDef.AlertMsgCode.ERR_CreateAccount : AlertDataCtrlDef.AlertMsgCode.ERR_LoginFail;
            // Only the first member set of the reply is read for the code, message, token and
            // session.
            if (obj.Items.Count > 0)
            {
                var dict = obj.GetMembers(0);
                if (dict != null && dict.Count > 0)
                {
                    // A member missing from the first member set reads as null; GetErrorCode
                    // turns a missing msg_code into int.MinValue.
                    obj.ErrCode = GetErrorCode(dict.TryGetValue(AlertMsgDef.AlertKEY.MSG_CODE, out string code) ? code : null);
                    obj.ErrMessage = dict.TryGetValue(AlertMsgDef.AlertKEY.MSG_INFO, out string info) ? info : null;

                    switch (obj.ErrCode)
                    {
                        case 20001:
                            {
                                string tokenNew = dict.TryGetValue(AlertMsgDef.AlertKEY.TOKEN, out string token) ? token : null;
                                // A reply without a token counts as the same token.
                                bool bSameToken = (tokenNew == null) || tokenNew.Equals(sToken);
                                sSessionID = dict.TryGetValue(AlertMsgDef.AlertKEY.SESSION_ID, out string session) ? session : null;

                                // From here the chain continues only through ChangeToken, or
                                // through the rebuild branch below.
                                reqStatus = ConnState.UpdateToken;
                                // For example, if sToken is A and the reply token is A or absent,
                                // the result is LoginRebuild and the chain goes on at once. If the
                                // reply token is B, the result is LoginTokenChg and the chain
                                // waits for ChangeToken.
                                msgCode = bSameToken ? AlertDataCtrlDef.AlertMsgCode.LoginRebuild : AlertDataCtrlDef.AlertMsgCode.LoginTokenChg;
                                if (msgCode == AlertDataCtrlDef.AlertMsgCode.LoginRebuild)
                                {
                                    // Listeners receive the login reply data before any chain
                                    // request is sent.
                                    DataRespObjDelegate?.Invoke(this, obj.SenderID, obj);

                                    AlertMsgObj updObj = new AlertMsgObj(AlertMsgDef.AlertMsgType.UpdateToken);
                                    updObj.StatusCode = 0;
                                    updObj.SenderID = obj.SenderID;
                                    // This locally built UpdateToken object is handled like a
                                    // token reply without a request being posted. bResp false
                                    // keeps it from reaching DataRespObjDelegate, and its Status
                                    // decides whether Criterions is sent.
                                    ProcessMessage(updObj, false);
                                }
                            }
                            break;
                        case 40002:
                            msgCode = AlertDataCtrlDef.AlertMsgCode.LoginOTPNeed;
                            break;
                        case 30034:
                        case 30035:
                            msgCode = AlertDataCtrlDef.AlertMsgCode.ERR_InvalidOTP;
                            break;
                        default:
                            break;
                    }
                }
            }

            // Only 20001 moves the login on. Any other reply, or a transport error, ends the
            // attempt and leaves Send, so Login can be called again.
            if (reqStatus == ConnState.Send)
                reqStatus = ConnState.None;

            // msgCode starts as a failure code and every case replaces it with another non-None
            // code, so each login reply raises exactly one MessageDelegate call.
            if (msgCode != AlertDataCtrlDef.AlertMsgCode.None)
            {
                MessageDelegate?.Invoke(this, obj.SenderID, msgCode, obj);
            }
        }

        /// <summary>
        /// Process general messages
        /// </summary>
        /// <param name="obj"></param>
        private void ProcessMessage(AlertMsgObj obj, bool bResp = true)
        {
            if (obj == null)
                return;

            AlertDataCtrlDef.AlertMsgCode msgCode = AlertDataCtrlDef.AlertMsgCode.None;
            // As in ProcessLogin, ErrCode and ErrMessage are taken from the first member set. A
            // reply with no members keeps whatever ErrCode the object already holds.
            if (obj.Items.Count > 0)
            {
                var dict = obj.GetMembers(0);
                if (dict != null && dict.Count > 0)
                {
                    obj.ErrCode = GetErrorCode(dict.TryGetValue(AlertMsgDef.AlertKEY.MSG_CODE, out string code) ? code : null);
                    obj.ErrMessage = dict.TryGetValue(AlertMsgDef.AlertKEY.MSG_INFO, out string info) ? info : null;
                }
            }

            // Each chain case acts only when reqStatus is at its matching wait state, so a late or
            // repeated reply does not move the state. On Status true it advances one step and
            // sends the next request; otherwise it reports ERR_LoginFail.
            switch (obj.MsgType)
            {
                case AlertMsgDef.AlertMsgType.UpdateToken:
                    if (reqStatus == ConnState.UpdateToken)
                    {
                        if (obj.Status)
                        {
                            reqStatus = ConnState.WaitCriteria;
                            SendMsg(obj.SenderID, new AlertMsgObj(AlertMsgDef.AlertMsgType.Criterions));
                        }
                        else
                            msgCode = AlertDataCtrlDef.AlertMsgCode.ERR_LoginFail;
                    }
                    break;
                case AlertMsgDef.AlertMsgType.Criterions:
                    if (reqStatus == ConnState.WaitCriteria)
                    {
                        if (obj.Status)
                        {
                            reqStatus = ConnState.WaitUserInfo;
                            SendMsg(obj.SenderID, new AlertMsgObj(AlertMsgDef.AlertMsgType.UserInfo));
                        }
                        else
                            msgCode = AlertDataCtrlDef.AlertMsgCode.ERR_LoginFail;
                    }
                    break;
                case AlertMsgDef.AlertMsgType.UserInfo:
                    if (reqStatus == ConnState.WaitUserInfo)
                    {
                        if (obj.Status)
                        {
                            reqStatus = ConnState.WaitUserAlert;
                            SendMsg(obj.SenderID, new AlertMsgObj(AlertMsgDef.AlertMsgType.UserAlerts));
                        }
                        else
                            msgCode = AlertDataCtrlDef.AlertMsgCode.ERR_LoginFail;
                    }
                    break;
                case AlertMsgDef.AlertMsgType.UserAlerts:
                    if (reqStatus == ConnState.WaitUserAlert)
                    {
                        if (obj.Status)
                        {
                            reqStatus = ConnState.WaitBrokerList;
                            SendMsg(obj.SenderID, new AlertMsgObj(AlertMsgDef.AlertMsgType.BrokerList));
                        }
                        else
                            msgCode = AlertDataCtrlDef.AlertMsgCode.ERR_LoginFail;
                    }
                    break;
                // The broker list ends the chain whatever its Status is.
                case AlertMsgDef.AlertMsgType.BrokerList:
                    if (reqStatus == ConnState.WaitBrokerList)
                    {
                        reqStatus = ConnState.Connected;
                        msgCode = AlertDataCtrlDef.AlertMsgCode.LoginSuccess;
                    }
                    break;
                // These replies raise no status event here; their data goes to DataRespObjDelegate
                // below.
                case AlertMsgDef.AlertMsgType.HitAlerts:
                case AlertMsgDef.AlertMsgType.BrokerAlerts:
                case AlertMsgDef.AlertMsgType.RegBrokerList:
                default:
                    break;
            }

            if (msgCode != AlertDataCtrlDef.AlertMsgCode.None)
            {
                MessageDelegate?.Invoke(this, obj.SenderID, msgCode, obj);
            }

            // A chain failure is not forwarded as data, and a call with bResp false is never
            // forwarded.
            if (bResp && (msgCode != AlertDataCtrlDef.AlertMsgCode.ERR_LoginFail))
            {
                DataRespObjDelegate?.Invoke(this, obj.SenderID, obj);

                // Codes 20000 and 20001 skip the second event. Any other code, including
                // int.MinValue when msg_code was absent, goes through GetFinalMsgCode, where only
                // 30004 yields an event.
                if ((obj.ErrCode < 20000) || (obj.ErrCode > 20001))
                {
                    msgCode = GetFinalMsgCode(obj.ErrCode, msgCode);
                    if (msgCode != AlertDataCtrlDef.AlertMsgCode.None)
                    {
                        MessageDelegate?.Invoke(this, obj.SenderID, msgCode, obj);
                    }
                }
            }
        }

        /// <summary>
        /// Get request URL
        /// </summary>
        /// <param name="msgType"></param>
        /// <returns></returns>
        private string GetRequestUrl(AlertMsgDef.AlertMsgType msgType)
        {
            if (msgType == AlertMsgDef.AlertMsgType.None)
                return null;

            string requestPath = null;

            switch (msgType)
            {
                case AlertMsgDef.AlertMsgType.Login:
                    requestPath = AlertDataCtrlDef.URLPATH.USER_LOGIN;
                    break;
                case AlertMsgDef.AlertMsgType.Logout:
                    requestPath = AlertDataCtrlDef.URLPATH.USER_LOGOUT;
                    break;
                case AlertMsgDef.AlertMsgType.CreateAcct:
                    requestPath = AlertDataCtrlDef.URLPATH.CREATE_ACCOUNT;
                    break;
                case AlertMsgDef.AlertMsgType.UpdateToken:
                    requestPath = AlertDataCtrlDef.URLPATH.UPDATE_APP_TOKEN;
                    break;
                case AlertMsgDef.AlertMsgType.RegBroker:
                    requestPath = AlertDataCtrlDef.URLPATH.REG_BROKER;
                    break;
                case AlertMsgDef.AlertMsgType.UnregBroker:
                    requestPath = AlertDataCtrlDef.URLPATH.UNREG_BROKER;
                    break;
                case AlertMsgDef.AlertMsgType.VerifyOTPCreateAcct:
                    requestPath = AlertDataCtrlDef.URLPATH.VERIFY_OTP_CREATE_ACCOUNT;
                    break;
                case AlertMsgDef.AlertMsgType.VerifyOTPRegBroker:
                    requestPath = AlertDataCtrlDef.URLPATH.VERIFY_OTP_REG_BROKER;
                    break;
                case AlertMsgDef.AlertMsgType.CreateUserAlert:
                    requestPath = AlertDataCtrlDef.URLPATH.CREATE_USER_ALERT;
                    break;
                case AlertMsgDef.AlertMsgType.DeleteUserAlert:
                    requestPath = AlertDataCtrlDef.URLPATH.DELETE_USER_ALERT;
                    break;
                case AlertMsgDef.AlertMsgType.ModifyUserInfo:
                    requestPath = AlertDataCtrlDef.URLPATH.MODIFY_USER_INFO;
                    break;
                case AlertMsgDef.AlertMsgType.Criterions:
                    requestPath = AlertDataCtrlDef.URLPATH.GET_CRITERIONS;
                    break;
                case AlertMsgDef.AlertMsgType.HitAlerts:
                    requestPath = AlertDataCtrlDef.URLPATH.GET_HIT_ALERTS;
                    break;
                case AlertMsgDef.AlertMsgType.BrokerAlerts:
                    requestPath = AlertDataCtrlDef.URLPATH.GET_BROKER_ALERTS;
                    break;
                case AlertMsgDef.AlertMsgType.UserAlerts:
                    requestPath = AlertDataCtrlDef.URLPATH.GET_USER_ALERTS;
                    break;
                case AlertMsgDef.AlertMsgType.BrokerList:
                    requestPath = AlertDataCtrlDef.URLPATH.GET_BROKER_LIST;
                    break;
                case AlertMsgDef.AlertMsgType.RegBrokerList:
                    requestPath = AlertDataCtrlDef.URLPATH.GET_REG_BROKER_LIST;
                    break;
                case AlertMsgDef.AlertMsgType.UserInfo:
                    requestPath = AlertDataCtrlDef.URLPATH.GET_USER_INFO;
                    break;
            }

            // For a domain d and UserInfo the result is d/ followed by the GET_USER_INFO path. A
            // type with no case yields an empty string, which SendMsg treats as a failure, while
            // None returns null above.
            var sb = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(requestPath))
                sb.AppendFormat("{0}/{1}", sDomain, requestPath);

            return sb.ToString();
        }

        private int GetErrorCode(string data)
        {
            // null means no msg_code was present. A text that StringToInt32 turns into
            // int.MinValue is reported as -1001, so an unparsable code differs from an absent one.
            if (data == null)
                return int.MinValue;

            int rc = CommUtil.StringToInt32(data, int.MinValue);
            if (rc == int.MinValue)
                rc = -1001;

            return rc;
        }

        private AlertDataCtrlDef.AlertMsgCode GetFinalMsgCode(int errCode, AlertDataCtrlDef.AlertMsgCode msgCode = AlertDataCtrlDef.AlertMsgCode.None)
        {
            AlertDataCtrlDef.AlertMsgCode code = AlertDataCtrlDef.AlertMsgCode.None;

            // Only 30004 maps to an event code (ERR_InvalidSession); every other value returns
            // None.
            switch (errCode)
            {
                case 30004: code = AlertDataCtrlDef.AlertMsgCode.ERR_InvalidSession; break;
            }

            return code;
        }

        /// <summary>
        /// Finalize message object for sending
        /// </summary>
        /// <returns></returns>
        private string FinalizeMsgObj(AlertMsgObj obj)
        {
            if (obj == null || obj.MsgType == AlertMsgDef.AlertMsgType.None)
                return null;

            // Any user or session already on obj is overwritten, and GenMsg leaves null or empty
            // values out of the XML header.
            obj.UserID = sUserID;
            obj.SessionID = sSessionID;

            return AlertMsgGenerator.GenMsg(obj);
        }

        private AlertMsgObj GenLoginObj(string uid, string pwd, string sms = null, string email = null)
        {
            if (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(pwd))
                return null;

            // With both sms and email set, the result is CreateAcct with one record holding both.
            // With only one of them set, the result is a plain Login and the given value is not
            // sent.
            bool bCreateOTP = !string.IsNullOrEmpty(sms) && !string.IsNullOrEmpty(email);
            AlertMsgObj obj = new AlertMsgObj(bCreateOTP ? AlertMsgDef.AlertMsgType.CreateAcct : AlertMsgDef.AlertMsgType.Login);
            obj.UserID = uid;
            obj.Password = pwd;

            if (bCreateOTP)
            {
                // A TotalRecords above zero makes GenMsg write the record-count element before the
                // items.
                obj.TotalRecords = 1;
                obj.AddMember(AlertMsgDef.AlertKEY.SMS, sms, 0, true);
                obj.AddMember(AlertMsgDef.AlertKEY.EMAIL, email, 0, true);
            }

            return obj;
        }

        private AlertSenderInfo GetSenderInfo(WebClient client)
        {
            if (client == null)
                return null;

            AlertSenderInfo info = null;
            try
            {
                dictSenderInfo.TryGetValue(client, out info);
            }
            catch
            {
                info = null;
            }

            return info;
        }

        private void AddSenderInfo(WebClient client, int senderID, AlertMsgDef.AlertMsgType msgType)
        {
            if (client == null || senderID == int.MinValue)
                return;

            AlertSenderInfo si = new AlertSenderInfo(client, senderID, msgType);
            si.SentTime = DateTime.Now;
            try
            {
                // Keyed by the client instance; registering the same client again replaces its
                // earlier entry instead of failing.
                dictSenderInfo.AddOrUpdate(client, si, (key, old) => si);
            }
            catch
            {
            }
        }

        private void RemoveSenderInfo(WebClient client)
        {
            if (client == null)
                return;

            if (dictSenderInfo.ContainsKey(client))
            {
                try
                {
                    AlertSenderInfo old;
                    dictSenderInfo.TryRemove(client, out old);
                }
                catch
                {
                }
            }
        }

        private void ClearSenderInfo()
        {
            if (dictSenderInfo.Count > 0)
            {
                // Enumerating a ConcurrentDictionary while another thread changes it does not
                // throw; Clear then removes every entry.
                foreach (var row in dictSenderInfo)
                {
                    WebClient client = row.Key as WebClient;
                    if (reqCtrl != null)
                        reqCtrl.CancelSendRequest(client);
                }

                dictSenderInfo.Clear();
            }
        }


        #endregion


        #region Public Delegate

        /// <summary>
        /// OnMessage carries a status or error code, with obj holding ErrCode and ErrMessage when
        /// there is one. OnDataRespObj carries a reply object for the caller to read.
        /// </summary>
        public delegate void OnMessage(object sender, int senderID, AlertDataCtrlDef.AlertMsgCode code, AlertMsgObj obj = null);
        public delegate void OnDataRespObj(object sender, int senderID, AlertMsgObj obj = null);

        #endregion


        #region Private Attribute

        // Basic variable
        private WebReqCtrl reqCtrl;
        private string sDomain;
        private string sUserID;
        private string sToken;
        /// <summary>
        /// Set only from a 20001 login reply and cleared by Logout. SendMsg refuses non-forced
        /// sends while it is empty.
        /// </summary>
        private string sSessionID;
        /// <summary>
        /// Changes only through Login, ProcessLogin, ProcessMessage and Logout. Login and
        /// ChangeToken check it to reject calls made at the wrong point in the chain.
        /// </summary>
        private ConnState reqStatus = ConnState.None;

        // Data variable
        private readonly ConcurrentDictionary<object, AlertSenderInfo> dictSenderInfo = new ConcurrentDictionary<object, AlertSenderInfo>();     // client => AlertSenderInfo

        // Timer
        private System.Timers.Timer timer_CheckEvent = null;


        #endregion


        #region Public Event

        public event OnMessage MessageDelegate;
        public event OnDataRespObj DataRespObjDelegate;

        #endregion
    }
}
