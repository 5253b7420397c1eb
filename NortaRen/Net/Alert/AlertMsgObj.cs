/*
 * Holds one alert message: its type, status and user fields, plus a list of item elements whose
 * member children pair a key attribute with a text value. Callers write members by item index
 * through AddMember, which goes through GetItem to reuse an item or append a new one, and read
 * them back as a dictionary with GetMembers. The Items list is locked while it is searched, grown
 * or cleared, and a new member is appended to its item after that lock has been released.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NortaRen.Net.Alert
{
    public class AlertMsgObj
    {
        private AlertMsgObj()
        {
            InitData();
        }

        public AlertMsgObj(AlertMsgDef.AlertMsgType msgType)
        {
            InitData();
            MsgType = msgType;
        }

        ~AlertMsgObj()
        {
            DeinitData();
        }

        public bool HasItems()
        {
            return Items.Count > 0;
        }

        /// <summary>
        /// When bClear is true the list is emptied first even if obj is then rejected, so
        /// AddItem(null, true) only clears it; an element is added only if its local name is ITEM,
        /// whatever its namespace.
        /// </summary>
        public void AddItem(XElement obj, bool bClear = false)
        {
            lock (Items)
            {
                if (bClear && Items.Count > 0)
                {
                    Items.Clear();
                }

                if (obj != null && obj.Name.LocalName.Equals(AlertMsgDef.AlertTAG.ITEM))
                {
                    Items.Add(obj);
                }
            }
        }

        /// <summary>
        /// Returns null when idx is out of range, otherwise a dictionary that may be empty. Members
        /// with a missing or empty key are skipped, and a repeated key keeps the last value, e.g.
        /// two members keyed status holding 1 then 0 give status = 0. Each value is the element's
        /// full text, CDATA content included.
        /// </summary>
        public Dictionary<string, string> GetMembers(int idx)
        {
            Dictionary<string, string> info = null;

            lock (Items)
            {
                if (idx > -1 && idx < Items.Count)
                {
                    // Descendants matches the name with no namespace, and the parent check keeps
                    // only members sitting directly under the item.
                    var members = Items[idx].Descendants(AlertMsgDef.AlertTAG.MEMBER).Where(x =>
                        x.Parent.Name.LocalName.Equals(AlertMsgDef.AlertTAG.ITEM));
                    if (members != null)
                    {
                        info = new Dictionary<string, string>();
                        foreach (var mem in members)
                        {
                            var key = mem.Attribute(AlertMsgDef.AlertATT.KEY)?.Value;
                            var data = mem?.Value;
                            if (!string.IsNullOrEmpty(key) && data != null)
                            {
                                info[key] = data;
                            }
                        }

                        return info;
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// A null data becomes empty CDATA, so the member is still written; unlike the string
        /// overload, the key is not checked first.
        /// </summary>
        public void AddMember(string key, XCData data, int idx = 0, bool needCreate = true)
        {
            var mdata = data ?? new XCData(string.Empty);
            var item = GetItem(idx, needCreate);
            if (item != null)
            {
                item.Add(new XElement(AlertMsgDef.AlertTAG.MEMBER, new XAttribute(AlertMsgDef.AlertATT.KEY, key),
                    mdata));
            }
        }

        /// <summary>
        /// Adds nothing for an empty key or null data, though empty string data is written.
        /// </summary>
        public void AddMember(string key, string data, int idx = 0, bool needCreate = true)
        {
            if (string.IsNullOrEmpty(key) || data == null)
            {
                return;
            }

            var item = GetItem(idx, needCreate);
            if (item != null)
            {
                item.Add(new XElement(AlertMsgDef.AlertTAG.MEMBER, new XAttribute(AlertMsgDef.AlertATT.KEY, key),
                    data));
            }
        }

        public void ClearItem()
        {
            lock (Items)
            {
                if (Items.Count > 0)
                {
                    Items.Clear();
                }
            }
        }

        private void InitData()
        {
        }

        private void DeinitData()
        {
        }

        /// <summary>
        /// An in-range idx returns that item; any other idx, negative ones included, appends a new
        /// item at the end when needCreate is set, so with two items AddMember("k", "v", 5) writes
        /// into a new item at index 2. Without needCreate it returns null and the caller drops the
        /// member.
        /// </summary>
        private XElement GetItem(int idx, bool needCreate = false)
        {
            XElement item = null;
            lock (Items)
            {
                if (idx > -1 && idx < Items.Count)
                {
                    item = Items[idx];
                    return item;
                }

                if (needCreate)
                {
                    item = new XElement(AlertMsgDef.AlertTAG.ITEM);
                    Items.Add(item);
                }
            }

            return item;
        }
        
        public AlertMsgDef.AlertMsgType MsgType = AlertMsgDef.AlertMsgType.None;
        public string StatusInfo = null;
        public readonly List<XElement> Items = new List<XElement>();
        public XElement RawData = null;
        public string ErrMessage = null;
        public string UserID = null;
        public string Password = null;
        public string Sms = null;
        public string Email = null;
        public string SessionID = null;

        /// <summary>
        /// True only when StatusCode is 0; because StatusCode starts at int.MinValue, a new object
        /// reports false until a code is set.
        /// </summary>
        public bool Status
        {
            get { return StatusCode == 0; }
        }

        /// <summary>
        /// The int fields start at int.MinValue rather than 0, so a code that was never set is not
        /// mistaken for a real 0, which Status depends on.
        /// </summary>
        public int SenderID = int.MinValue;
        public int StatusCode = int.MinValue;
        public int ErrCode = int.MinValue;
        public int TotalRecords = int.MinValue;
    }
}
