using System;
using System.IO;
using System.Linq;
using System.Text;
using NortaRen.Common;
using NortaRen.Definition;
using PhoneStandIn;
using QuanoLin.Custom;
using QuanoLin.Definition;
using QuanoLin.Handler;
using QuanoLin.Workspace;
using Xamarin.Forms;
using Xunit;

namespace QuanoLin.Tests
{
    public class AppTests
    {
        private static CommonSource Source => CommonSource.Instance;

        /// <summary>
        /// The first item fills every field the loader maps but has only English and simplified
        /// Chinese names. The second has just an id and an English name.
        /// </summary>
        public const string BrokerListReply = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><seldeno_msg><header><msg_type>response</msg_type>"
            + "<msg_id>api_user_get_broker_list</msg_id></header><data><status>0</status>"
            + "<item><member key=\"trade_broker_id\">B001</member><member key=\"token\">KEY-1</member><member key=\"Is_Expired\">1</member>"
            + "<member key=\"Company_EN\">Harbour</member><member key=\"Company_SC\">海港</member><member key=\"Icon_URL\">http://icons.example/</member>"
            + "<member key=\"IconSmall\">b001.png</member><member key=\"IconLarge_TC\">b001_l.png</member></item>"
            + "<item><member key=\"trade_broker_id\">B002</member><member key=\"Company_EN\">Kowloon</member></item></data></seldeno_msg>";

        [Fact]
        public void ConfigHandlerSavesAndLoadsSettingsTokensAndTheBrokerList()
        {
            TestEnv.NewDataDir();
            TestEnv.ResetSource();
            CommRes.Instance.CurrLang = Language.TraditionalChinese;
            CommRes.Instance.CurrTheme = Theme.Black;
            ConfigHandler.SaveGeneral();
            // Key is set so the reload can show it is not persisted: after LoadTokenList every
            // token's Key must be null.
            Source.AddToken(new TokenItem("B001", "alice") { Key = "not stored" });
            Source.AddToken(new TokenItem("B002", "bob"));
            ConfigHandler.SaveTokenList();
            // Loading from reply bytes must also write the offline copy, because only the
            // parameterless load after ResetSource brings the brokers back.
            ConfigHandler.LoadOfflineBrokerList(Encoding.UTF8.GetBytes(BrokerListReply), true);

            TestEnv.ResetSource();
            ConfigHandler.LoadGeneral();
            ConfigHandler.LoadTokenList();
            ConfigHandler.LoadOfflineBrokerList();
            Assert.Equal(Language.TraditionalChinese, Source.LastLang);
            Assert.Equal(Theme.Black, Source.LastTheme);
            Assert.Equal(new[] { "B001/alice", "B002/bob" }, Source.TokenList.Select(t => t.BrokerID + "/" + t.LoginID));
            Assert.All(Source.TokenList, t => Assert.Null(t.Key));
            BrokerItem b1 = Source.GetOfflineBroker("B001");
            Assert.Equal("KEY-1", b1.Key);
            Assert.True(b1.IsExpired);
            // The reply has no traditional Chinese name, so that language falls back to the
            // English one while simplified Chinese has its own.
            Assert.Equal("海港", b1.LongName.ToString(Language.SimplifiedChinese));
            Assert.Equal("Harbour", b1.LongName.ToString(Language.TraditionalChinese));
            Assert.Equal("http://icons.example/", b1.IconURL);
            Assert.Equal("b001.png", b1.IconSmall);
            Assert.Equal("b001_l.png", b1.IconBanner.ToString(Language.TraditionalChinese));
            Assert.Equal(2, Source.OfflineBrokerList.Count);

            // A failed or broken download keeps the list and its offline copy.
            ConfigHandler.LoadOfflineBrokerList(Encoding.UTF8.GetBytes("<html/>"), true);
            // The count is checked after a reset and a reload from disk, so the saved file must
            // still hold both brokers after the non-XML reply and the null one.
            ConfigHandler.LoadOfflineBrokerList(null, false);
            TestEnv.ResetSource();
            ConfigHandler.LoadOfflineBrokerList();
            Assert.Equal(2, Source.OfflineBrokerList.Count);
        }

        /// <summary>
        /// Only General.json and BrokerList.xml are written, each malformed, and no token file
        /// exists, so every loader meets a broken or missing file and must neither throw nor fill
        /// anything in.
        /// </summary>
        [Fact]
        public void MissingOrBrokenFilesLeaveListsEmptyAndSettingsUnset()
        {
            string dir = TestEnv.NewDataDir();
            TestEnv.ResetSource();
            Directory.CreateDirectory(CommRes.RootPath);
            File.WriteAllText(CommRes.RootPath + "General.json", "{ broken");
            File.WriteAllText(CommRes.RootPath + "BrokerList.xml", "not xml");
            ConfigHandler.LoadGeneral();
            ConfigHandler.LoadTokenList();
            ConfigHandler.LoadOfflineBrokerList();
            Assert.Equal(Language.None, Source.LastLang);
            Assert.Equal(Theme.None, Source.LastTheme);
            Assert.Empty(Source.TokenList);
            Assert.Empty(Source.OfflineBrokerList);
        }

