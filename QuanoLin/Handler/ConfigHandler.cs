/*
 * Persists app state as three files: a JSON object with the language and theme, a JSON object
 * holding a Tokens array, and the raw bytes of the last broker-list reply. Loads feed CommonSource
 * (LastLang, LastTheme, the token list and the offline brokers), while SaveGeneral reads the
 * current values from CommRes.Instance. The broker reply goes through the same ParseBrokerList
 * whether it comes from disk or from a fresh download. Only a download that yields brokers
 * overwrites the saved bytes. File reads and writes catch and log their errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using NLog;
using NortaRen.Common;
using NortaRen.Definition;
using NortaRen.Net.Alert;
using NortaRen.ObjectExtra;

namespace QuanoLin.Handler
{
    /// <summary>
    /// Keeps the app's settings, its tokens and the offline copy of the broker list in files under
    /// CommRes.RootPath. A missing or broken file leaves the lists empty and the settings unset.
    /// </summary>
    public static class ConfigHandler
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private const string FILE_GENERAL = "General.json";
        private const string FILE_TOKEN_LIST = "TokenList.json";
        private const string FILE_BROKER_LIST = "BrokerList.xml";

        private const string TAG_LANGUAGE = "Language";
        private const string TAG_THEME = "Theme";
        private const string TAG_TOKENS = "Tokens";
        private const string TAG_BROKER_ID = "BrokerID";
        private const string TAG_LOGIN_ID = "LoginID";

        /// <summary>
        /// Resolved through CommonSource.Instance on every use rather than kept in a field.
        /// </summary>
        private static CommonSource commSource => CommonSource.Instance;

        public static void LoadGeneral()
        {
            JObject content = ReadJson(FILE_GENERAL);
            if (content == null)
                return;
            // Language.None and Theme.None are the fallbacks handed to StringToEnum. SaveGeneral
            // writes the text with ToString, so the names round-trip.
            commSource.LastLang = CommUtil.StringToEnum(content.GetString(TAG_LANGUAGE), Language.None);
            commSource.LastTheme = CommUtil.StringToEnum(content.GetString(TAG_THEME), Theme.None);
        }

        public static void SaveGeneral()
        {
            JObject content = new JObject();
            content.AddString(TAG_LANGUAGE, CommRes.Instance.CurrLang.ToString());
            content.AddString(TAG_THEME, CommRes.Instance.CurrTheme.ToString());
            WriteFile(FILE_GENERAL, content.ToString());
        }

        /// <summary>
        /// Only the broker id and login id of each token are kept; its Key is not stored.
        /// </summary>
        public static void LoadTokenList()
        {
            // The ?. covers a file that is absent or fails to read or parse; in that case the
            // current token list is left untouched.
            JArray tokens = ReadJson(FILE_TOKEN_LIST)?.GetArray(TAG_TOKENS);
            if (tokens == null)
                return;
            List<TokenItem> list = new List<TokenItem>();
            // Children<JObject>() skips array entries that are not JSON objects.
            foreach (JObject item in tokens.Children<JObject>())
            {
                list.Add(new TokenItem(item.GetString(TAG_BROKER_ID), item.GetString(TAG_LOGIN_ID)));
            }
            commSource.AddToken(list, true);
        }

        public static void SaveTokenList()
        {
            JArray tokens = new JArray();
            // The list object itself is the lock, so code that locks it too cannot change it
            // mid-loop. The file is written only after the lock is released.
            lock (commSource.TokenList)
            {
                foreach (TokenItem token in commSource.TokenList)
                {
                    JObject item = new JObject();
                    item.AddString(TAG_BROKER_ID, token.BrokerID);
                    item.AddString(TAG_LOGIN_ID, token.LoginID);
                    tokens.Add(item);
                }
            }
            JObject content = new JObject();
            content.AddArray(TAG_TOKENS, tokens);
            WriteFile(FILE_TOKEN_LIST, content.ToString());
        }

        /// <summary>
        /// Loads the offline copy of the last broker list, if there is one.
        /// </summary>
        public static void LoadOfflineBrokerList()
        {
            byte[] data = null;
            try
            {
                string path = GetPath(FILE_BROKER_LIST);
                if (File.Exists(path))
                    data = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                Log.Error("Load offline broker list FAIL: {0}", e.Message);
            }
            List<BrokerItem> brokers = ParseBrokerList(data);
            if (brokers != null)
                commSource.AddOfflineBroker(brokers, true);
        }

        /// <summary>
        /// With bLoaded, the downloaded list replaces the offline list and becomes the offline
        /// copy. A reply that holds no broker leaves both as they are.
        /// </summary>
        public static void LoadOfflineBrokerList(byte[] data, bool bLoaded)
        {
            // With bLoaded false the data is ignored, and the offline list and the file stay as
            // they are.
            if (!bLoaded)
                return;
            List<BrokerItem> brokers = ParseBrokerList(data);
            if (brokers == null)
                return;
            // The in-memory list changes before the file is written, so a failed write still
            // leaves the new list in use and the older copy on disk.
            commSource.AddOfflineBroker(brokers, true);
            try
            {
                Directory.CreateDirectory(CommRes.RootPath);
                // The reply bytes are saved unchanged, so the next start parses exactly what this
                // call parsed.
                File.WriteAllBytes(GetPath(FILE_BROKER_LIST), data);
            }
            catch (Exception e)
            {
                Log.Error("Save offline broker list FAIL: {0}", e.Message);
            }
        }

        /// <summary>
        /// The broker list reply (msg_id api_user_get_broker_list): one item per broker, one member
        /// per field. Null when it is not such a reply or holds no broker.
        /// </summary>
        private static List<BrokerItem> ParseBrokerList(byte[] data)
        {
            // The ref reaches only this method's parameter; the caller's variable still refers to
            // the array it passed.
            AlertMsgObj obj = AlertMsgParser.ParseMsg(ref data);
            if (obj == null || obj.MsgType != AlertMsgDef.AlertMsgType.BrokerList)
                return null;

            List<BrokerItem> brokers = new List<BrokerItem>();
            for (int i = 0; i < obj.Items.Count; i++)
            {
                Dictionary<string, string> dict = obj.GetMembers(i);
                BrokerItem item = new BrokerItem(GetMember(dict, AlertMsgDef.AlertKEY.TRADE_BROKER_ID));
                // Entries whose broker id fails IsValid are dropped; the rest keep the reply's
                // order.
                if (!item.IsValid())
                    continue;
                item.Key = GetMember(dict, AlertMsgDef.AlertKEY.TOKEN);
                // int.MinValue is the fallback given to StringToInt32. Example: "1" sets IsExpired
                // true and "0" sets it false, while "2" or a missing member leaves BrokerItem's
                // own value.
                int expired = CommUtil.StringToInt32(GetMember(dict, AlertMsgDef.AlertKEY.IS_EXPIRED), int.MinValue);
                if (expired == 0 || expired == 1)
                    item.IsExpired = expired == 1;
                item.AddLongName(Language.English, GetMember(dict, AlertMsgDef.AlertKEY.COMPANY_EN));
                item.AddLongName(Language.TraditionalChinese, GetMember(dict, AlertMsgDef.AlertKEY.COMPANY_TC));
                item.AddLongName(Language.SimplifiedChinese, GetMember(dict, AlertMsgDef.AlertKEY.COMPANY_SC));
                item.IconURL = GetMember(dict, AlertMsgDef.AlertKEY.ICON_URL);
                item.IconSmall = GetMember(dict, AlertMsgDef.AlertKEY.ICON_SMALL);
                item.AddIconBanner(Language.English, GetMember(dict, AlertMsgDef.AlertKEY.ICON_LARGE_EN));
                item.AddIconBanner(Language.TraditionalChinese, GetMember(dict, AlertMsgDef.AlertKEY.ICON_LARGE_TC));
                item.AddIconBanner(Language.SimplifiedChinese, GetMember(dict, AlertMsgDef.AlertKEY.ICON_LARGE_SC));
                brokers.Add(item);
            }
            // A reply whose entries are all invalid returns null, not an empty list, so both
            // callers keep the previous broker list, as they do for a non-broker reply.
            return brokers.Count > 0 ? brokers : null;
        }

        private static string GetMember(Dictionary<string, string> dict, string key)
        {
            return (dict != null && dict.TryGetValue(key, out string value)) ? value : null;
        }

        private static string GetPath(string file)
        {
            // A null RootPath gives the bare file name, which resolves against the current
            // directory.
            return Path.Combine(CommRes.RootPath ?? string.Empty, file);
        }

        private static JObject ReadJson(string file)
        {
            try
            {
                string path = GetPath(file);
                // The Exists check keeps a not-yet-written file out of the error log; only read
                // and parse failures are logged.
                return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : null;
            }
            catch (Exception e)
            {
                Log.Error("Load {0} FAIL: {1}", file, e.Message);
                return null;
            }
        }

        private static void WriteFile(string file, string text)
        {
            try
            {
                // The folder is created first because WriteAllText does not create missing
                // folders.
                Directory.CreateDirectory(CommRes.RootPath);
                File.WriteAllText(GetPath(file), text);
            }
            catch (Exception e)
            {
                Log.Error("Save {0} FAIL: {1}", file, e.Message);
            }
        }
    }
}
