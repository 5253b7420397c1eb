/*
 * Turns Language, Theme and DeviceType values into display labels by looking up fixed keys through
 * ResourceEx.LABEL.
 */
using NortaRen.Definition;
using QuanoLin.Custom;

namespace QuanoLin.Handler
{
    /// <summary>
    /// The texts the setting rows show for a language, a theme and a device type.
    /// </summary>
    public static class Formatter
    {
        public static string ConvertLanguage(Language lang)
        {
            switch (lang)
            {
                case Language.English: return ResourceEx.LABEL("LBL_LANG_EN");
                case Language.SimplifiedChinese: return ResourceEx.LABEL("LBL_LANG_SC");
                case Language.TraditionalChinese: return ResourceEx.LABEL("LBL_LANG_TC");
                // Language.None and any value without a case give an empty string instead of a
                // label or an exception.
                default: return string.Empty;
            }
        }

        public static string ConvertTheme(Theme theme)
        {
            switch (theme)
            {
                // White maps to the light label and Black to the dark one; None falls to the empty
                // default.
                case Theme.White: return ResourceEx.LABEL("LBL_THEME_LIGHT");
                case Theme.Black: return ResourceEx.LABEL("LBL_THEME_DARK");
                default: return string.Empty;
            }
        }

        public static string ConvertDeviceType(DeviceType type)
        {
            switch (type)
            {
                case DeviceType.Mobile: return ResourceEx.LABEL("LBL_DEVICE_MOBILE");
                case DeviceType.Tablet: return ResourceEx.LABEL("LBL_DEVICE_TABLET");
                default: return string.Empty;
            }
        }
    }
}
