using System;
using System.IO;
using System.Linq;
using System.Text;
using NortaRen.Common;
using PhoneStandIn;
using QuanoLin.Handler;
using QuanoLin.Workspace;
using Xamarin.Forms;
using Xunit;

namespace QuanoLin.Tests
{
    /// <summary>
    /// The screen jobs, run through the App's own pages and cells on the phone stand-in.
    /// </summary>
    public class PhoneTests
    {
        /// <summary>
        /// The same singleton the running app uses, so tests can read and change the app's token
        /// list directly.
        /// </summary>
        private static CommonSource Source => CommonSource.Instance;

        /// <summary>
        /// Returns an empty string when the file was never written, which lets a test check that
        /// nothing was saved as well as what was saved.
        /// </summary>
        private static string SavedTokens(string dataDir)
        {
            string path = Path.Combine(dataDir, "TokenPro", "TokenList.json");
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        /// <summary>
        /// Saves the given tokens into a new data directory before any phone starts, so the phone
        /// finds them when it starts on the returned directory.
        /// </summary>
        private static string WithTokens(params (string Broker, string Login)[] tokens)
        {
            string dir = TestEnv.NewDataDir();
            TestEnv.ResetSource();
            foreach (var t in tokens)
                Source.AddToken(new TokenItem(t.Broker, t.Login));
            ConfigHandler.SaveTokenList();
            return dir;
        }

        [Fact]
        public void StartShowsTheTokenListAfterTheSplashAndLogs()
        {
            string dir = TestEnv.NewDataDir();
            // The splash is left in place here so the first assertion can still see it, while the
            // other tests omit this argument and assert on the token list straight away.
            Phone phone = TestEnv.StartPhone(dir, passSplash: false);
            try
            {
                // After one second the splash is still in front, and three seconds later the token
                // list has replaced it.
                TestEnv.Run(phone, "wait 1");
                Assert.IsType<SplashPage>(phone.FrontPage);
                TestEnv.Run(phone, "wait 3");
                Assert.IsType<TokenListPage>(phone.FrontPage);
                Assert.Contains("令牌生成器", phone.Screen());
                // Starting up must also have written at least one file into the Logs folder under
                // the data directory.
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(dir, "TokenPro", "Logs")));
            }
            finally
            {
                phone.Quit();
            }
        }

        [Fact]
        public void TapCopiesTheCodeAndDeleteAsksFirst()
        {
            string dir = WithTokens(("B001", "alice"), ("B002", "bob"));
            Phone phone = TestEnv.StartPhone(dir);
            try
            {
                Assert.Equal(2, phone.Rows.Count);
                TestEnv.Run(phone, "tap 1");
                // Tapping a row copies its current code with spaces removed, so a code shown as
                // "123 456" arrives in the clipboard as "123456".
                Assert.Equal(Source.GenSoftToken(Source.GetToken("B001", "alice")).Replace(" ", ""), Xamarin.Essentials.Clipboard.Text);
                Assert.Equal("验证码已复制", phone.Alert.Title);
                // The copy alert is dismissed with "ok" before the delete button on row 2 is
                // tapped.
                TestEnv.Run(phone, "ok", "tap 2 btnDelete");
                Assert.Equal("删除此令牌？", phone.Alert.Title);
                // Cancelling the confirmation must leave both rows in place.
                TestEnv.Run(phone, "cancel");
                Assert.Equal(2, phone.Rows.Count);
                // Confirming must remove bob's token from the screen, from CommonSource and from
                // the saved TokenList.json.
                TestEnv.Run(phone, "tap 2 btnDelete", "ok");
                Assert.Single(phone.Rows);
                Assert.Null(Source.GetToken("B002", "bob"));
                Assert.DoesNotContain("bob", SavedTokens(dir));
            }
            finally
            {
                phone.Quit();
            }
        }

        [Fact]
        public void LanguageAndThemeChosenStayAfterARestart()
        {
            string dir = TestEnv.NewDataDir();
            Phone phone = TestEnv.StartPhone(dir);
            // Opens settings and then the language row; in the screen text, the value in
            // parentheses is the colour each label is drawn in.
            TestEnv.Run(phone, "tap btnSetting", "tap 1");
            Assert.Contains("简体中文 (#FF202020) | (selected)", phone.Screen());
            // Row 3 of the language list is picked, then row 1 of the theme list, which is Dark.
            // The labels switch to the light text colour #FFE0E0E0.
            TestEnv.Run(phone, "tap 3", "tap btnBack", "tap 2", "tap 1");
            Assert.Contains("Dark (#FFE0E0E0) | (selected)", phone.Screen());
            TestEnv.Run(phone, "tap btnBack");
            Assert.Contains("row 1: Language (#FFE0E0E0) | English (#FFA0A0A0)", phone.Screen());
            // This first phone is quit outside a try block, because the second start on the same
            // directory is what checks that the choices were saved.
            phone.Quit();

            phone = TestEnv.StartPhone(dir);
            try
            {
                // After the restart, the dark background and the English title show that the theme
                // and language came back from disk.
                Assert.StartsWith("== TokenListPage (background #FF101010) ==", phone.Screen());
                Assert.Contains("Token Generator (#FFFFFFFF)", phone.Screen());
            }
            finally
            {
                phone.Quit();
            }
        }

