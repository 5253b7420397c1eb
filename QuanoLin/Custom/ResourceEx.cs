/*
 * Looks up display resources by key in the CommRes tables: label text, embedded images and
 * colours. Each method returns a fallback (an empty string, a null image or Transparent) when the
 * key is empty or cannot be resolved. The image and colour lookups treat an unmapped key as the
 * reference itself.
 */
using Xamarin.Forms;
using System.Text.RegularExpressions;

using NortaRen.Common;

namespace QuanoLin.Custom
{
    public class ResourceEx
    {
        public static string LABEL(string key)
        {
            if(string.IsNullOrEmpty(key)) { return string.Empty; }
            string _label = null;
            if (CommRes.LabelDict.ContainsKey(key))
            {
                _label = CommRes.LabelDict[key];
            }
            return _label ?? string.Empty;
        }

        /// <summary>
        /// Key - Image Dictionary
        /// Fallback the input key as image key if not match
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static ImageSource IMAGE(string key)
        {
            ImageSource _image = null;
            if (string.IsNullOrEmpty(key)) { return _image; }

            string _imgKey = null;
            // A key missing from ImgDict is used directly as the image reference, so callers may
            // pass either a dictionary key or a raw reference.
            string imgRefKey = CommRes.ImgDict.ContainsKey(key) ? CommRes.ImgDict[key] : key;
            if (!string.IsNullOrEmpty(imgRefKey))
            {
                _imgKey = CommRes.GetResImgKey(imgRefKey, false);
            }
            if (!string.IsNullOrEmpty(_imgKey))
            {
                // The image is loaded only when GetResImgKey returns a non-empty resource key, and
                // it is read as an embedded resource.
                _image = ImageSource.FromResource(_imgKey);
            }
            return _image;
        }

        /// <summary>
        /// Key - Theme Dictionary
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static Color COLOR(string key)
        {
            if (string.IsNullOrEmpty(key)) { return Color.Transparent; }
            Color _c = Color.Transparent;
            // For example, "#FF0000" is not in ThemeDict, so it passes through and gives red,
            // while an unmapped name such as "Primary" fails the hex check and gives Transparent.
            string colorCode = CommRes.ThemeDict.ContainsKey(key) ? CommRes.ThemeDict[key] : key;
            if (IsValidColorCode(colorCode))
            {
                _c = Color.FromHex(colorCode);
            }
            return _c;
        }

        static bool IsValidColorCode(string key)
        {
            if(string.IsNullOrEmpty(key)) { return false; }
            bool bv = false;
            try
            {
                // This accepts 3, 6 or 8 hex digits after '#', so a 4-digit form like "#FFFF" is
                // rejected, and any regex exception yields false.
                bv = Regex.Match(key, @"^#([A-Fa-f0-9]{8}|[A-Fa-f0-9]{6}|[A-Fa-f0-9]{3})$").Success;
            }
            catch { }
            return bv;
        }

    }
}
