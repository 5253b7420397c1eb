using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using NortaRen.Common;
using NortaRen.Net;
using NortaRen.Net.Alert;
using PhoneStandIn;
using QuanoLin.Definition;
using QuanoLin.Handler;
using ServerStandIn;
using Xunit;
using Code = NortaRen.Net.Alert.AlertDataCtrlDef.AlertMsgCode;

namespace QuanoLin.Tests
{
    /// <summary>
    /// The app and NortaRen against the server stand-in, run in this process on a free loopback
    /// port.
    /// </summary>
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// A new port for each instance keeps servers from different tests from clashing.
        /// </summary>
        private readonly int port = TestEnv.FreePort();
        private readonly WebApplication server;
        /// <summary>
        /// The process-wide proxy as it was before the test, kept so Dispose can put it back after
        /// a test replaces it.
        /// </summary>
        private readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
        private string Domain => "http://localhost:" + port;

        public ServerTests()
        {
            server = AlertStubServer.Build(port, Path.Combine(AppContext.BaseDirectory, "data"));
            MapTestPages(server);
            // Started on a pool thread, like StopServer, and waited on so the server is listening
            // before any test sends a request.
            System.Threading.Tasks.Task.Run(() => server.StartAsync()).Wait();
        }

        public void Dispose()
        {
            // The proxy is restored first, so later tests in the process do not reach this server
            // through it.
            WebRequest.DefaultWebProxy = proxy;
            StopServer();
        }

        /// <summary>
        /// Off the phone's main thread, whose queue runs only when the phone pumps it.
        /// </summary>
        private void StopServer()
        {
            System.Threading.Tasks.Task.Run(() => server.StopAsync()).Wait();
        }

        [Fact]
        public void DownloadFillsTheOfflineListAndIconsAndAFailureKeepsTheCopy()
        {
            string dir = TestEnv.NewDataDir();
            TestEnv.ResetSource();
            CommonSource.Instance.AddToken(new TokenItem("B002", "bob"));
            ConfigHandler.SaveTokenList();
            // As http_proxy does on the phone stand-in: the app's broker-list host is this server.
            WebRequest.DefaultWebProxy = new WebProxy(Domain);

            Phone phone = TestEnv.StartPhone(dir);
            try
            {
                // One second lets the broker list and the icons download. The three brokers arrive
                // in ID order, and B003 is marked as expired.
                TestEnv.Run(phone, "wait 1");
                Assert.Equal(NetState.Connected, CommonSource.Instance.BrokerListState);
                Assert.Equal(new[] { "B001", "B002", "B003" }, CommonSource.Instance.OfflineBrokerList.Select(b => b.BrokerID));
                Assert.True(CommonSource.Instance.GetOfflineBroker("B003").IsExpired);
                // Each icon is stored under the BrokerIcons folder as the lower-case broker ID
                // with ".png".
                Assert.All(new[] { "b001.png", "b002.png", "b003.png" }, f => Assert.True(File.Exists(Path.Combine(dir, "TokenPro", "BrokerIcons", f))));
                Assert.All(CommonSource.Instance.OfflineBrokerList, b => Assert.Equal(NetState.Connected, b.IconState));
                Assert.Contains("row 1: 九龙资本", phone.Screen());
            }
            finally
            {
                phone.Quit();
            }

            // With the server stopped, the second start's download cannot reach it. The state ends
            // as End, yet the first row and the "available" broker info still come from the copy
            // saved in the first run.
            StopServer();
            phone = TestEnv.StartPhone(dir);
            try
            {
                TestEnv.Run(phone, "wait 1");
                Assert.Equal(NetState.End, CommonSource.Instance.BrokerListState);
                Assert.Contains("row 1: 九龙资本", phone.Screen());
                TestEnv.Run(phone, "tap btnSetting", "tap 3");
                Assert.Contains("券商信息 (#FF202020) | 可用", phone.Screen());
            }
            finally
            {
                phone.Quit();
            }
        }

        /// <summary>
        /// An AlertDataCtrl whose message codes (and data replies) are collected in order.
        /// </summary>
        private class Client
        {
            /// <summary>
            /// Each client has its own controller and queues, so the codes of one login never mix
            /// with another's.
            /// </summary>
            public readonly AlertDataCtrl Ctrl = new AlertDataCtrl();
            /// <summary>
            /// Blocking collections, because the delegates fire on the controller's threads while
            /// the test waits on its own.
            /// </summary>
            public readonly BlockingCollection<Code> Codes = new BlockingCollection<Code>();
            public readonly BlockingCollection<AlertMsgObj> Data = new BlockingCollection<AlertMsgObj>();

            public Client(string domain, string token)
            {
                Ctrl.MessageDelegate += (s, id, code, obj) => Codes.Add(code);
                Ctrl.DataRespObjDelegate += (s, id, obj) => Data.Add(obj);
                Ctrl.UpdateParams(domain, token, true);
            }