        [Fact]
        public void SystemInfoShowsItsRowsAndReportAProblemMailsTheLogs()
        {
            string dir = TestEnv.NewDataDir();
            Phone phone = TestEnv.StartPhone(dir);
            TextWriter console = Console.Out;
            var output = new StringWriter();
            try
            {
                TestEnv.Run(phone, "tap btnSetting", "tap 3");
                string screen = phone.Screen();
                // The system info page shows six rows. Broker info reads as unavailable here
                // because no broker list was ever downloaded into this directory.
                Assert.Equal(6, phone.Rows.Count);
                Assert.Contains("应用版本 (#FF202020) | 1.0.0(1)", screen);
                Assert.Contains("设备类型 (#FF202020) | 手机", screen);
                Assert.Contains("设备名称 (#FF202020) | " + Environment.MachineName, screen);
                Assert.Contains("券商信息 (#FF202020) | 不可用", screen);
                Assert.Contains("相机 (#FF202020) | 可用", screen);

                Console.SetOut(output);
                // Going back to settings and tapping row 4 sends the log mail. The output is
                // asserted after the finally block, once the phone has quit.
                TestEnv.Run(phone, "back", "tap 4");
            }
            finally
            {
                Console.SetOut(console);
                phone.Quit();
            }
            Assert.Contains("[mail] subject: [HK][TokenPro] log:", output.ToString());
            Assert.Contains("[mail] attached: " + Path.Combine(dir, "TokenPro", "Logs"), output.ToString());
        }

        [Fact]
        public void TypedTokenIsRegisteredSavedAndShown()
        {
            string dir = TestEnv.NewDataDir();
            Phone phone = TestEnv.StartPhone(dir);
            try
            {
                TestEnv.Run(phone, "tap btnReg", "type entBroker B001", "type entLogin alice", "tap btnConfirm");
                Assert.IsType<TokenListPage>(phone.FrontPage);
                Assert.NotNull(Source.GetToken("B001", "alice"));
                Assert.Contains("alice", SavedTokens(dir));
                // A new row shows the broker, the login ID and a six-digit code split into two
                // groups of three.
                Assert.Matches("row 1: B001 .* ID: alice .* [0-9]{3} [0-9]{3} ", phone.Screen());
                TestEnv.Run(phone, "tap btnReg");
                // Opening the form again must start with empty fields rather than the last entry.
                Assert.DoesNotContain("[entry entBroker] B001", phone.Screen());
            }
            finally
            {
                phone.Quit();
            }
        }

        [Fact]
        public void ScannedCodeFillsTheForm()
        {
            string dir = TestEnv.NewDataDir();
            Phone phone = TestEnv.StartPhone(dir);
            try
            {
                string code = Convert.ToBase64String(Encoding.UTF8.GetBytes("B002,bob"));
                TestEnv.Run(phone, "tap btnReg", "tap btnScan");
                Assert.IsType<QRScanPage>(phone.FrontPage);
                // The camera keeps the code in view and reads it twice; a link may repeat "d".
                phone.Scan("afetokenpro://reg?d=" + code + "&d=" + code);
                phone.Scan("afetokenpro://reg?d=" + code + "&d=" + code);
                // Lets the phone run its queued work, so both reads have been handled before the
                // page and the fields are checked.
                phone.Settle();
                // Two reads of the same code, each naming "d" twice, must still end in one return
                // to the filled form.
                Assert.IsType<TokenRegPage>(phone.FrontPage);
                Assert.Contains("[entry entBroker] B002", phone.Screen());
                Assert.Contains("[entry entLogin] bob", phone.Screen());
                TestEnv.Run(phone, "tap btnConfirm");
                Assert.Contains("bob", SavedTokens(dir));
            }
            finally
            {
                phone.Quit();
            }
        }

        [Fact]
        public void EmptyFieldsAndBadCodesEndInAlertsWithNothingSaved()
        {
            string dir = TestEnv.NewDataDir();
            Phone phone = TestEnv.StartPhone(dir);
            try
            {
                // With the login field left empty, confirming gives an alert and the form stays
                // open.
                TestEnv.Run(phone, "tap btnReg", "type entBroker B001", "tap btnConfirm");
                Assert.Equal("请输入券商代号和登录账号", phone.Alert.Message);
                TestEnv.Run(phone, "ok");
                Assert.IsType<TokenRegPage>(phone.FrontPage);

                // Text that is not a registration link gives the invalid-code alert and returns to
                // the form with the typed broker kept.
                TestEnv.Run(phone, "tap btnScan", "scan hello");
                Assert.Equal("无效的二维码", phone.Alert.Message);
                TestEnv.Run(phone, "ok");
                Assert.IsType<TokenRegPage>(phone.FrontPage);
                Assert.Contains("[entry entBroker] B001", phone.Screen());

                // A code that decodes to one part only.
                TestEnv.Run(phone, "tap btnScan", "scan afetokenpro://reg?d=" + Convert.ToBase64String(Encoding.UTF8.GetBytes("B009")));
                Assert.Equal("无效的二维码", phone.Alert.Message);
                TestEnv.Run(phone, "ok");
                Assert.Contains("[entry entBroker] B001", phone.Screen());
                // None of the failed attempts may add a token or create TokenList.json.
                Assert.Empty(Source.TokenList);
                Assert.Equal(string.Empty, SavedTokens(dir));
            }
            finally
            {
                phone.Quit();
            }
        }
    }
}
