/*
 * Cuts len characters off the end of a StringBuilder: "abcde" with len 2 becomes "abc", while len
 * 0 or len 6 leaves it unchanged.
 */
using System.Text;

namespace NortaRen.ObjectExtra
{
    public static class StringBuilderExtension
    {
        public static void RemoveEnd(this StringBuilder value, int len)
        {
            if (len < 1)
            {
                return;
            }
            int lenTmp = value.Length;

            if (len <= lenTmp)
            {
                value.Remove(lenTmp - len, len);
            }
        }
    }
}