        /// <summary>
        /// The code must be two groups of three digits and must change with the minute, the login
        /// id and the key. For example, 10:15:05 and 10:15:58 share a code, and 10:16:00 gives
        /// another.
        /// </summary>
        [Fact]
        public void SoftTokenDependsOnKeyMinuteAndLoginWithKeyFallbacks()
        {
            TestEnv.ResetSource();
            Source.LocalTime = new DateTime(2026, 12, 14, 10, 15, 5);
            var token = new TokenItem("B001", "alice") { Key = "K" };
            string code = Source.GenSoftToken(token);
            Assert.Matches("^[0-9]{3} [0-9]{3}$", code);
            Source.LocalTime = new DateTime(2026, 12, 14, 10, 15, 58);
            Assert.Equal(code, Source.GenSoftToken(token));
            Assert.NotEqual(code, Source.GenSoftToken(new TokenItem("B001", "bob") { Key = "K" }));
            Source.LocalTime = new DateTime(2026, 12, 14, 10, 16, 0);
            Assert.NotEqual(code, Source.GenSoftToken(token));

            // Without its own key the token takes its broker's, then the broker id.
            var bare = new TokenItem("B001", "alice");
            // No offline broker is known right after ResetSource, so the last fallback applies and
            // the code equals one keyed by the broker id itself.
            Assert.Equal(Source.GenSoftToken(new TokenItem("B001", "alice") { Key = "B001" }), Source.GenSoftToken(bare));
            // Once a broker with its own key exists, the bare token switches to that key, so the
            // broker key ranks above the id.
            Source.AddOfflineBroker(new BrokerItem("B001") { Key = "BK" });
            Assert.Equal(Source.GenSoftToken(new TokenItem("B001", "alice") { Key = "BK" }), Source.GenSoftToken(bare));
        }

        /// <summary>
        /// Three adds leave one token and one event: the first adds, the second only replaces the
        /// key, and the one without a login id is not added.
        /// </summary>
        [Fact]
        public void CommonSourceAddsUpdatesAndRemovesByIdentity()
        {
            TestEnv.ResetSource();
            int tokenEvents = 0;
            Source.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(PropName.TokenList)) tokenEvents++; };
            Source.AddToken(new TokenItem("B001", "alice"));
            Source.AddToken(new TokenItem("B001", "alice") { Key = "K2" });
            Source.AddToken(new TokenItem("B001", null));
            Assert.Single(Source.TokenList);
            Assert.Equal("K2", Source.GetToken("B001", "alice").Key);
            Assert.Equal(1, tokenEvents);
            // A fresh item with the same ids removes the stored one and raises the second event.
            Source.RemoveToken(new TokenItem("B001", "alice"));
            Assert.Empty(Source.TokenList);
            Assert.Equal(2, tokenEvents);

            var broker = new BrokerItem("B001") { IconURL = "http://a/", IsExpired = true };
            broker.AddLongName(Language.English, "Old");
            Source.AddOfflineBroker(broker);
            var update = new BrokerItem("B001") { Key = "K" };
            update.AddLongName(Language.TraditionalChinese, "新");
            // Merging keeps the stored object. IconURL and IsExpired survive because the update
            // leaves them unset, Key is taken over, and long names are replaced as a whole, so the
            // English one is gone.
            Source.AddOfflineBroker(update);
            BrokerItem merged = Source.GetOfflineBroker("B001");
            Assert.Same(broker, merged);
            Assert.Equal("http://a/", merged.IconURL);
            Assert.True(merged.IsExpired);
            Assert.Equal("K", merged.Key);
            Assert.False(merged.LongName.Has(Language.English));
            Assert.Equal("新", merged.LongName.ToString(Language.TraditionalChinese));
            Assert.False(Source.IsExistOfflineBroker(new BrokerItem("")));
            Assert.Contains(new BrokerItem("B001"), new System.Collections.Generic.HashSet<BrokerItem> { merged });
        }

        [Fact]
        public void EveryPageAndCellConstructsAndResourcesFallBack()
        {
            Phone phone = TestEnv.StartPhone(TestEnv.NewDataDir(), passSplash: false);
            try
            {
                foreach (Type type in new[] { typeof(SplashPage), typeof(TokenListPage), typeof(TokenRegPage), typeof(QRScanPage), typeof(SettingPage),
                    typeof(SettingLanguagePage), typeof(SettingThemePage), typeof(SettingSysInfoPage), typeof(MainPage),
                    typeof(TokenListCell), typeof(SettingCell), typeof(SettingLanguageCell), typeof(SettingThemeCell), typeof(SettingSysInfoCell) })
                    Assert.NotNull(Activator.CreateInstance(type));

                Assert.Equal(Color.FromHex("#FFF2F2F2"), ResourceEx.COLOR("BGCOLOR_APPLICATION"));
                // A key missing from the theme is parsed as a hex colour: three digits work, while
                // four digits and an unknown key both give Transparent.
                Assert.Equal(Color.FromHex("#FFF"), ResourceEx.COLOR("#FFF"));
                Assert.Equal(Color.Transparent, ResourceEx.COLOR("#FFFF"));
                Assert.Equal(Color.Transparent, ResourceEx.COLOR("NO_SUCH_KEY"));
                // An image key maps through the image table; another key is taken as the file name.
                Assert.NotNull(Open(ResourceEx.IMAGE("IMG_BTN_BACK_N")));
                Assert.NotNull(Open(ResourceEx.IMAGE("ic_dummy_img.png")));
                // An unknown key still gives a source whose stream is null; only an empty key
                // gives no source at all.
                Assert.Null(Open(ResourceEx.IMAGE("NO_SUCH_KEY")));
                Assert.Null(ResourceEx.IMAGE(""));
                Assert.Equal(string.Empty, ResourceEx.LABEL("NO_SUCH_KEY"));
            }
            finally
            {
                phone.Quit();
            }
        }

        /// <summary>
        /// Casts to StreamImageSource, so it throws if IMAGE returns another kind, and blocks on
        /// the stream task.
        /// </summary>
        private static System.IO.Stream Open(ImageSource source)
        {
            return ((StreamImageSource)source).Stream(System.Threading.CancellationToken.None).Result;
        }
    }
}
