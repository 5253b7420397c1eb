/*
 * Holds the app's shared runtime state. This includes the current language and theme, two flags
 * that raise change notifications, many static settings, and three concurrent dictionaries of
 * label, color and image strings keyed by name. UpdateAssembly must first record the base and
 * current assemblies and their namespaces. ChangeLanguage and ChangeTheme then rebuild the
 * dictionaries from XML files embedded in those assemblies, and only afterwards set CurrLang or
 * CurrTheme, so change listeners see the new entries. Each rebuild reads six files in a fixed
 * order; the first clears the dictionary and later files overwrite earlier keys. The Extract
 * methods parse each file into name/value pairs and pass them to the Add methods.
 */
using NortaRen.Definition;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace NortaRen.Common
{
    /// <summary>
    /// Reached through the Instance singleton. Instance members raise OnPropertyChanged with a
    /// CommPropName so observers can react to language, theme and flag changes; most settings are
    /// plain static fields that raise nothing.
    /// </summary>
    public class CommRes : Observable<CommPropName>
    {
        /// <summary>
        /// Image entries, filled by ReloadImage through AddImageID; the values are whatever text
        /// the image XML files hold.
        /// </summary>
        public static readonly ConcurrentDictionary<string, string> ImgDict = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Color entries, filled by ReloadColor through AddColorID.
        /// </summary>
        public static readonly ConcurrentDictionary<string, string> ThemeDict = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Label entries, filled by ReloadLabel through AddLabelID.
        /// </summary>
        public static readonly ConcurrentDictionary<string, string> LabelDict = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Used as the default UI culture whenever the language maps to no culture string, which is
        /// the case for English.
        /// </summary>
        public static readonly CultureInfo AppCulture = new CultureInfo("en-US");

        /// <summary>
        /// Created on first access; every static method that touches instance state goes through
        /// this property.
        /// </summary>
        public static CommRes Instance { get { if (instance == null) { instance = new CommRes(); } return instance; } }
        private static CommRes instance = null;

        public Language CurrLang
        {
            get => currLang;
            set
            {
                if (!value.Equals(currLang))
                {
                    // None is stored as English, so this setter never leaves currLang at None.
                    currLang = value.Equals(Language.None) ? Language.English : value;
                    string lang = GetLangStr(currLang);
                    // GetLangStr is called without needDefault, so English gives null and falls
                    // back to AppCulture, while Korean gives "ko" and a culture of that name.
                    CultureInfo.DefaultThreadCurrentUICulture = (lang != null) ? new CultureInfo(lang) : AppCulture;
                    OnPropertyChanged(CommPropName.CurrLang);
                }
            }
        }

        public Theme CurrTheme
        {
            get => currTheme;
            set
            {
                if (!value.Equals(currTheme))
                {
                    // None is stored as White, the theme that has no theme-specific files.
                    currTheme = value.Equals(Theme.None) ? Theme.White : value;
                    OnPropertyChanged(CommPropName.CurrTheme);
                }
            }
        }

        public bool IsPermission
        {
            // A null backing value means the flag was never set; it reads as false.
            get => (isPermission == null) ? false : isPermission.Value;
            set
            {
                // This compares bool? with bool, so the first assignment of false still differs
                // from null and raises one notification.
                if (isPermission != value)
                {
                    isPermission = value;
                    OnPropertyChanged(CommPropName.IsPermission);
                }
            }
        }

        public bool IsAvailCamera
        {
            get => (isAvailCamera == null) ? false : isAvailCamera.Value;
            set
            {
                if (isAvailCamera != value)
                {
                    isAvailCamera = value;
                    OnPropertyChanged(CommPropName.IsAvailCamera);
                }
            }
        }

        public const string PATH_RES_NAME = "Resources";
        public const string PATH_CONFIG = ".Config.";
        public const string PATH_LABEL = ".Label.";
        public const string PATH_IMG = ".Images.";
        /// <summary>
        /// A non-empty CustResName replaces the "Resources" segment in every resource key.
        /// </summary>
        private static string resName => string.IsNullOrEmpty(CustResName) ? PATH_RES_NAME : CustResName;

        //base label files
        private const string FILE_LABEL_BASE = "LabelBase.xml";
        /// <summary>
        /// {0} receives the string from GetCountryStr.
        /// </summary>
        private const string FILE_LABEL_COUNTRY = ".{0}.LabelCountryBase.xml";

        //current label files
        private const string FILE_LABEL_CURR = "Label_{0}.xml";
        /// <summary>
        /// {0} receives the country string and {1} the language string from GetLangStr.
        /// </summary>
        private const string FILE_LABEL_CURR_COUNTRY = ".{0}.LabelCountry_{1}.xml";

        //base image files
        private const string FILE_IMG_BASE = "ImageBase.xml";
        private const string FILE_IMG_COUNTRY = ".{0}.ImageCountryBase.xml";

        //current image files
        private const string FILE_IMG_CURR = "Image_{0}.xml";
        private const string FILE_IMG_CURR_COUNTRY = ".{0}.ImageCountry_{1}.xml";

        //base theme files
        private const string FILE_THEME_BASE = "ThemeBase.xml";
        private const string FILE_THEME_COUNTRY = ".{0}.ThemeCountryBase.xml";

        //current theme files
        private const string FILE_THEME_CURR = "Theme_{0}.xml";
        private const string FILE_THEME_CURR_COUNTRY = ".{0}.ThemeCountry_{1}.xml";

        private const string TAG_RES_STRING = "String";
        private const string ATT_RES_NAME = "name";

        //for android resources
        public static Object AndroidRes = null;

        /// <summary>
        /// Holds the current-assembly override files; set by UpdateAssembly.
        /// </summary>
        public static Assembly CurrAssembly = null;
        private static string currNamespace = null;
        /// <summary>
        /// Holds the base and country files; set by UpdateAssembly only when a base type is given.
        /// </summary>
        public static Assembly BaseAssembly = null;
        private static string baseNamespace = null;

        public static string CustResName = null;
        public static string RootPath = null;
        public static string LoggerPath = null;

        public static string DeviceName = null;
        public static string OSVersion = null;

        /// <summary>
        /// A new GUID is generated when the class is first initialized, so it differs on each run.
        /// </summary>
        public static string CurrUUID = Guid.NewGuid().ToString();

        /// <summary>
        /// HK has no country string in GetCountryStr, so the country files are skipped unless this
        /// is set to VN before a reload.
        /// </summary>
        public static AppCountry CurrAppCountry = AppCountry.HK;

        public static DeviceType CurrDeviceType = DeviceType.Tablet;

        public static DeviceType CurrMachineType = DeviceType.None;

        public static PlatformType CurrPlatformType = PlatformType.None;

        public static string AppID = null;

        public static string AppVersion = null;

        public static string AppBaseVersion = null;

        public static string AppLatestVersion = null;

        /// <summary>
        /// Holds int.MinValue until it is assigned.
        /// </summary>
        public static int AppBuildNo = int.MinValue;

        public static int AppTimeZone = 8;

        public static bool IsSupportNotification = false;

        public static string ErrNotification = null;

        private Language currLang = Language.English;
        private Theme currTheme = Theme.White;

        private bool? isPermission;

        private bool? isAvailCamera;

        /// <summary>
        /// Normalizes None to English, then reloads labels only when the language actually changes
        /// or bForce is set.
        /// </summary>
        public static void ChangeLanguage(Language lang, bool bForce = false)
        {
            Language temp = lang.Equals(Language.None) ? Language.English : lang;
            // bForce reloads even for the same language, for example after UpdateAssembly has
            // pointed at new assemblies.
            if (bForce || temp != Instance.CurrLang)
            {
                // The reload comes first so the CurrLang setter raises its notification only after
                // LabelDict holds the new language's entries.
                Instance.ReloadLabel(temp);
                Instance.CurrLang = temp;
            }
        }

        public static void ChangeTheme(Theme theme, bool bForce = false)
        {
            Theme temp = theme.Equals(Theme.None) ? Theme.White : theme;
            if (bForce || temp != Instance.CurrTheme)
            {
                // Colors and images are both reloaded before CurrTheme raises its notification,
                // for the same reason as in ChangeLanguage.
                Instance.ReloadColor(temp);
                Instance.ReloadImage(temp);
                Instance.CurrTheme = temp;
            }
        }

        /// <summary>
        /// Builds the manifest resource name of a label file. For example, with baseNamespace "A.B"
        /// and no CustResName, "LabelBase.xml" becomes "A.B.Resources.Label.LabelBase.xml".
        /// </summary>
        public string GetResLabelKey(string key, bool bCurrent = false)
        {
            // Returning null here lets callers skip current-assembly overrides until UpdateAssembly
            // has recorded a namespace.
            if (string.IsNullOrEmpty(key) || (bCurrent && currNamespace == null))
                return null;
            // Only the current-assembly case checks for a null namespace. If baseNamespace is
            // unset, the key starts with a bare dot.
            return $@"{(bCurrent ? currNamespace : baseNamespace)}.{resName}{PATH_LABEL}{key}";
        }

        public static string GetResConfigKey(string key, bool bCurrent = false)
        {
            if (string.IsNullOrEmpty(key) || (bCurrent && currNamespace == null))
                return null;
            return $@"{(bCurrent ? currNamespace : baseNamespace)}.{resName}{PATH_CONFIG}{key}";
        }

        public static string GetResImgKey(string key, bool bCurrent = false)
        {
            if (string.IsNullOrEmpty(key) || (bCurrent && currNamespace == null))
                return null;
            return $@"{(bCurrent ? currNamespace : baseNamespace)}.{resName}{PATH_IMG}{key}";
        }

        /// <summary>
        /// Must run before any reload, since the resource keys depend on the namespaces it stores.
        /// </summary>
        public static void UpdateAssembly(Type currType, Type baseType)
        {
            try
            {
                // With no currType, this uses the entry assembly and the namespace of its entry
                // point's class. If that lookup throws, the error is swallowed: CurrAssembly may
                // already be replaced while currNamespace keeps its previous value.
                CurrAssembly = (currType != null) ? Assembly.GetAssembly(currType) : Assembly.GetEntryAssembly();
                currNamespace = (currType != null) ? currType.Namespace : ((CurrAssembly != null) ? CurrAssembly.EntryPoint.DeclaringType.Namespace : null);
            }
            catch
            { /* Do nothing */ }

            // A null baseType leaves the previous base assembly and namespace in place.
            if (baseType != null)
            {
                baseNamespace = baseType.Namespace;
                BaseAssembly = Assembly.GetAssembly(baseType);
            }
        }

        /// <summary>
        /// bClear empties LabelDict even when the pair itself is rejected for an empty key or
        /// value.
        /// </summary>
        public static void AddLabelID(string key, string val, bool bClear)
        {
            if (bClear && LabelDict.Count > 0)
                LabelDict.Clear();
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(val))
            {
                try
                {
                    // An existing key is overwritten, which is how later files override earlier
                    // ones.
                    LabelDict.AddOrUpdate(key, val, (k, o) => { return val; });
                }
                catch
                { /* Do nothing */ }
            }
        }

        /// <summary>
        /// Each entry is checked on its own, so empty names or values are skipped without affecting
        /// the rest.
        /// </summary>
        public static void AddLabelID(Dictionary<string, string> dictIDs, bool bClear)
        {
            if (bClear && LabelDict.Count > 0)
                LabelDict.Clear();
            if (dictIDs != null && dictIDs.Count > 0)
            {
                foreach (KeyValuePair<string, string> kvp in dictIDs)
                {
                    if (!string.IsNullOrEmpty(kvp.Key) && !string.IsNullOrEmpty(kvp.Value))
                    {
                        try
                        {
                            LabelDict.AddOrUpdate(kvp.Key, kvp.Value, (k, o) => { return kvp.Value; });
                        }
                        catch
                        { /* Do nothing */ }
                    }
                }
            }
        }

        /// <summary>
        /// Empties LabelDict; any later label lookups find nothing until the next reload.
        /// </summary>
        public static void ClearLabelID()
        {
            if (LabelDict.Count > 0)
                LabelDict.Clear();
        }

        /// <summary>
        /// Same rules as AddLabelID, applied to ThemeDict.
        /// </summary>
        public static void AddColorID(string key, string val, bool bClear)
        {
            if (bClear && ThemeDict.Count > 0)
                ThemeDict.Clear();
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(val))
            {
                try
                {
                    ThemeDict.AddOrUpdate(key, val, (k, o) => { return val; });
                }
                catch
                { /* Do nothing */ }
            }
        }

        /// <summary>
        /// Bulk form for ThemeDict; empty entries are skipped and existing keys overwritten.
        /// </summary>
        public static void AddColorID(Dictionary<string, string> dictIDs, bool bClear)
        {
            if (bClear && ThemeDict.Count > 0)
                ThemeDict.Clear();
            if (dictIDs != null && dictIDs.Count > 0)
            {
                foreach (KeyValuePair<string, string> kvp in dictIDs)
                {
                    if (!string.IsNullOrEmpty(kvp.Key) && !string.IsNullOrEmpty(kvp.Value))
                    {
                        try
                        {
                            ThemeDict.AddOrUpdate(kvp.Key, kvp.Value, (k, o) => { return kvp.Value; });
                        }
                        catch
                        { /* Do nothing */ }
                    }
                }
            }
        }

        public static void ClearColorID()
        {
            if (ThemeDict.Count > 0)
                ThemeDict.Clear();
        }

        /// <summary>
        /// Same rules as AddLabelID, applied to ImgDict.
        /// </summary>
        public static void AddImageID(string key, string val, bool bClear)
        {
            if (bClear && ImgDict.Count > 0)
                ImgDict.Clear();
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(val))
            {
                try
                {
                    ImgDict.AddOrUpdate(key, val, (k, o) => { return val; });
                }
                catch
                { /* Do nothing */ }
            }
        }

        /// <summary>
        /// Bulk form for ImgDict; empty entries are skipped and existing keys overwritten.
        /// </summary>
        public static void AddImageID(Dictionary<string, string> dictIDs, bool bClear)
        {
            if (bClear && ImgDict.Count > 0)
                ImgDict.Clear();
            if (dictIDs != null && dictIDs.Count > 0)
            {
                foreach (KeyValuePair<string, string> kvp in dictIDs)
                {
                    if (!string.IsNullOrEmpty(kvp.Key) && !string.IsNullOrEmpty(kvp.Value))
                    {
                        try
                        {
                            ImgDict.AddOrUpdate(kvp.Key, kvp.Value, (k, o) => { return kvp.Value; });
                        }
                        catch
                        { /* Do nothing */ }
                    }
                }
            }
        }

        public static void ClearImageID()
        {
            if (ImgDict.Count > 0)
                ImgDict.Clear();
        }

        /// <summary>
        /// Reads the base file, the country base file, the current-assembly base file, then the
        /// same three for the language. Because each later file overwrites keys, the
        /// current-assembly language file has the final say.
        /// </summary>
        private void ReloadLabel(Language lang)
        {
            // This is null unless CurrAppCountry is VN, in which case both country steps run.
            string country = GetCountryStr(CurrAppCountry);

            //LabelBase.xml
            string data = CommUtil.GetStringFromResource(BaseAssembly, GetResLabelKey(FILE_LABEL_BASE));
            // Only this first file clears LabelDict. If it is missing, or fails to parse, the old
            // entries stay and the later files are layered on top of them.
            if (data != null)
                ExtractResLabel(data, true);

            if (!string.IsNullOrEmpty(country))
            {
                //LabelCountryBase.xml
                string file_lbl_country = string.Format(FILE_LABEL_COUNTRY, country);
                string data_lbl_country = CommUtil.GetStringFromResource(BaseAssembly, GetResLabelKey(file_lbl_country));
                if (data_lbl_country != null)
                    ExtractResLabel(data_lbl_country);
            }

            //LabelBase.xml
            string data_curr = CommUtil.GetStringFromResource(CurrAssembly, GetResLabelKey(FILE_LABEL_BASE, true));
            // The current assembly's own base file overrides base-assembly entries. It is skipped
            // when UpdateAssembly recorded no current namespace, since the key is then null.
            if (data_curr != null)
                ExtractResLabel(data_curr);

            // English yields null here, so for English only the three base-level files are read.
            string l = GetLangStr(lang);
            if (!string.IsNullOrEmpty(l))
            {
                //Label_xx.xml
                string file_lbl_curr_l = string.Format(FILE_LABEL_CURR, l);
                string data_lbl_curr_l = CommUtil.GetStringFromResource(BaseAssembly, GetResLabelKey(file_lbl_curr_l));
                if (data_lbl_curr_l != null)
                    ExtractResLabel(data_lbl_curr_l);

                if (!string.IsNullOrEmpty(country))
                {
                    //LabelCountry_xx.xml
                    string file_lbl_curr_l_c = string.Format(FILE_LABEL_CURR_COUNTRY, country, l);
                    string data_lbl_curr_l_c = CommUtil.GetStringFromResource(BaseAssembly, GetResLabelKey(file_lbl_curr_l_c));
                    if (data_lbl_curr_l_c != null)
                        ExtractResLabel(data_lbl_curr_l_c);
                }

                //Label_xx.xml
                string data_curr_l = CommUtil.GetStringFromResource(CurrAssembly, GetResLabelKey(file_lbl_curr_l, true));
                // Applied last, so its entries override every earlier file.
                if (data_curr_l != null)
                    ExtractResLabel(data_curr_l);
            }
        }

        /// <summary>
        /// Follows the same six-step layering as ReloadLabel, with theme files in place of language
        /// files, and fills ThemeDict.
        /// </summary>
        private void ReloadColor(Theme theme)
        {
            string country = GetCountryStr(CurrAppCountry);

            //ThemeBase.xml
            string data = CommUtil.GetStringFromResource(BaseAssembly, GetResLabelKey(FILE_THEME_BASE));
            // Only this first file clears ThemeDict, so a missing base file leaves the previous
            // theme's colors in place.
            if (data != null)
                ExtractResColor(data, true);

            if (!string.IsNullOrEmpty(country))
            {
                //ThemeCountryBase.xml
                string file_clr_country = string.Format(FILE_THEME_COUNTRY, country);
                string data_clr_country = CommUtil.GetStringFromResource(BaseAssembly, GetResLabelKey(file_clr_country));
                if (data_clr_country != null)
                    ExtractResColor(data_clr_country);
            }

            //ThemeBase.xml
            string data_curr = CommUtil.GetStringFromResource(CurrAssembly, GetResLabelKey(FILE_THEME_BASE, true));
            if (data_curr != null)
                ExtractResColor(data_curr);

            // White and any unmapped theme give null, which skips the three theme-specific files.
            string t = GetThemeStr(theme);
            if (!string.IsNullOrEmpty(t))
            {
                //Theme_xx.xml
                string file_clr_curr_t = string.Format(FILE_THEME_CURR, t);
                string data_clr_curr_t = CommUtil.GetStringFromResource(BaseAssembly, GetResLabelKey(file_clr_curr_t));
                if (data_clr_curr_t != null)
                    ExtractResColor(data_clr_curr_t);

                if (!string.IsNullOrEmpty(country))
                {
                    //ThemeCountry_xx.xml
                    string file_clr_curr_t_c = string.Format(FILE_THEME_CURR_COUNTRY, country, t);
                    string data_clr_curr_t_c = CommUtil.GetStringFromResource(BaseAssembly, GetResLabelKey(file_clr_curr_t_c));
                    if (data_clr_curr_t_c != null)
                        ExtractResColor(data_clr_curr_t_c);
                }

                //Theme_xx.xml
                string data_curr_t = CommUtil.GetStringFromResource(CurrAssembly, GetResLabelKey(file_clr_curr_t, true));
                if (data_curr_t != null)
                    ExtractResColor(data_curr_t);
            }
        }

        /// <summary>
        /// Follows the same six-step layering as ReloadColor, but fills ImgDict with the image
        /// files.
        /// </summary>
        private void ReloadImage(Theme theme)
        {
            string country = GetCountryStr(CurrAppCountry);

            //ImageBase.xml
            string data = CommUtil.GetStringFromResource(BaseAssembly, GetResLabelKey(FILE_IMG_BASE));
            // Only this first file clears ImgDict.
            if (data != null)
                ExtractResImage(data, true);

            if (!string.IsNullOrEmpty(country))
            {
                //ImageCountryBase.xml
                string file_img_country = string.Format(FILE_IMG_COUNTRY, country);
                string data_img_country = CommUtil.GetStringFromResource(BaseAssembly, GetResLabelKey(file_img_country));
                if (data_img_country != null)
                    ExtractResImage(data_img_country);
            }

            //ImageBase.xml
            string data_curr = CommUtil.GetStringFromResource(CurrAssembly, GetResLabelKey(FILE_IMG_BASE, true));
            if (data_curr != null)
                ExtractResImage(data_curr);

            string t = GetThemeStr(theme);
            if (!string.IsNullOrEmpty(t))
            {
                //Image_xx.xml
                string file_img_curr_t = string.Format(FILE_IMG_CURR, t);
                string data_img_curr_t = CommUtil.GetStringFromResource(BaseAssembly, GetResLabelKey(file_img_curr_t));
                if (data_img_curr_t != null)
                    ExtractResImage(data_img_curr_t);

                if (!string.IsNullOrEmpty(country))
                {
                    //ImageCountry_xx.xml
                    string file_img_curr_t_c = string.Format(FILE_IMG_CURR_COUNTRY, country, t);
                    string data_img_curr_t_c = CommUtil.GetStringFromResource(BaseAssembly, GetResLabelKey(file_img_curr_t_c));
                    if (data_img_curr_t_c != null)
                        ExtractResImage(data_img_curr_t_c);
                }

                //Image_xx.xml
                string data_curr_t = CommUtil.GetStringFromResource(CurrAssembly, GetResLabelKey(file_img_curr_t, true));
                if (data_curr_t != null)
                    ExtractResImage(data_curr_t);
            }
        }

        /// <summary>
        /// Takes the root's child elements named String, using each name attribute as the key and
        /// the element text as the value. For example, &lt;String name="Ok"&gt;OK&lt;/String&gt;
        /// adds the pair Ok → OK.
        /// </summary>
        private void ExtractResLabel(string data, bool bClear = false)
        {
            if (string.IsNullOrEmpty(data))
                return;
            try
            {
                XDocument reader = XDocument.Parse(data);
                if (reader != null)
                {
                    // A String element without a name attribute, or two with the same name, makes
                    // this throw. The whole file is then ignored, including its clear.
                    Dictionary<string, string> dictIDs = reader.Root.Elements(TAG_RES_STRING).ToDictionary(c => c.Attribute(ATT_RES_NAME).Value, c => c.Value);
                    if (dictIDs != null && dictIDs.Count > 0)
                        AddLabelID(dictIDs, bClear);
                }
            }
            catch 
            { /* Do nothing */ }
        }

        /// <summary>
        /// Same parsing as ExtractResLabel; the pairs go to ThemeDict.
        /// </summary>
        private void ExtractResColor(string data, bool bClear = false)
        {
            if (string.IsNullOrEmpty(data))
                return;
            try
            {
                XDocument reader = XDocument.Parse(data);
                if (reader != null)
                {
                    Dictionary<string, string> dictIDs = reader.Root.Elements(TAG_RES_STRING).ToDictionary(c => c.Attribute(ATT_RES_NAME).Value, c => c.Value);
                    if (dictIDs != null && dictIDs.Count > 0)
                        AddColorID(dictIDs, bClear);
                }
            }
            catch
            { /* Do nothing */ }
        }

        /// <summary>
        /// Same parsing as ExtractResLabel; the pairs go to ImgDict.
        /// </summary>
        private void ExtractResImage(string data, bool bClear = false)
        {
            if (string.IsNullOrEmpty(data))
                return;
            try
            {
                XDocument reader = XDocument.Parse(data);
                if (reader != null)
                {
                    Dictionary<string, string> dictIDs = reader.Root.Elements(TAG_RES_STRING).ToDictionary(c => c.Attribute(ATT_RES_NAME).Value, c => c.Value);
                    if (dictIDs != null && dictIDs.Count > 0)
                        AddImageID(dictIDs, bClear);
                }
            }
            catch
            { /* Do nothing */ }
        }

        /// <summary>
        /// Only VN maps to a string; every other country gives null and disables the country files.
        /// </summary>
        private string GetCountryStr(AppCountry country)
        {
            string s = null;
            if (country == AppCountry.VN)
                s = "VN";

            return s;
        }

        /// <summary>
        /// Maps a language to the culture name used in file names and in CultureInfo. Every call in
        /// this class leaves needDefault false, so English and unlisted languages give null.
        /// </summary>
        private string GetLangStr(Language lang, bool needDefault = false)
        {
            string s = null;
            switch (lang)
            {
                case Language.Korean:
                    s = "ko";
                    break;
                case Language.Japanese:
                    s = "ja";
                    break;
                case Language.Vietnam:
                    s = "vi";
                    break;
                case Language.SimplifiedChinese:
                    s = "zh-Hans";
                    break;
                case Language.TraditionalChinese:
                    s = "zh-Hant";
                    break;
                case Language.French:
                    s = "fr";
                    break;
                case Language.Spanish:
                    s = "es";
                    break;
                case Language.Bahasa:
                    s = "id";
                    break;
                default:
                    s = needDefault ? "en-US" : null;
                    break;
            }
            return s;
        }

        /// <summary>
        /// Only Black, Gold and Green map to a file suffix; White and the rest give null.
        /// </summary>
        private string GetThemeStr(Theme theme)
        {
            string s = null;
            switch (theme)
            {
                case Theme.Black:
                    s = "Black";
                    break;
                case Theme.Gold:
                    s = "Gold";
                    break;
                case Theme.Green:
                    s = "Green";
                    break;
            }
            return s;
        }
    }
}
