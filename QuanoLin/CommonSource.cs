/*
 * Keeps app-wide state in one lazily created shared instance: stored software tokens, offline
 * broker entries, a clock value and the broker list network state. Each list is locked on the list
 * object itself. Changes raise an Observable notification through OnPropertyChanged only when list
 * membership changes. GenSoftToken reads LocalTime, the token's fields and the matching offline
 * broker to build a six-digit code, so LocalTime and OfflineBrokerList should be filled before
 * codes are generated.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using Xamarin.Essentials;

using NortaRen;
using NortaRen.Common;
using NortaRen.Definition;
using QuanoLin.Definition;

namespace QuanoLin
{
    // ****************************************************************************
    public class CommonSource
        : Observable<PropName>
    {
        // ****************************************************************************
        #region Singleton
        private static CommonSource instance;

        /// <summary>
        /// Creates the instance on first access and returns the same one afterwards. The
        /// constructor is public, so other instances can still be made with new.
        /// </summary>
        public static CommonSource Instance
        {
            get
            {
                // The null check and assignment are not guarded by a lock, so two threads reaching
                // this at the same moment could each create an instance.
                if (instance == null)
                {
                    instance = new CommonSource();
                }

                return instance;
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Starts at DateTime.MinValue, so GenSoftToken uses that date until something assigns
        /// LocalTime.
        /// </summary>
        private DateTime localTime = DateTime.MinValue;
        #endregion

        #region Public
        /// <summary>
        /// The setter is private, so the list object itself never changes after InitData. That is
        /// what makes lock (TokenList) a stable lock target.
        /// </summary>
        public List<TokenItem> TokenList { get; private set; }

        public List<BrokerItem> OfflineBrokerList { get; private set; }

        /// <summary>
        /// Code generation reads this value instead of DateTime.Now, so whatever updates LocalTime
        /// controls when codes roll over.
        /// </summary>
        public DateTime LocalTime
        {
            get
            {
                return localTime;
            }
            set
            {
                // Assigning the value it already has does nothing and raises no notification.
                if (localTime != value)
                {
                    localTime = value;
                    OnPropertyChanged(PropName.LocalTime);
                }
            }
        }

        private NetState brokerListState;
        public NetState BrokerListState
        {
            get
            {
                return brokerListState;
            }
            set
            {
                // Like LocalTime, a change is only signalled when the new state differs from the
                // stored one.
                if (brokerListState != value)
                {
                    brokerListState = value;
                    OnPropertyChanged(PropName.BrokerListState);
                }
            }
        }

        /// <summary>
        /// LastLang, LastTheme and AlertDomainUrl are plain fields: writing them raises no
        /// notification, and only Clear resets the first two.
        /// </summary>
        public Language LastLang = Language.None;

        public Theme LastTheme = Theme.None;

        public string AlertDomainUrl = null;
        #endregion

        // ****************************************************************************
        #region Constructor & Destructor
        public CommonSource()
        {
            InitData();
        }

        ~CommonSource()
        {
            DeinitData();
        }
        #endregion

        // ****************************************************************************
        #region Operator Method
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Resets language and theme to None and empties both lists. Each list raises its own
        /// notification only if it had entries. LocalTime, BrokerListState and AlertDomainUrl are
        /// left as they are.
        /// </summary>
        public virtual void Clear()
        {
            LastLang = Language.None;
            LastTheme = Theme.None;

            ClearToken();
            ClearOfflineBroker();
        }

        /// <summary>
        /// 생성된 소프트웨어토큰
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string GenSoftToken(TokenItem obj)
        {
            string gen_token = null;

            // The clock is sampled once, so the time text used below is consistent for this call.
            DateTime now_time = LocalTime;
            // A null obj leaves key, broker_id and login_id null instead of throwing.
            string key = obj?.Key;
            string broker_id = obj?.BrokerID;
            string login_id = obj?.LoginID;
            // Returns null for a null or empty broker_id, so the seed falls back along key, then
            // broker.Key, then broker_id.
            BrokerItem broker = GetOfflineBroker(broker_id);

            // The time has minute precision, so the same inputs give the same code for a whole
            // minute and a new code the next minute.
            string str_time = CommUtil.DateToString(now_time, "yyyyMMdd_HH:mm");

            try
            {
                // Builds the seed as key_time_login and passes it to CommUtil.CreateMD5. The 8
                // characters starting at index 16 of that result go to CommUtil.StringHexToInt64.
                // If the result is shorter than 24 characters, Substring throws and the catch
                // leaves gen_token null.
                long tmp_token = CommUtil.StringHexToInt64(CommUtil.CreateMD5
                (
                    $"{(key ?? broker?.Key ?? broker_id)}_{str_time}_{login_id}"
                )
                .Substring(16, 8));

                // Left-pads to at least six digits. For example, 42 becomes "000042", while
                // 1234567 stays "1234567".
                string str_token = string.Format("{0:000000}", tmp_token);
                int str_token_len = str_token.Length;

                // After the padding above this always holds for a non-negative value. It guards
                // the two Substring calls.
                if (str_token_len >= 6)
                {
                    // Keeps the last six digits and splits them 3+3. For example, "1234567"
                    // becomes "234 567" and "000042" becomes "000 042".
                    gen_token = $"{str_token.Substring(str_token_len - 6, 3)} {str_token.Substring(str_token_len - 3, 3)}";
                }
            }
            catch
            {
            }

            // Callers get an empty string on any failure, never null.
            return gen_token ?? string.Empty;
        }
        // ****************************************************************************
        /// <summary>
        /// 저장된 소프트웨어토큰 있는지 체크
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool IsExistToken(TokenItem obj)
        {
            // Invalid items are rejected before taking the lock. Lookup uses List.Contains, which
            // compares with the item's Equals.
            if (obj == null || obj.IsValid() == false)
            {
                return false;
            }

            bool bFind = false;

            // Code that reads or enumerates TokenList directly is only consistent with these
            // methods if it locks the same list object.
            lock (TokenList)
            {
                bFind = TokenList.Contains(obj);
            }

            return bFind;
        }

        /// <summary>
        /// 저장된 소프트웨어토큰
        /// </summary>
        /// <param name="broker"></param>
        /// <param name="login"></param>
        /// <returns></returns>
        public TokenItem GetToken(string broker, string login)
        {
            if (string.IsNullOrEmpty(broker) == true || string.IsNullOrEmpty(login) == true)
            {
                return null;
            }

            // A probe built from only broker and login is used to find the stored entry through
            // IndexOf. The stored instance is returned, not the probe.
            TokenItem tmp_item = new TokenItem(broker, login);
            TokenItem item = null;

            lock (TokenList)
            {
                int index = TokenList.IndexOf(tmp_item);
                if (index > -1 && index < TokenList.Count)
                {
                    item = TokenList[index];
                }
            }

            return item;
        }

        /// <summary>
        /// 저장된 소프트웨어토큰
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="bClear"></param>
        public void AddToken(TokenItem obj, bool bClear = false)
        {
            bool bUpdate = false;

            lock (TokenList)
            {
                // Clearing when the list already has entries counts as a change even if the same
                // item is re-added next, so subscribers are still notified.
                if (bClear == true)
                {
                    if (TokenList.Count > 0)
                    {
                        TokenList.Clear();
                        bUpdate = true;
                    }
                }

                // A null or invalid obj is skipped, so AddToken(null, true) simply clears the
                // list.
                if (obj != null && obj.IsValid() == true)
                {
                    int index = TokenList.IndexOf(obj);
                    if (index > -1 && index < TokenList.Count)
                    {
                        // An equal entry is updated in place and keeps its list position. This
                        // alone does not set bUpdate, so no TokenList notification is raised for
                        // it.
                        TokenList[index].Update(obj);
                    }
                    else
                    {
                        TokenList.Add(obj);
                        bUpdate = true;
                    }
                }
            }

            // The notification is raised after the lock is released, so handlers can call back
            // into these methods without running inside the lock.
            if (bUpdate == true)
            {
                OnPropertyChanged(PropName.TokenList);
            }
        }

        /// <summary>
        /// 저장된 소프트웨어토큰
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="bClear"></param>
        public void AddToken(List<TokenItem> objs, bool bClear = false)
        {
            bool bUpdate = false;

            lock (TokenList)
            {
                if (bClear == true)
                {
                    if (TokenList.Count > 0)
                    {
                        TokenList.Clear();
                        bUpdate = true;
                    }
                }

                // Null or invalid entries in objs are skipped one by one. A duplicate inside objs
                // is added once, and its later copies update that entry.
                if (objs != null && objs.Count > 0)
                {
                    foreach (TokenItem obj in objs)
                    {
                        if(obj != null && obj.IsValid() == true)
                        {

                            int index = TokenList.IndexOf(obj);
                            if (index > -1 && index < TokenList.Count)
                            {
                                TokenList[index].Update(obj);
                            }
                            else
                            {
                                TokenList.Add(obj);
                                bUpdate = true;
                            }
                        }
                    }
                }
            }

            if (bUpdate == true)
            {
                OnPropertyChanged(PropName.TokenList);
            }
        }

        /// <summary>
        /// 저장된 소프트웨어토큰
        /// </summary>
        /// <param name="obj"></param>
        public void RemoveToken(TokenItem obj)
        {
            if (obj == null || obj.IsValid() == false)
            {
                return;
            }

            bool bUpdate = false;

            lock (TokenList)
            {
                // Contains and Remove both use Equals, so an equal item removes the first matching
                // stored entry, not necessarily the same instance.
                if (TokenList.Contains(obj) == true)
                {
                    TokenList.Remove(obj);
                    bUpdate = true;
                }
            }

            if (bUpdate == true)
            {
                OnPropertyChanged(PropName.TokenList);
            }
        }

        /// <summary>
        /// 저장된 소프트웨어토큰
        /// </summary>
        public void ClearToken()
        {
            bool bUpdate = false;

            // Clearing an already empty list raises nothing.
            lock (TokenList)
            {
                if (TokenList.Count > 0)
                {
                    TokenList.Clear();
                    bUpdate = true;
                }
            }

            if (bUpdate == true)
            {
                OnPropertyChanged(PropName.TokenList);
            }
        }
        // ****************************************************************************
        /// <summary>
        /// 오프라인 중개사 있는지 체크
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool IsExistOfflineBroker(BrokerItem obj)
        {
            if (obj == null || obj.IsValid() == false)
            {
                return false;
            }

            bool bFind = false;

            // The offline broker methods follow the same lock, match-by-Equals and
            // notify-on-membership-change rules as the token methods above.
            lock (OfflineBrokerList)
            {
                bFind = OfflineBrokerList.Contains(obj);
            }

            return bFind;
        }

        /// <summary>
        /// 오프라인 중개사 정보 받기
        /// </summary>
        /// <param name="broker"></param>
        /// <returns></returns>
        public BrokerItem GetOfflineBroker(string broker)
        {
            if (string.IsNullOrEmpty(broker) == true)
            {
                return null;
            }

            // The probe holds only the broker ID. GenSoftToken relies on this lookup for its
            // fallback key.
            BrokerItem tmp_item = new BrokerItem(broker);
            BrokerItem item = null;

            lock (OfflineBrokerList)
            {
                int index = OfflineBrokerList.IndexOf(tmp_item);
                if (index > -1 && index < OfflineBrokerList.Count)
                {
                    item = OfflineBrokerList[index];
                }
            }

            return item;
        }

        /// <summary>
        /// 오프라인 중개사 정보 추가
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="bClear"></param>
        public void AddOfflineBroker(BrokerItem obj, bool bClear = false)
        {
            bool bUpdate = false;

            lock (OfflineBrokerList)
            {
                // Passing bClear=true replaces the whole broker list, and subscribers are notified
                // even if obj is invalid.
                if (bClear == true)
                {
                    if (OfflineBrokerList.Count > 0)
                    {
                        OfflineBrokerList.Clear();
                        bUpdate = true;
                    }
                }

                if (obj != null && obj.IsValid() == true)
                {
                    int index = OfflineBrokerList.IndexOf(obj);
                    if (index > -1 && index < OfflineBrokerList.Count)
                    {
                        // Updating an existing broker raises no OfflineBrokerList notification,
                        // even though GenSoftToken may now read a different broker Key.
                        OfflineBrokerList[index].Update(obj);
                    }
                    else
                    {
                        OfflineBrokerList.Add(obj);
                        bUpdate = true;
                    }
                }
            }

            if (bUpdate == true)
            {
                OnPropertyChanged(PropName.OfflineBrokerList);
            }
        }


        /// <summary>
        /// 오프라인 중개사 정보 추가
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="bClear"></param>
        public void AddOfflineBroker(List<BrokerItem> objs, bool bClear = false)
        {
            bool bUpdate = false;

            lock (OfflineBrokerList)
            {
                if (bClear == true)
                {
                    if (OfflineBrokerList.Count > 0)
                    {
                        OfflineBrokerList.Clear();
                        bUpdate = true;
                    }
                }

                // A null or empty objs with bClear=false changes nothing and raises nothing.
                if (objs != null && objs.Count > 0)
                {
                    foreach (BrokerItem obj in objs)
                    {
                        if (obj != null && obj.IsValid() == true)
                        {
                            int index = OfflineBrokerList.IndexOf(obj);
                            if (index > -1 && index < OfflineBrokerList.Count)
                            {
                                OfflineBrokerList[index].Update(obj);
                            }
                            else
                            {
                                OfflineBrokerList.Add(obj);
                                bUpdate = true;
                            }
                        }
                    }
                }
            }

            if (bUpdate == true)
            {
                OnPropertyChanged(PropName.OfflineBrokerList);
            }
        }

        /// <summary>
        /// 오프라인 중개사 정보 삭제
        /// </summary>
        /// <param name="obj"></param>
        public void RemoveOfflineBroker(BrokerItem obj)
        {
            if (obj == null || obj.IsValid() == false)
            {
                return;
            }

            bool bUpdate = false;

            // Removal happens only for a valid obj that matches an entry by Equals.
            lock (OfflineBrokerList)
            {
                if (OfflineBrokerList.Contains(obj) == true)
                {
                    OfflineBrokerList.Remove(obj);
                    bUpdate = true;
                }
            }

            if (bUpdate == true)
            {
                OnPropertyChanged(PropName.OfflineBrokerList);
            }
        }

        /// <summary>
        /// 오프라인 중개사 정보 초기화
        /// </summary>
        public void ClearOfflineBroker()
        {
            bool bUpdate = false;

            // Called from Clear as well as directly, so an empty list stays silent in both cases.
            lock (OfflineBrokerList)
            {
                if (OfflineBrokerList.Count > 0)
                {
                    OfflineBrokerList.Clear();
                    bUpdate = true;
                }
            }

            if (bUpdate == true)
            {
                OnPropertyChanged(PropName.OfflineBrokerList);
            }
        }
        #endregion

        // ****************************************************************************
        #region Private Method
        private void InitData()
        {
            // Both lists must exist before any method locks them, because lock on a null reference
            // throws. The constructor therefore calls this first.
            TokenList = new List<TokenItem>();
            OfflineBrokerList = new List<BrokerItem>();
        }

        private void DeinitData()
        {
        }
        #endregion
    }
}
