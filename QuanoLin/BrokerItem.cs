/*
 * Holds one broker's data as an observable object: the broker ID fixed at construction,
 * per-language long name and banner text, and the icon URL, small icon, key, expiry flag and icon
 * download state. Each setter and each name or banner edit raises a PropName change only when the
 * value actually changes. Update merges another item into this one, copying only the fields the
 * source has set unless forced, and Clone gives a copy whose language strings can be edited
 * separately. Equality and hashing both rest on BrokerID.
 */
using System.Collections.Generic;
using NortaRen;
using NortaRen.Common;
using NortaRen.Definition;
using NortaRen.ObjectExtra;
using QuanoLin.Definition;

namespace QuanoLin {
    public class BrokerItem : Observable<PropName>, System.ICloneable
    {
        /// <summary>
        /// Fixed by the constructor; a null or empty ID makes the item invalid, and then Equals
        /// returns false even against itself.
        /// </summary>
        public readonly string BrokerID;

        #region Public Properity
        public LangString LongName { get; private set; }
        public LangString IconBanner { get; private set; }

        /// <summary>
        /// Backed by a nullable field so Update can tell never-set from false; the getter reports
        /// an unset value as false. Setting false on an unset item still raises a change, since
        /// null differs from false.
        /// </summary>
        public bool IsExpired {
            get { return (!this.isExpired.HasValue) ? false : this.isExpired.Value; }
            set {
                if (this.isExpired != value) {
                    this.isExpired = value;
                    OnPropertyChanged(PropName.IsExpired);
                }
            }
        }

        public string IconURL {
            get { return this.iconURL; }
            set {
                if (this.iconURL != value) {
                    this.iconURL = value;
                    OnPropertyChanged(PropName.IconURL);
                }
            }
        }
        public string IconSmall {
            get { return this.iconSmall; }
            set {
                if (this.iconSmall != value) {
                    this.iconSmall = value;
                    OnPropertyChanged(PropName.IconSmall);
                }
            }
        }
        public string Key {
            get { return this.key; }
            set {
                if (this.key != value) {
                    this.key = value;
                    OnPropertyChanged(PropName.Key);
                }
            }
        }
        /// <summary>
        /// None counts as not set when this item is the source passed to Update.
        /// </summary>
        public NetState IconState {
            get { return this.iconState; }
            set {
                if (this.iconState != value) {
                    this.iconState = value;
                    OnPropertyChanged(PropName.IconState);
                }
            }
        }

        #endregion
        #region Private Properity

        private bool? isExpired;
        private string iconURL;         // pb - getBrokerList 回傳
        private string iconSmall;
        private string key;
        private NetState iconState;

        #endregion

        #region Internal Method

        /// <summary>
        /// The language strings are created before BrokerID is set, so LongName and IconBanner are
        /// never null on a new item.
        /// </summary>
        public BrokerItem(string broker = null)
        {
            this.InitData();

            this.BrokerID = broker;
        }
        ~BrokerItem()
        {
            this.DeinitData();
        }

        public override bool Equals(object obj)
        {
            // Example: two items with BrokerID "A" are equal; two items with null IDs are not,
            // because IsValid fails first, which also keeps BrokerID.Equals from running on null.
            return (obj is BrokerItem other) && this.IsValid() && this.BrokerID.Equals(other.BrokerID);
        }
        public override int GetHashCode()
        {
            // The hash comes from BrokerID, as Equals does, so equal items hash alike.
            return this.BrokerID != null ? this.BrokerID.GetHashCode() : base.GetHashCode();
        }

        public object Clone()
        {
            // MemberwiseClone copies every field; the two LangString references would otherwise be
            // shared with the original, so each is replaced with its own clone.
            var newObj = this.MemberwiseClone() as BrokerItem;

            newObj.LongName = this.LongName.Clone() as LangString;
            newObj.IconBanner = this.IconBanner.Clone() as LangString;
            return newObj;
        }
        public virtual bool IsValid()
        {
            return !string.IsNullOrEmpty(this.BrokerID);
        }
        /// <summary>
        /// Resets every field except BrokerID through the property setters and clear helpers, so
        /// each field that actually changes raises its own notification.
        /// </summary>
        public virtual void Clear()
        {
            this.IsExpired = false;
            this.IconURL = null;
            this.IconSmall = null;
            this.Key = null;
            this.IconState = NetState.None;

            this.ClearLongName();
            this.ClearIconBanner();
        }

