/*
 * Adds a Uri extension that looks up one query parameter by collecting every name=value pair
 * matched in PathAndQuery into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NortaRen.ObjectExtra
{
    public static class UriExtension
    {
        /// <summary>
        /// Captures name=value pairs. Values are returned without being URL-decoded.
        /// </summary>
        static readonly Regex _regex = new Regex(@"[?&](\w[\w.]*)=([^?&]+)");

        /// <summary>
        /// Names compare case-sensitively. Example: for "/p?a.b=7&amp;c=" the key "a.b" gives "7",
        /// while "c" gives null, because an empty value never matches; an absent key gives null
        /// too.
        /// </summary>
        public static string GetQueryParameter(this Uri value, string key)
        {
            if(string.IsNullOrEmpty(key))
            {
                return null;
            }
            var match = _regex.Match(value.PathAndQuery);
            var paramaters = new Dictionary<string, string>();

            while (match.Success)
            {
                // A repeated key keeps its last value.
                paramaters[match.Groups[1].Value] = match.Groups[2].Value;
                match = match.NextMatch();
            }
            string result = null;
            if(paramaters.ContainsKey(key))
            {
                result = paramaters[key];
            }
            return result;
        }
    }
}
