using System;

using NortaRen;
using QuanoLin.Definition;

namespace QuanoLin
{
    public class TokenItem : Observable<PropName>, ICloneable
    {
        /// <summary>
        /// 현재 로그인된 사용자의 Broker ID. 값은 로그인 정보 수신 후 정해진다.
        /// </summary>
        public readonly string BrokerID = null;
        /// <summary>
        /// 현재 로그인된 사용자의 Login ID. 값은 로그인 정보 수신 후 정해진다.
        /// </summary>
        public readonly string LoginID = null;

        private string key = null;
        /// <summary>
        /// 토큰 암호화에 사용되는 Key 문자열이다. <br />
        /// 보안을 위해 로컬 환경에 따로 저장되지는 않는다.
        /// </summary>
        public string Key
        {
            get
            {
                return key;
            }

            set
            {
                // The notification is raised only when the value actually changes.
                if (key != value)
                {
                    key = value;

                    OnPropertyChanged(PropName.Key);
                }
            }
        }

        public TokenItem(string broker = null, string login = null)
        {
            InitData();

            BrokerID = broker;
            LoginID = login;
        }

        ~TokenItem()
        {
            DeinitData();
        }

        public override bool Equals(object obj)
        {
            TokenItem item = obj as TokenItem;
            if (item == null)
                return false;

            // An invalid item never equals anything, not even itself; with both IDs set, a null ID
            // on the other item simply fails the comparison.
            return (IsValid() && BrokerID.Equals(item.BrokerID) && LoginID.Equals(item.LoginID));
        }

        public override int GetHashCode()
        {
            // The hash comes from both IDs, as Equals does, so equal items hash alike.
            return (BrokerID, LoginID).GetHashCode();
        }

        public object Clone()
        {
            // The copy shares the key string and the IDs; the IDs cannot be changed afterward
            // because they are readonly.
            return MemberwiseClone() as TokenItem;
        }

        public virtual bool IsValid()
        {
            return (!string.IsNullOrEmpty(BrokerID) && !string.IsNullOrEmpty(LoginID));
        }

        public virtual void Clear()
        {
            Key = null;
        }

        /// <summary>
        /// 다른 객체의 유의미한 값으로 본 객체의 값을 갱신한다.
        /// </summary>
        /// <param name="obj">대상 객체.</param>
        /// <param name="bForce">대상 객체의 값이 null이어도 강제로 값을 덮어쓸지 여부.</param>
        public void Update(TokenItem obj, bool bForce = false)
        {
            if (obj == null)
            {
                // A null source clears this item's key, not its IDs.
                Clear();
                return;
            }

            // A null key on the source is skipped unless bForce is set; then it clears this key.
            if (bForce || obj.key != null)
            {
                Key = obj.key;
            }
        }

        private void InitData()
        {
        }

        private void DeinitData()
        {
        }
    }
}