        /// <summary>
        /// Merges obj into this item. Names and banners are replaced whenever obj has any,
        /// regardless of bForce. Other fields are copied only if obj has them set (non-null,
        /// HasValue, or a state other than None) unless bForce is true. Example: obj with only Key
        /// "k" set and bForce false changes just Key; with bForce true, IconURL and IconSmall also
        /// become null, IsExpired false and IconState None.
        /// </summary>
        public void Update(BrokerItem obj, bool bForce = false)
        {
            // A null source clears this item rather than leaving it unchanged.
            if(obj == null) {
                this.Clear();
                return;
            }

            if (obj.LongName.HasValues()) {
                this.AddLongName(obj.LongName, true);
            }
            if (obj.IconBanner.HasValues()) {
                this.AddIconBanner(obj.IconBanner, true);
            }

            // Reads the source's private backing fields, not its properties, so unset values stay
            // distinguishable from defaults.
            if (bForce || obj.isExpired.HasValue) {
                this.IsExpired = obj.IsExpired;
            }
            if (bForce || obj.iconURL != null) {
                this.IconURL = obj.iconURL;
            }
            if (bForce || obj.iconSmall != null) {
                this.IconSmall = obj.iconSmall;
            }
            if (bForce || obj.key != null) {
                this.Key = obj.key;
            }
            if (bForce || obj.iconState != NetState.None) {
                this.IconState = obj.iconState;
            }
        }

        /// <summary>
        /// Adds or replaces one language's text; with bClear every other language is dropped first.
        /// A single notification is raised even when both the clear and the add happen.
        /// </summary>
        public void AddLongName(Language lang, string data, bool bClear = false)
        {
            bool bUpdate = false;
            if (bClear && this.LongName.HasValues()) {
                this.LongName.Clear();
                bUpdate = true;
            }
            // Because && binds tighter than ||, this reads as (lang is not None and missing)
            // or (text differs). A differing text is therefore added even for None.
            if (lang != Language.None && !this.LongName.Has(lang) || this.LongName.ToString(lang) != data) {
                this.LongName.Add(lang, data);
                bUpdate = true;
            }

            if (bUpdate) {
                OnPropertyChanged(PropName.LongName);
            }
        }
        /// <summary>
        /// Copies data in through LangString.Set; a null or empty data leaves the names unchanged
        /// unless bClear has already removed them.
        /// </summary>
        public void AddLongName(LangString data, bool bClear = false)
        {
            bool bUpdate = false;
            if (bClear && this.LongName.HasValues()) {
                this.LongName.Clear();
                bUpdate = true;
            }
            if (data != null && data.HasValues()) {
                this.LongName.Set(data, bClear);
                bUpdate = true;
            }

            if (bUpdate) {
                OnPropertyChanged(PropName.LongName);
            }
        }
        public void RemoveLongName(Language lang)
        {
            // None has no stored entry of its own and is never removed.
            if (lang == Language.None) {
                return;
            }

            if (this.LongName.Has(lang)) {
                this.LongName.Remove(lang);
                OnPropertyChanged(PropName.LongName);
            }
        }
        public void ClearLongName()
        {
            if (this.LongName.HasValues()) {
                this.LongName.Clear();
                OnPropertyChanged(PropName.LongName);
            }
        }

        /// <summary>
        /// Works like the single-language AddLongName, but on the banner text, and raises
        /// IconBanner instead.
        /// </summary>
        public void AddIconBanner(Language lang, string data, bool bClear = false)
        {
            bool bUpdate = false;
            if (bClear && this.IconBanner.HasValues()){
                this.IconBanner.Clear();
                bUpdate = true;
            }
            // Same precedence as AddLongName: (lang is not None and missing) or (text
            // differs).
            if (lang != Language.None && !this.IconBanner.Has(lang) || this.IconBanner.ToString(lang) != data){
                this.IconBanner.Add(lang, data);
                bUpdate = true;
            }

            if (bUpdate) {
                OnPropertyChanged(PropName.IconBanner);
            }
        }
        public void AddIconBanner(LangString data, bool bClear = false)
        {
            bool bUpdate = false;
            if (bClear && this.IconBanner.HasValues()) {
                this.IconBanner.Clear();
                bUpdate = true;
            }
            if (data != null && data.HasValues()) {
                this.IconBanner.Set(data, bClear);
                bUpdate = true;
            }

            if (bUpdate) {
                OnPropertyChanged(PropName.IconBanner);
            }
        }
        public void RemoveIconBanner(Language lang)
        {
            if (lang == Language.None) {
                return;
            }

            if (this.IconBanner.Has(lang)){
                this.IconBanner.Remove(lang);
                OnPropertyChanged(PropName.IconBanner);
            }
        }
        public void ClearIconBanner()
        {
            if (this.IconBanner.HasValues()){
                this.IconBanner.Clear();
                OnPropertyChanged(PropName.IconBanner);
            }
        }
        #endregion
        #region Internal Method

        /// <summary>
        /// Called from the constructor so both language strings exist before any accessor runs.
        /// </summary>
        private void InitData()
        {
            this.LongName = new LangString();
            this.IconBanner = new LangString();
        }
        private void DeinitData()
        {
        }
        #endregion
    }
}
