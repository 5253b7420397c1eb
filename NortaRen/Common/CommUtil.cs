using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace NortaRen.Common
{
    /// <summary>
    /// Conversions shared by the library and the app. Every parser returns its default instead of
    /// throwing.
    /// </summary>
    public static class CommUtil
    {
        public static T StringToEnum<T>(string data, T def) where T : struct
        {
            return (!string.IsNullOrEmpty(data) && Enum.TryParse(data, out T value)) ? value : def;
        }

        /// <summary>
        /// Formats in the invariant culture, so the text does not follow the phone's culture.
        /// </summary>
        public static string DateToString(DateTime date, string format)
        {
            return date.ToString(format, CultureInfo.InvariantCulture);
        }

        public static long StringHexToInt64(string data)
        {
            return Convert.ToInt64(data, 16);
        }

        /// <summary>
        /// The 32 lower-case hex digits of the MD5 of the text's UTF-8 bytes.
        /// </summary>
        public static string CreateMD5(string data)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(data ?? string.Empty));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// UTF-8 text of len bytes from start; a len of 0 reads to the end. Null for no data or a
        /// range outside it.
        /// </summary>
        public static string SubStringFromByte(ref byte[] data, int start, int len)
        {
            if (data == null || start < 0 || len < 0 || start > data.Length)
                return null;
            int count = (len == 0) ? data.Length - start : len;
            if (start + count > data.Length)
                return null;
            return Encoding.UTF8.GetString(data, start, count);
        }

        public static short StringToInt16(string data, short def)
        {
            return short.TryParse(data, NumberStyles.Integer, CultureInfo.InvariantCulture, out short value) ? value : def;
        }

        public static int StringToInt32(string data, int def)
        {
            return int.TryParse(data, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : def;
        }

        public static long StringToInt64(string data, long def)
        {
            return long.TryParse(data, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : def;
        }

        public static double StringToDouble(string data, double def)
        {
            return double.TryParse(data, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value) ? value : def;
        }

        /// <summary>
        /// Reads a date written with the hour offset added (JObjectExtensions.AddDateWithTime),
        /// so the offset is taken off. DateTime.MinValue when it does not parse.
        /// </summary>
        public static DateTime StringToDate(string data, string format, int timeZone = 0)
        {
            if (!DateTime.TryParseExact(data, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value))
                return DateTime.MinValue;
            return value - new TimeSpan(timeZone, 0, 0);
        }

        /// <summary>
        /// The time-of-day counterpart of StringToDate. TimeSpan.MinValue when it does not parse.
        /// </summary>
        public static TimeSpan StringToTime(string data, string format, int timeZone = 0)
        {
            if (!DateTime.TryParseExact(data, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value))
                return TimeSpan.MinValue;
            return value.TimeOfDay - new TimeSpan(timeZone, 0, 0);
        }

        /// <summary>
        /// The text of an embedded resource; null when the assembly, the name or the resource is
        /// missing.
        /// </summary>
        public static string GetStringFromResource(Assembly assembly, string resourceName)
        {
            if (assembly == null || string.IsNullOrEmpty(resourceName))
                return null;
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    return null;
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }
    }
}
