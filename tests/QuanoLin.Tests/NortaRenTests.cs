using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using NLog;
using NortaRen.Common;
using NortaRen.Definition;
using NortaRen.Net.Alert;
using NortaRen.ObjectExtra;
using Xunit;

namespace QuanoLin.Tests
{
    public class NortaRenTests
    {
        [Fact]
        public void CommResLayersLabelsColoursAndImagesAndRaisesTheirChange()
        {
            // The calls with true set a known start before the handler is attached, so only the
            // two changes below are recorded, one event each, in call order.
            CommRes.UpdateAssembly(null, typeof(NortaRenTests));
            CommRes.CustResName = null;
            CommRes.ChangeLanguage(Language.English, true);
            CommRes.ChangeTheme(Theme.White, true);
            var raised = new List<string>();
            PropertyChangedEventHandler handler = (s, e) => raised.Add(e.PropertyName);
            CommRes.Instance.PropertyChanged += handler;
            try
            {
                CommRes.ChangeLanguage(Language.SimplifiedChinese);
                CommRes.ChangeTheme(Theme.Black);
            }
            finally
            {
                CommRes.Instance.PropertyChanged -= handler;
            }

            Assert.Equal(new[] { "CurrLang", "CurrTheme" }, raised);
            // The language file overrides LBL_HELLO while LBL_ONLY_BASE keeps its base text, and
            // the Black theme changes both colours and the back image.
            Assert.Equal("你好", CommRes.LabelDict["LBL_HELLO"]);
            Assert.Equal("Base only", CommRes.LabelDict["LBL_ONLY_BASE"]);
            Assert.Equal("#FF000000", CommRes.ThemeDict["BGCOLOR_APPLICATION"]);
            Assert.Equal("#FF000000", CommRes.ThemeDict["FGCOLOR_TEXT"]);
            Assert.Equal("back_dark.png", CommRes.ImgDict["IMG_BACK"]);
            Assert.Equal("logo.png", CommRes.ImgDict["IMG_LOGO"]);

            // English has no language file: the base layer alone comes back.
            CommRes.ChangeLanguage(Language.None);
            Assert.Equal(Language.English, CommRes.Instance.CurrLang);
            Assert.Equal("Hello", CommRes.LabelDict["LBL_HELLO"]);
        }

        /// <summary>
        /// Lookup goes to the requested language, then English, then the empty string rather than
        /// null.
        /// </summary>
        [Fact]
        public void LangStringFallsBackToEnglishThenEmpty()
        {
            var name = new LangString { EN = "Harbour", TC = "海港" };
            Assert.Equal("海港", name.ToString(Language.TraditionalChinese));
            Assert.Equal("Harbour", name.ToString(Language.SimplifiedChinese));
            name.EN = null;
            Assert.False(name.Has(Language.English));
            Assert.Equal(string.Empty, name.ToString(Language.SimplifiedChinese));
        }

        /// <summary>
        /// The generator writes a request, which the parser refuses with null; only with msg_type
        /// swapped to response does the same text parse.
        /// </summary>
        [Fact]
        public void GeneratedMessageParsesBackOnlyAsAResponse()
        {
            var obj = new AlertMsgObj(AlertMsgDef.AlertMsgType.BrokerList) { UserID = "alice", SessionID = "S1" };
            obj.AddMember(AlertMsgDef.AlertKEY.TRADE_BROKER_ID, "B001");
            obj.AddMember(AlertMsgDef.AlertKEY.COMPANY_TC, "海港證券");
            // The third argument puts this member in a second item, index 1, which is why two
            // items are parsed.
            obj.AddMember(AlertMsgDef.AlertKEY.TRADE_BROKER_ID, "B002", 1);
            string request = AlertMsgGenerator.GenMsg(obj);

            byte[] data = Encoding.UTF8.GetBytes(request);
            Assert.Null(AlertMsgParser.ParseMsg(ref data));

            data = Encoding.UTF8.GetBytes(request.Replace("<msg_type>request</msg_type>", "<msg_type>response</msg_type>"));
            AlertMsgObj parsed = AlertMsgParser.ParseMsg(ref data);
            Assert.Equal(AlertMsgDef.AlertMsgType.BrokerList, parsed.MsgType);
            Assert.Equal(2, parsed.Items.Count);
            Assert.Equal("海港證券", parsed.GetMembers(0)[AlertMsgDef.AlertKEY.COMPANY_TC]);
            Assert.Equal("B002", parsed.GetMembers(1)[AlertMsgDef.AlertKEY.TRADE_BROKER_ID]);

            // A response with an unknown id still parses, to an object with MsgType None instead
            // of null.
            data = Encoding.UTF8.GetBytes(request.Replace("request", "response").Replace("api_user_get_broker_list", "api_unknown"));
            Assert.Equal(AlertMsgDef.AlertMsgType.None, AlertMsgParser.ParseMsg(ref data).MsgType);
        }

        [Fact]
        public void AesEncryptsAndDecryptsBack()
        {
            const string key = "0123456789abcdef0123456789abcdef";
            string secret = AESCrypto.EncryptString("B001,alice 令牌", key);
            Assert.NotEqual("B001,alice 令牌", secret);
            Assert.Equal("B001,alice 令牌", AESCrypto.DecryptString(secret, key));
            // A wrong key must give null rather than throw or return garbled text.
            Assert.Null(AESCrypto.DecryptString(secret, "fedcba9876543210fedcba9876543210"));
        }

