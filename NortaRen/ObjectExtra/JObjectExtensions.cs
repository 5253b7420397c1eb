/*
 * Typed read and write helpers over Json.NET objects. Every getter goes through GetString, which
 * returns null for a null object, a missing tag or an array value. The typed getters then fall
 * back to their default (MinValue, NaN, false or a zero time) when that string is empty. The
 * writers store booleans as 1/0, doubles rounded to four places and dates as compact digit strings
 * shifted by a whole-hour time zone, which are the shapes the getters parse.
 */
using NortaRen.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace NortaRen.ObjectExtra
{
    public static class JObjectExtensions
    {
        public static bool HasFields(this JObject content)
        {
            return content != null && content.HasValues;
        }

        public static bool HasField(this JObject content, string tag)
        {
            bool bField = false;
            if(content != null && !string.IsNullOrEmpty(tag))
            {
                // A property holding JSON null still counts as present, because GetValue returns a
                // null-typed token rather than C# null. The property name must match exactly.
                bField = content.GetValue(tag) != null;
            }
            return bField;
        }

        public static string ToUnescapeString(this JObject content)
        {
            if(content != null)
            {
                return Regex.Unescape(content.ToString());
            }
            return string.Empty;
        }

        #region Get
        public static JArray GetArray(this JObject content, string tag)
        {
            JArray obj = null;
            if (HasField(content, tag))
            {
                var objTmp = content.GetValue(tag);
                if (objTmp is JArray)
                {
                    obj = objTmp as JArray;
                }
            }
            return obj;
        }
        public static string GetString(this JObject content, string tag)
        {
            string obj = null;
            if (HasField(content, tag))
            {
                var objTmp = content.GetValue(tag);
                // Arrays are excluded. Any other token goes through Json.NET's explicit string
                // conversion, so the number 12 reads back as "12" and a JSON null reads back as
                // null.
                if (!(objTmp is JArray))
                {
                    obj = (string)objTmp;
                }
            }
            return obj;
        }
        public static string GetBase64String(this JObject content, string tag)
        {
            string obj = null;
            string value = content.GetString(tag);
            if (!string.IsNullOrEmpty(value))
            {
                // The text is base64-decoded by the common Base64 helper, and the bytes are turned
                // back into a string by CommUtil.SubStringFromByte. An empty or null decode leaves
                // the result null.
                Byte[] bytes = NortaRen.Common.Base64.DecodeWithString(value);
                if (bytes != null && bytes.Length > 0)
                {
                    obj = NortaRen.Common.CommUtil.SubStringFromByte(ref bytes, 0, 0);
                }
            }
            return obj;
        }
        public static bool GetBoolean(this JObject content, string tag, bool defValue = false)
        {
            bool result = defValue;
            int value = content.GetInt32(tag, defValue ? 1 : 0);
            // Only 0 and 1 map to false and true; any other number keeps defValue, so "2" with
            // defValue true returns true. A missing tag makes GetInt32 return 1 or 0 taken from
            // defValue, which maps back to defValue.
            switch(value)
            {
                case 0:
                    result = false;
                    break;
                case 1:
                    result = true;
                    break;
            }
            return result;
        }
        /// <summary>
        /// A missing or empty value returns defValue without parsing, so int.MinValue marks "no
        /// value" by default. Otherwise the text and defValue go to CommUtil.StringToInt32.
        /// </summary>
        public static int GetInt32(this JObject content, string tag, int defValue = int.MinValue)
        {
            int obj = defValue;
            string value = content.GetString(tag);
            if (!string.IsNullOrEmpty(value))
            {
                obj = NortaRen.Common.CommUtil.StringToInt32(value, defValue);
            }
            return obj;
        }

        public static long GetInt64(this JObject content, string tag, long defValue = long.MinValue)
        {
            long obj = defValue;
            string value = content.GetString(tag);
            if (!string.IsNullOrEmpty(value))
            {
                obj = NortaRen.Common.CommUtil.StringToInt64(value, defValue);
            }
            return obj;
        }
        public static double GetDouble(this JObject content, string tag, double defValue = double.NaN)
        {
            double obj = defValue;
            string value = content.GetString(tag);
            if (!string.IsNullOrEmpty(value))
            {
                obj = NortaRen.Common.CommUtil.StringToDouble(value, defValue);
            }
            return obj;
        }
        public static DateTime GetDateWithTime(this JObject content, string tag, int timeZone = 0, string format = "yyyyMMddHHmmss")
        {
            // DateTime.MinValue is returned when the tag is missing or empty; otherwise the
            // string, format and whole-hour time zone are passed to CommUtil.StringToDate.
            DateTime obj = DateTime.MinValue;
            string value = content.GetString(tag);
            if (!string.IsNullOrEmpty(value))
            {
                obj = NortaRen.Common.CommUtil.StringToDate(value, format, timeZone);
            }
            return obj;
        }
        public static DateTime GetDate(this JObject content, string tag, int timeZone = 0, string format = "yyyyMMdd")
        {
            return content.GetDateWithTime(tag, timeZone, format);
        }
        public static TimeSpan GetTime(this JObject content, string tag, int timeZone = 0, string format = "HHmmss")
        {
            TimeSpan obj = TimeSpan.MinValue;
            string value = content.GetString(tag);
            if (!string.IsNullOrEmpty(value))
            {
                obj = NortaRen.Common.CommUtil.StringToTime(value, format, timeZone);
            }
            // A missing value, or a parse that yields TimeSpan.MinValue, becomes zero, so an
            // absent time reads the same as midnight.
            if (obj == TimeSpan.MinValue)
            {
                obj = TimeSpan.FromSeconds(0);
            }
            return obj;
        }
        #endregion Get

        #region Add
        public static void AddArray(this JObject content, string tag, JArray value)
        {
            if (!string.IsNullOrEmpty(tag) && value != null)
            {
                content[tag] = value;
            }
        }
        public static void AddString(this JObject content, string tag, string value)
        {
            if(!string.IsNullOrEmpty(tag))
            {
                // The indexer adds the property or overwrites an existing one. A null value is
                // stored as an empty string, which GetString's callers then treat as missing.
                // content must not be null here.
                content[tag] = !string.IsNullOrEmpty(value) ? value : string.Empty;
            }
        }
        public static void AddBase64String(this JObject content, string tag, string value)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                var tmp = NortaRen.Common.Base64.EncodeStrToStr(value);
                content[tag] = !string.IsNullOrEmpty(tmp) ? tmp : string.Empty;
            }
        }
        public static void AddBoolean(this JObject content, string tag, bool value)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                // Booleans are written as the numbers 1 and 0 so that GetBoolean, which parses an
                // integer, can read them back.
                int tmp = value ? 1: 0;
                content[tag] = tmp;
            }
        }
        public static void AddInt32(this JObject content, string tag, int value)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                content[tag] = value;
            }
        }

        public static void AddInt64(this JObject content, string tag, long value)
        {
            if (content !=null && !string.IsNullOrEmpty(tag))
            {
                content[tag] = value;
            }
        }
        public static void AddDouble(this JObject content, string tag, double value)
        {
            if (content != null && !string.IsNullOrEmpty(tag))
            {
                // The value is rounded to four decimals before it is stored, so 1.234567 is
                // written as 1.2346.
                var tmp = Math.Round(value, 4);
                content[tag] =tmp; 
            }
        }
        public static void AddDateWithTime(this JObject content, string tag, DateTime value, int timeZone = 0)
        {
            var tz = new TimeSpan(timeZone, 0, 0);
            // The time zone is a whole-hour offset added before formatting. For example, 23:30
            // with timeZone 8 is written as 07:30 of the next day, with 073000 as the time digits.
            var obj = value + tz;
            string result = obj.ToString("yyyyMMddHHmmss");
            content.AddString(tag, result);
        }
        public static void AddDate(this JObject content, string tag, DateTime value, int timeZone = 0)
        {
            var tz = new TimeSpan(timeZone, 0, 0);
            var obj = value + tz;
            string result = obj.ToString("yyyyMMdd");
            content.AddString(tag, result);
        }
        public static void AddTime(this JObject content, string tag, TimeSpan value, int timeZone = 0)
        {
            var tz = new TimeSpan(timeZone, 0, 0);
            var obj = value + tz;
            // TimeSpan's hh format keeps only the hours within a day, so a sum past 24 hours
            // wraps: 20:00:00 plus 8 hours is one day and 04:00:00, written as 040000.
            string result = obj.ToString("hhmmss");
            content.AddString(tag, result);
        }
        #endregion Add
    }
}
