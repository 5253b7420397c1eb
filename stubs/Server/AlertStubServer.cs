// Stand-in for the two servers the app and NortaRen talk to, which cannot be had here: the
// broker-list server (GET ASDBHandler/UserGetBrokerList2.aspx and the broker icons) and the alert
// server (POST asdbhandler/<page>.aspx, body "xml=<seldeno_msg ...>"). It listens on this machine's
// loopback address only and builds every answer, when asked, from its data files: brokers.json,
// users.json and icons/. Sessions and accounts made here live as long as the process.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace ServerStandIn
{
    public class AlertStubServer
    {
        private const string MSG_CODE = "msg_code";
        private const string MSG_INFO = "msg_info";

        private readonly string dataDir;
        private readonly ConcurrentDictionary<string, string> sessions = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, (string Password, string Otp)> pendingAccounts = new ConcurrentDictionary<string, (string, string)>();
        private readonly ConcurrentDictionary<string, (string Password, string Token)> createdAccounts = new ConcurrentDictionary<string, (string, string)>();

        public AlertStubServer(string dataDir)
        {
            this.dataDir = dataDir;
        }

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: Server PORT [DATA_FOLDER]");
                return 2;
            }
            string dataDir = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
            WebApplication app = Build(port, dataDir);
            Console.WriteLine("[server] listening on loopback port {0}, data in {1}", port, dataDir);
            app.Run();
            return 0;
        }

        public static WebApplication Build(int port, string dataDir)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
            WebApplication app = builder.Build();
            AlertStubServer server = new AlertStubServer(dataDir);
            app.MapGet("/ASDBHandler/UserGetBrokerList2.aspx", (HttpContext ctx) =>
                server.Reply(ctx, server.Response("api_user_get_broker_list", 0, server.BrokerItems())));
            app.MapGet("/icons/{name}", (string name) =>
            {
                string path = Path.Combine(dataDir, "icons", Path.GetFileName(name));
                return File.Exists(path) ? Results.File(path, "image/png") : Results.NotFound();
            });
            app.MapPost("/asdbhandler/{page}", async (HttpContext ctx) =>
            {
                string body = await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync();
                return server.Reply(ctx, server.Answer(body));
            });
            return app;
        }

        /// <summary>
        /// The answer to one alert request, in the reply format AlertMsgParser reads.
        /// </summary>
        public XDocument Answer(string body)
        {
            XDocument request;
            try
            {
                request = XDocument.Parse(body.StartsWith("xml=") ? body.Substring(4) : body);
            }
            catch (Exception)
            {
                return Response("", -1, Item((MSG_CODE, "30000"), (MSG_INFO, "Invalid packet")));
            }
            XElement header = request.Root?.Element("header");
            string msgId = (string)header?.Element("msg_id") ?? "";
            string userId = (string)header?.Element("user_id");
            string password = (string)header?.Element("password");
            string sessionId = (string)header?.Element("session_id");
            Dictionary<string, string> members = request.Root?.Element("data")?.Element("item")?.Elements("member")
                .GroupBy(m => (string)m.Attribute("key")).ToDictionary(g => g.Key, g => g.Last().Value) ?? new Dictionary<string, string>();
            Console.WriteLine("[server] {0} user={1} session={2}", msgId, userId, sessionId);

            switch (msgId)
            {
                case "api_logon":
                    return Logon(msgId, userId, password);
                case "api_logon_create_account":
                    if (!members.TryGetValue("sms", out string sms) || !members.TryGetValue("email", out string email) || string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(password))
                        return Response(msgId, 1, Item((MSG_CODE, "30001"), (MSG_INFO, "Invalid account details")));
                    string otp = RandomNumberGenerator.GetInt32(0, 1000000).ToString("000000");
                    pendingAccounts[userId] = (password, otp);
                    Console.WriteLine("[server] OTP for {0} sent to {1} and {2}: {3}", userId, sms, email, otp);
                    return Response(msgId, 0, Item((MSG_CODE, "40002"), (MSG_INFO, "OTP required")));
                case "api_account_otp_input":
                    members.TryGetValue("otp_id", out string input);
                    if (userId == null || !pendingAccounts.TryGetValue(userId, out var pending) || pending.Otp != input)
                        return Response(msgId, 1, Item((MSG_CODE, "30034"), (MSG_INFO, "Invalid OTP")));
                    pendingAccounts.TryRemove(userId, out _);
                    createdAccounts[userId] = (pending.Password, "TK-" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant());
                    return Logon(msgId, userId, pending.Password);
                case "api_logout":
                    return sessionId != null && sessions.TryRemove(sessionId, out _)
                        ? Response(msgId, 0, Item((MSG_CODE, "0"), (MSG_INFO, "Logged out")))
                        : InvalidSession(msgId);
                case "fe_update_app_token":
                case "mapi_get_alerts_criteria":
                case "mapi_get_user_alerts":
                    return LiveSession(sessionId, out _) ? Response(msgId, 0, Item((MSG_CODE, "0"), (MSG_INFO, "OK"))) : InvalidSession(msgId);
                case "api_get_account_details":
                    return LiveSession(sessionId, out string user)
                        ? Response(msgId, 0, Item((MSG_CODE, "0"), (MSG_INFO, "OK"), ("user_id", user)))
                        : InvalidSession(msgId);
                case "api_user_get_broker_list":
                    return LiveSession(sessionId, out _)
                        ? Response(msgId, 0, new[] { Item((MSG_CODE, "0"), (MSG_INFO, "OK")) }.Concat(BrokerItems()).ToArray())
                        : InvalidSession(msgId);
                default:
                    return Response(msgId, -1, Item((MSG_CODE, "30000"), (MSG_INFO, "Unsupported message")));
            }
        }

        /// <summary>
        /// A logon checks the user and password against users.json (and the accounts made here):
        /// 20001 with a new session and the user's app token, or 30001.
        /// </summary>
        private XDocument Logon(string msgId, string userId, string password)
        {
            string token = null;
            foreach (JsonElement user in ReadJson("users.json").EnumerateArray())
                if (user.GetProperty("user_id").GetString() == userId && user.GetProperty("password").GetString() == password)
                    token = user.GetProperty("token").GetString();
            if (token == null && userId != null && createdAccounts.TryGetValue(userId, out var created) && created.Password == password)
                token = created.Token;
            if (token == null)
                return Response(msgId, 1, Item((MSG_CODE, "30001"), (MSG_INFO, "Invalid user or password")));

            string session = Guid.NewGuid().ToString("N");
            sessions[session] = userId;
            return Response(msgId, 0, Item((MSG_CODE, "20001"), (MSG_INFO, "Logon success"), ("session_id", session), ("token", token)));
        }

        private bool LiveSession(string sessionId, out string user)
        {
            user = null;
            return sessionId != null && sessions.TryGetValue(sessionId, out user);
        }

        private XDocument InvalidSession(string msgId)
        {
            return Response(msgId, 1, Item((MSG_CODE, "30004"), (MSG_INFO, "Invalid session")));
        }

        /// <summary>
        /// One item per broker of brokers.json, one member per field.
        /// </summary>
        private XElement[] BrokerItems()
        {
            return ReadJson("brokers.json").EnumerateArray()
                .Select(b => Item(b.EnumerateObject().Select(p => (p.Name, p.Value.ToString())).ToArray()))
                .ToArray();
        }

        private JsonElement ReadJson(string file)
        {
            return JsonDocument.Parse(File.ReadAllText(Path.Combine(dataDir, file))).RootElement;
        }

        private static XElement Item(params (string Key, string Value)[] members)
        {
            return new XElement("item", members.Select(m => new XElement("member", new XAttribute("key", m.Key), m.Value)));
        }

        private XDocument Response(string msgId, int status, params XElement[] items)
        {
            return new XDocument(new XDeclaration("1.0", "UTF-8", "yes"),
                new XElement("seldeno_msg",
                    new XElement("header", new XElement("msg_type", "response"), new XElement("msg_id", msgId)),
                    new XElement("data",
                        new XElement("status", status),
                        new XElement("status_info", status == 0 ? "OK" : "FAIL"),
                        new XElement("total_record", items.Length),
                        items)));
        }

        /// <summary>
        /// The reply as UTF-8 XML, gzip-compressed when the request accepts gzip.
        /// </summary>
        private IResult Reply(HttpContext ctx, XDocument doc)
        {
            byte[] data = Encoding.UTF8.GetBytes(doc.Declaration + doc.ToString(SaveOptions.DisableFormatting));
            if (ctx.Request.Headers.AcceptEncoding.ToString().Contains("gzip", StringComparison.OrdinalIgnoreCase))
            {
                using MemoryStream ms = new MemoryStream();
                using (GZipStream gz = new GZipStream(ms, CompressionLevel.Optimal))
                    gz.Write(data, 0, data.Length);
                data = ms.ToArray();
                ctx.Response.Headers.ContentEncoding = "gzip";
            }
            return Results.Bytes(data, "text/xml; charset=utf-8");
        }
    }
}
