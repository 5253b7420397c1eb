/*
 * Holds text in several languages as a concurrent map from Language to string, with one property
 * per language. Reads fall back from the requested language to a default language, and then to an
 * empty string. Writing null or empty text removes that language. The static CurrLang picks the
 * language used by ToString() and by lookups that pass Language.None, and every instance shares
 * it.
 */
using NortaRen.Definition;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace NortaRen.ObjectExtra
{
    public class LangString : IComparable, ICloneable
    {
        /// <summary>
        /// Each getter falls back to English, so with only EN set to "Hello", VN also returns
        /// "Hello". Setting any of these properties to null or empty removes that language.
        /// </summary>
        public string EN { get => ToString(Language.English, Language.English); set => Add(Language.English, value); }
        public string VN { get => ToString(Language.Vietnam, Language.English); set => Add(Language.Vietnam, value); }
        public string TC { get => ToString(Language.TraditionalChinese, Language.English); set => Add(Language.TraditionalChinese, value); }
        public string SC { get => ToString(Language.SimplifiedChinese, Language.English); set => Add(Language.SimplifiedChinese, value); }
        public string JP { get => ToString(Language.Japanese, Language.English); set => Add(Language.Japanese, value); }
        public string KO { get => ToString(Language.Korean, Language.English); set => Add(Language.Korean, value); }
        public string FR { get => ToString(Language.French, Language.English); set => Add(Language.French, value); }
        public string ES { get => ToString(Language.Spanish, Language.English); set => Add(Language.Spanish, value); }
        public string BS { get => ToString(Language.Bahasa, Language.English); set => Add(Language.Bahasa, value); }
        public LangString()
        { Init(); }

        ~LangString()
        { Deinit(); }

        public object Clone()
        {
            LangString target = this.MemberwiseClone() as LangString;
            // MemberwiseClone alone would leave both objects sharing one dictionary, so the copy
            // gets its own and later edits to either one do not reach the other.
            target.dictStr = dictStr.Clone();
            return target;
        }
        public int CompareTo(object obj)
        {
            int value = 1;
            LangString data = obj as LangString;
            if(data != null)
            {
                // Compares the CurrLang texts, with English fallback, using culture-sensitive
                // string comparison. A null or non-LangString argument returns 1, which orders
                // this instance after it.
                value = this.ToString().CompareTo(data.ToString());
            }
            return value;
        }
        public bool HasValues() { return dictStr.Count > 0; }
        public bool Has(Language lang)
        {
            return HasValues() && dictStr.ContainsKey(lang);
        }
        public void Set(LangString item, bool bClear = false)
        {
            // With bClear the current entries are dropped first, so the result equals item.
            // Without it, item's languages overwrite the matching ones and all other languages are
            // kept.
            if(bClear)
            {
                dictStr.Clear();
            }

            if (item != null && item.HasValues())
            {
                foreach (var kvp in item.dictStr)
                {
                    try
                    {
                        dictStr.AddOrUpdate(kvp.Key, kvp.Value, (key, old) => { return kvp.Value; });
                    }
                    catch
                    {
                        //Ignore
                    }
                }
            }
        }
        public void Add(Language lang, string data)
        {
            if (lang == Language.None)
                return;

            // Empty text means removal, so Has(lang) is false afterwards instead of the language
            // holding an empty entry.
            if(string.IsNullOrEmpty(data))
            {
                Remove(lang);
                return;
            }
            
            if (dictStr.ContainsKey(lang))
            {
                dictStr[lang] = data;
            }
            else
            {
                try
                {
                    dictStr.TryAdd(lang, data);
                }
                catch
                {
                    //Ignore
                }
            }
        }
        public void Remove(Language lang)
        {
            if (dictStr.ContainsKey(lang))
            {
                dictStr.TryRemove(lang, out string _);
            }
        }
        public void Clear()
        {
            if (dictStr.Count > 0)
            {
                dictStr.Clear();
            }
        }

        public override string ToString()
        {
            return ToString(CurrLang, Language.English);
        }
        public string ToString(Language lang, Language def = Language.English)
        {
            string result = null;
            // Passing Language.None as lang means "use CurrLang". Passing None as def turns off
            // the fallback, so a missing language then gives an empty string.
            var check = lang == Language.None ? CurrLang : lang;
            if (check != Language.None && dictStr.ContainsKey(check))
            {
                result = dictStr[check];
            }
            else if (def != Language.None && dictStr.ContainsKey(def))
            {
                result = dictStr[def];
            }
            return result ?? string.Empty;
        }
        #region === private ===
        private void Init()
        {
        }
        private void Deinit()
        {
        }

        #endregion === private ===

        #region === properties ===
        /// <summary>
        /// This field is static and writable, so changing it switches the ToString() output of all
        /// instances at once.
        /// </summary>
        public static Language CurrLang = Language.English;
        private ConcurrentDictionary<Language, string> dictStr = new ConcurrentDictionary<Language, string>();
        #endregion === properties ===
    }
}
