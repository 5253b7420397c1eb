/*
 * Reads and writes text and attributes on LINQ to XML elements, returning a caller-given default
 * when a node is absent. The getters use the first direct child named key, or the element itself
 * when key is empty. The numeric variants pass the found text, or null when nothing was found, to
 * CommUtil parsers together with the caller's default. GetStringWithAttVal instead searches all
 * descendants for the single element whose attribute has a given value.
 */
using NortaRen.Common;
using System;
using System.Linq;
using System.Xml.Linq;

namespace NortaRen.ObjectExtra
{
    public static class XElementExtension
    {
        #region === Add ===
        public static void AddStringWithAttVal(this XElement element, string key, string attID, string attVal, string val)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(attID) || string.IsNullOrEmpty(attVal))
            {
                return;
            }
            // The new child holds one attribute and the text val, with a null val written as empty
            // text. A null element is ignored.
            if (element != null)
                element.Add(new XElement(key, new XAttribute(attID, attVal), val ?? string.Empty));
        }
        #endregion === Add ===
        #region === element Get ===
        public static string GetString(this XElement element, string key = null, string defValue = null)
        {
            XElement itemTmp = null;
            if (!string.IsNullOrEmpty(key))
            {
                if (element != null && element.HasElements)
                    itemTmp = element.Element(key);
            }
            else
            {
                // With no key the element itself is read, so Value includes the joined text of all
                // its descendants. With a key, only the first direct child of that name is used.
                itemTmp = element;
            }

            if (itemTmp == null)
                return defValue;

            return itemTmp.Value;
        }
        public static Int16 GetInt16(this XElement element, string key, Int16 defValue = Int16.MinValue)
        {
            // Passing null as GetString's default sends a missing node to StringToInt16 as null,
            // so StringToInt16 decides whether defValue is used.
            return NortaRen.Common.CommUtil.StringToInt16(element.GetString(key, null), defValue);
        }
        public static Int32 GetInt32(this XElement element, string key, Int32 defValue = Int32.MinValue)
        {
            return NortaRen.Common.CommUtil.StringToInt32(element.GetString(key, null), defValue);
        }
        #endregion === element Get ===
        #region === arrribute Get ===
        public static string GetAttString(this XElement element, string key, string attID, string defValue = null)
        {
            if(string.IsNullOrEmpty(attID))
            {
                return defValue;
            }

            XElement itemTmp = null;
            if (!string.IsNullOrEmpty(key))
            {
                if (element != null && element.HasElements)
                    itemTmp = element.Element(key);
            }
            else
            {
                itemTmp = element;
            }
            // The node is found the same way as in GetString. A missing node or a missing
            // attribute returns defValue.
            XAttribute attTmp = itemTmp?.Attribute(attID);
            if (attTmp == null)
                return defValue;
            
            return attTmp.Value;
        }
        public static Int16 GetAttInt16(this XElement element, string key, string attID, Int16 defValue = Int16.MinValue)
        {
            return NortaRen.Common.CommUtil.StringToInt16(element.GetAttString(key, attID, null), defValue);
        }
        public static Int32 GetAttInt32(this XElement element, string key, string attID, Int32 defValue = Int32.MinValue)
        {
            return NortaRen.Common.CommUtil.StringToInt32(element.GetAttString(key, attID, null), defValue);
        }
        #endregion === arrribute Get ===
        #region === element & attribute Get ===
        public static string GetStringWithAttVal(this XElement element, string key, string attID, string attVal, string defValue = null)
        {
            if(string.IsNullOrEmpty(key) || string.IsNullOrEmpty(attID) || string.IsNullOrEmpty(attVal))
            {
                return defValue;
            }

            string result = defValue;
            if (element != null && element.HasElements)
            {
                // Descendants searches at every depth, not only direct children, and the attribute
                // value must equal attVal exactly.
                var listTmps = element.Descendants(key).Where(z => z.Attribute(attID) != null && z.Attribute(attID).Value == attVal).ToList();
                // Exactly one match is required: with two <item id="a"> elements, or with none,
                // defValue is returned.
                if (listTmps != null && listTmps.Count == 1)
                {
                    result = listTmps[0].GetString(null, defValue);
                }
            }
            return result;
        }
        public static Int32 GetInt32WithAttVal(this XElement element, string key, string attID, string attVal, Int32 defValue = Int32.MinValue)
        {
            return NortaRen.Common.CommUtil.StringToInt32(element.GetStringWithAttVal(key, attID, attVal, null), defValue);
        }
        #endregion === element & attribute Get ===

        #region === XDocument ===
        public static string ToStringWithDec(this XDocument doc)
        {
            if (doc == null) { return null; }
            string strDec = null;
            if (doc.Declaration != null)
            { strDec = doc.Declaration.ToString(); }
            // XDocument.ToString leaves out the XML declaration, so the declaration is put in
            // front directly, with no line break before the root.
            return strDec + doc.ToString();
        }
        #endregion === XDocument ===
    }
}