            public Code Next()
            {
                // Waits up to 20 seconds for the next code, and fails the test with "no message
                // code" if none arrives.
                Assert.True(Codes.TryTake(out Code code, TimeSpan.FromSeconds(20)), "no message code");
                return code;
            }
        }

        [Fact]
        public void AlertLoginChainSucceedsFailsChangesTokenAndLosesItsSession()
        {
            var same = new Client(Domain, "TK-ALICE-01");
            same.Ctrl.Login(1, "alice", "alice-pass");
            // A good login gives two codes in this order: LoginRebuild and then LoginSuccess.
            Assert.Equal(Code.LoginRebuild, same.Next());
            Assert.Equal(Code.LoginSuccess, same.Next());
            // The session ID is read from the first member group of the first data reply. The
            // logout below uses it.
            string session = same.Data.First().GetMembers(0)["session_id"];

            var wrong = new Client(Domain, "TK-ALICE-01");
            wrong.Ctrl.Login(2, "alice", "nope");
            Assert.Equal(Code.ERR_LoginFail, wrong.Next());
            // A failed login can be tried again.
            wrong.Ctrl.Login(2, "alice", "alice-pass");
            Assert.Equal(Code.LoginRebuild, wrong.Next());
            Assert.Equal(Code.LoginSuccess, wrong.Next());

            // A token the server does not hold gives LoginTokenChg, and calling ChangeToken with
            // the same id and user then completes the login.
            var changed = new Client(Domain, "an-old-token");
            changed.Ctrl.Login(3, "bob", "bob-pass");
            Assert.Equal(Code.LoginTokenChg, changed.Next());
            changed.Ctrl.ChangeToken(3, "bob");
            Assert.Equal(Code.LoginSuccess, changed.Next());

            // The server ends the first session; its next request reports the invalid session.
            var logout = new AlertMsgObj(AlertMsgDef.AlertMsgType.Logout) { UserID = "alice", SessionID = session };
            // The logout message is posted as the "xml" form field, so the server drops that
            // session before the next request.
            new WebClient().UploadString(Domain + "/asdbhandler/UserLogout.aspx", "xml=" + AlertMsgGenerator.GenMsg(logout));
            same.Ctrl.SendMsg(1, new AlertMsgObj(AlertMsgDef.AlertMsgType.UserAlerts));
            Assert.Equal(Code.ERR_InvalidSession, same.Next());

            // With no domain and no token, the login is refused as an invalid parameter instead of
            // being sent.
            var noDomain = new Client(null, null);
            noDomain.Ctrl.Login(4, "alice", "alice-pass");
            Assert.Equal(Code.ERR_InvalidParam, noDomain.Next());
        }

        [Fact]
        public void WebRequestsUnpackGzipAndReportErrors()
        {
            // The first argument is the controller's timeout in seconds, as the later test with 30
            // shows.
            var ctrl = new WebReqCtrl(5, true);
            var bytes = new BlockingCollection<byte[]>();
            var texts = new BlockingCollection<string>();
            var errors = new BlockingCollection<int>();
            ctrl.DidReceivedDataDelegate += (s, c, data) => bytes.Add(data);
            ctrl.DidReceivedStringDelegate += (s, c, data) => texts.Add(data);
            ctrl.DidFailWithErrorDelegate += (s, c, code, msg) => errors.Add(code);

            Assert.NotNull(ctrl.SendRequestByte(Domain + "/ASDBHandler/UserGetBrokerList2.aspx"));
            Assert.True(bytes.TryTake(out byte[] data, TimeSpan.FromSeconds(20)));
            // The received bytes parse directly as a BrokerList message holding three items.
            AlertMsgObj reply = AlertMsgParser.ParseMsg(ref data);
            Assert.Equal(AlertMsgDef.AlertMsgType.BrokerList, reply.MsgType);
            Assert.Equal(3, reply.Items.Count);

            Assert.NotNull(ctrl.SendRequestString(Domain + "/ASDBHandler/UserGetBrokerList2.aspx"));
            Assert.True(texts.TryTake(out string text, TimeSpan.FromSeconds(20)));
            Assert.Contains("海港证券", text);

            // A missing file reaches the error delegate with the HTTP status, 404.
            Assert.NotNull(ctrl.SendRequestByte(Domain + "/icons/none.png"));
            Assert.True(errors.TryTake(out int code, TimeSpan.FromSeconds(20)));
            Assert.Equal(404, code);
            // A string that is not a URL makes the send return null.
            Assert.Null(ctrl.SendRequestByte("not a url"));
            // However many requests went out, the certificate check is registered once.
            Assert.Single(ServicePointManager.ServerCertificateValidationCallback.GetInvocationList());
        }

