using System;
using System.Threading;
using System.Threading.Tasks;
using NortaRen.Net.Alert;

namespace NortaRen.Example
{
    /// <summary>
    /// Logs in to the alert server at the given domain, prints each message code and each data
    /// reply's type until the login succeeds or fails, then logs out.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: NortaRen.Example DOMAIN USER PASSWORD [APP_TOKEN]");
                return 2;
            }
            string domain = args[0], user = args[1], password = args[2];
            string token = args.Length > 3 ? args[3] : "example-app-token";
            const int senderID = 1;

            AlertDataCtrl ctrl = new AlertDataCtrl();
            var result = new TaskCompletionSource<AlertDataCtrlDef.AlertMsgCode>();
            ctrl.MessageDelegate += (sender, id, code, obj) =>
            {
                Console.WriteLine("message: {0}{1}", code, obj?.ErrMessage != null ? $" ({obj.ErrMessage})" : "");
                // The server's token differs from ours: the caller goes on with ChangeToken.
                if (code == AlertDataCtrlDef.AlertMsgCode.LoginTokenChg)
                    ctrl.ChangeToken(id, user);
                else if (code == AlertDataCtrlDef.AlertMsgCode.LoginSuccess || code.ToString().StartsWith("ERR_"))
                    result.TrySetResult(code);
            };
            ctrl.DataRespObjDelegate += (sender, id, obj) => Console.WriteLine("data: {0}", obj?.MsgType);

            ctrl.UpdateParams(domain, token, true);
            ctrl.Login(senderID, user, password);
            bool answered = result.Task.Wait(TimeSpan.FromSeconds(30));
            if (!answered)
                Console.WriteLine("no answer from {0}", domain);

            ctrl.Logout();
            // The logout request goes out asynchronously; give it a moment before the process ends.
            Thread.Sleep(500);
            return answered && result.Task.Result == AlertDataCtrlDef.AlertMsgCode.LoginSuccess ? 0 : 1;
        }
    }
}