        [Fact]
        public void LoggerWritesAFileThatGetAllFileLogsLists()
        {
            string root = Path.Combine(TestEnv.NewDataDir(), "Logs") + "/";
            const string config = "<nlog xmlns=\"http://www.nlog-project.org/schemas/NLog.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">"
                + "<variable name=\"LogPath\" value=\"${LogRootPath}\" />"
                + "<targets><target name=\"file\" xsi:type=\"File\" fileName=\"${LogPath}test.log\" /></targets>"
                + "<rules><logger name=\"*\" levels=\"${ConsoleLevels}\" writeTo=\"file\" /></rules></nlog>";
            // ShowInfo is on before Initialization, which must fill in LogRootPath and
            // ConsoleLevels for the config so that the Info entry below reaches the file.
            LoggerCtrl.ShowInfo = true;
            LoggerCtrl.Initialization(config, root);

            Assert.Equal(root, LoggerCtrl.GetLogPath());
            LogManager.GetLogger("test").Info("written");
            LogManager.Flush();
            string file = Assert.Single(LoggerCtrl.GetAllFileLogs());
            Assert.Contains("written", File.ReadAllText(file));
        }

        [Fact]
        public void NumericExtensionPassesUnsetMarkersThrough()
        {
            // int.MinValue, long.MinValue and NaN mark unset values: if either side is one,
            // CalDiff returns the marker, not a difference.
            Assert.Equal(int.MinValue, 5.CalDiff(int.MinValue));
            Assert.Equal(long.MinValue, long.MinValue.CalDiff(3L));
            Assert.True(double.IsNaN(double.NaN.CalDiff(1.0)));
            // 30000 minus -10000 is 40000, too big for a short, so it wraps to 40000 - 65536 =
            // -25536.
            Assert.Equal((short)-25536, ((short)30000).CalDiff((short)-10000));
            // CompareFlag gives short.MinValue when a side is unset, else -1 or 1: 2 against 7 is
            // -1, and 9 against 7 is 1.
            Assert.Equal(short.MinValue, 1.0.CompareFlag(double.NaN));
            Assert.Equal((short)-1, 2.CompareFlag(7));
            Assert.Equal((short)1, 9L.CompareFlag(7L));
        }

        [Fact]
        public void UriQueryParameterIsReadRawAndARepeatKeepsItsLastValue()
        {
            // The value comes back exactly as written; a missing or empty key gives null.
            var uri = new Uri("afetokenpro://reg?d=QjAwMixib2I=&x=1");
            Assert.Equal("QjAwMixib2I=", uri.GetQueryParameter("d"));
            Assert.Null(uri.GetQueryParameter("y"));
            Assert.Null(uri.GetQueryParameter(""));
            // A repeated key takes its last value, 2, and leaves other keys alone.
            Assert.Equal("2", new Uri("http://h/p?a=1&b=3&a=2").GetQueryParameter("a"));
            Assert.Equal("3", new Uri("http://h/p?a=1&b=3&a=2").GetQueryParameter("b"));
        }

        [Fact]
        public void SenderInfosOfOneClientAreOneInAHashSet()
        {
            // Equality follows the WebClient reference only, ignoring the number: the same client
            // with 2 matches, and a new client with 1 does not.
            var client = new System.Net.WebClient();
            var sent = new HashSet<AlertSenderInfo> { new AlertSenderInfo(client, 1) };
            Assert.Contains(new AlertSenderInfo(client, 2), sent);
            Assert.DoesNotContain(new AlertSenderInfo(new System.Net.WebClient(), 1), sent);
        }

        [Fact]
        public void JObjectBooleansAreZeroOrOneAndDatesCarryTheHourOffset()
        {
            var content = new JObject();
            // AddBoolean stores 1, which GetBoolean reads as true. For 2 or a missing key the
            // default decides: false without one, true when true is passed.
            content.AddBoolean("on", true);
            content["two"] = 2;
            Assert.Equal(1, (int)content["on"]);
            Assert.True(content.GetBoolean("on"));
            Assert.False(content.GetBoolean("two"));
            Assert.True(content.GetBoolean("two", true));
            Assert.True(content.GetBoolean("missing", true));

            var time = new DateTime(2026, 12, 14, 10, 0, 0);
            // The offset is added on writing, so 10:00 with offset 7 is stored as 17:00 in a
            // digits-only string, and reading with the same offset takes it off again.
            content.AddDateWithTime("at", time, 7);
            Assert.Equal("20261214170000", content.GetString("at"));
            Assert.Equal(time, content.GetDateWithTime("at", 7));
            Assert.Equal(DateTime.MinValue, content.GetDateWithTime("missing"));
            content.AddString("bad", "not a date");
            Assert.Equal(DateTime.MinValue, content.GetDateWithTime("bad"));
            content.AddTime("t", new TimeSpan(10, 0, 0), 7);
            Assert.Equal(new TimeSpan(10, 0, 0), content.GetTime("t", 7));
        }
    }
}
