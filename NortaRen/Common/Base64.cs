/*
 * Wraps the Convert Base64 routines so that null or empty input, and any conversion exception,
 * return null instead of throwing. Encoding goes through EncodeToString. The byte-returning form
 * then stores that Base64 text as UTF-8 bytes. Decoding accepts either those bytes or a string.
 */
using System;
using System.Text;

namespace NortaRen.Common
{
    public class Base64
    {
        // Encode an array of bytes into an array of bytes using Base64 format
        public static byte[] Encode(ref byte[] data)
        {
            // .NET Framework may throw exception here if data's length exceeds maximum inArrayLength limit
            if (data == null || data.Length == 0)
            {
                return null;
            }

            byte[] result = null;
            string str = EncodeToString(ref data);
            if (!string.IsNullOrEmpty(str))
            {
                try
                {
                    // Base64 text is pure ASCII, so there is one byte per character; every 3 input
                    // bytes become 4 output bytes.
                    result = Encoding.UTF8.GetBytes(str.ToCharArray());
                }
                catch
                {
                    result = null;
                }
            }

            return result;
        }

        public static byte[] EncodeWithString(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            byte[] data = Encoding.UTF8.GetBytes(str);
            // Example: "abc" gives bytes 61 62 63, which encode to the four bytes of "YWJj".
            return Encode(ref data);
        }

        public static string EncodeStrToStr(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            string result = null;
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(str);
                result = EncodeToString(ref data);
            }
            catch
            {
                result = null;
            }

            return result;
        }

        public static string EncodeToString(ref byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            // The ref parameter is never reassigned, so the caller's array stays as it was.
            return Convert.ToBase64String(data);
        }

        // Decode array of bytes in Base64 format into an array of bytes
        public static byte[] Decode(ref byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            byte[] result = null;
            try
            {
                // The bytes should be the ASCII Base64 text that Encode produces; a bad length or
                // character throws FormatException, which the catch below turns into null.
                char[] chars = Encoding.UTF8.GetChars(data);
                if (chars != null && chars.Length != 0)
                {
                    result = Convert.FromBase64CharArray(chars, 0, chars.Length);
                }
            }
            catch
            {
                result = null;
            }

            return result;
        }

        public static byte[] DecodeWithString(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            byte[] result = null;
            try
            {
                // FromBase64String skips whitespace, but any other invalid character or length
                // throws, and the catch turns that into null.
                result = Convert.FromBase64String(str);
            }
            catch
            {
                result = null;
            }

            return result;
        }
    }
}