        /// <summary>
        /// Pages the server stand-in has no need of, for the web-request cases: an error status,
        /// the cookies it was sent, a text in deflate when the request accepts it, and no answer
        /// at all.
        /// </summary>
        private static void MapTestPages(WebApplication app)
        {
            // Answers with whatever status the path names, for example 500 for "/status/500".
            app.MapGet("/status/{status}", (int status) => Results.StatusCode(status));
            // Returns the raw Cookie header, so a test can see how the controller joined the
            // cookies it was given.
            app.MapGet("/cookies", (HttpContext ctx) => ctx.Request.Headers.Cookie.ToString());
            app.MapGet("/deflate", (HttpContext ctx) =>
            {
                byte[] text = Encoding.UTF8.GetBytes("海港证券");
                // Plain text is sent unless Accept-Encoding mentions deflate. A correct text at
                // "/deflate" therefore shows that the controller either did not ask or decoded the
                // body.
                if (!ctx.Request.Headers.AcceptEncoding.ToString().Contains("deflate"))
                    return Results.Bytes(text, "text/plain; charset=utf-8");
                var ms = new MemoryStream();
                // The stream is left open so the bytes can be read after the deflate stream is
                // disposed. Disposing it first writes the final compressed block.
                using (var deflate = new DeflateStream(ms, CompressionLevel.Optimal, true))
                    deflate.Write(text, 0, text.Length);
                ctx.Response.Headers.ContentEncoding = "deflate";
                return Results.Bytes(ms.ToArray(), "text/plain; charset=utf-8");
            });
            // Never answers; the delay ends only when the client aborts, so a timed-out request
            // also frees the server to stop.
            RequestDelegate silent = ctx => System.Threading.Tasks.Task.Delay(System.Threading.Timeout.Infinite, ctx.RequestAborted);
            app.MapGet("/silent", silent);
            // Matches a login sent with the domain "Domain/silent", because the controller appends
            // its asdbhandler page path to the domain.
            app.MapPost("/silent/asdbhandler/{page}", silent);
            // The alert server's answers without the token member.
            var alerts = new AlertStubServer(Path.Combine(AppContext.BaseDirectory, "data"));
            app.MapPost("/notoken/asdbhandler/{page}", async (HttpContext ctx) =>
            {
                var answer = alerts.Answer(await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync());
                answer.Descendants("member").Where(m => (string)m.Attribute("key") == "token").Remove();
                return Results.Text(answer.ToString(), "text/xml; charset=utf-8");
            });
        }

        [Fact]
        public void WebRequestsKeepTheirTimeoutCookiesStatusAndEncoding()
        {
            var ctrl = new WebReqCtrl(30, true);
            var texts = new BlockingCollection<string>();
            var errors = new BlockingCollection<int>();
            ctrl.DidReceivedStringDelegate += (s, c, data) => texts.Add(data);
            ctrl.DidFailWithErrorDelegate += (s, c, code, msg) => errors.Add(code);

            // A 500 answer arrives through the error delegate with that status.
            ctrl.SendRequestByte(Domain + "/status/500");
            Assert.True(errors.TryTake(out int code, TimeSpan.FromSeconds(20)));
            Assert.Equal(500, code);

            ctrl.SetCookies(new List<string> { "a=1", "b=2" });
            ctrl.SendRequestString(Domain + "/cookies");
            Assert.True(texts.TryTake(out string cookies, TimeSpan.FromSeconds(20)));
            // The two cookies reach the server joined as "a=1; b=2".
            Assert.Equal("a=1; b=2", cookies);

            ctrl.SendRequestString(Domain + "/deflate");
            Assert.True(texts.TryTake(out string text, TimeSpan.FromSeconds(20)));
            Assert.Equal("海港证券", text);

            // A request's own timeout (seconds) wins over the controller's 30.
            ctrl.SendRequestString(Domain + "/silent", timeout: 1);
            // The 15-second wait is shorter than the controller's 30, so an error arrives here
            // only if the request's own 1-second timeout is used.
            Assert.True(errors.TryTake(out _, TimeSpan.FromSeconds(15)), "no timeout");

            // Login's timeout is in milliseconds.
            var login = new Client(Domain + "/silent", "TK-ALICE-01");
            // 2000 ms is 2 seconds, well within the 15-second wait, and the timeout is reported as
            // ERR_LoginFail.
            login.Ctrl.Login(5, "alice", "alice-pass", msTO: 2000);
            Assert.True(login.Codes.TryTake(out Code failed, TimeSpan.FromSeconds(15)), "no login timeout");
            Assert.Equal(Code.ERR_LoginFail, failed);

            // A login reply without a token keeps the app's token.
            var noToken = new Client(Domain + "/notoken", "TK-ALICE-01");
            noToken.Ctrl.Login(6, "alice", "alice-pass");
            Assert.Equal(Code.LoginRebuild, noToken.Next());
            Assert.Equal(Code.LoginSuccess, noToken.Next());
        }
    }
}
