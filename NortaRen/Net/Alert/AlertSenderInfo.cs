/*
 * Tracks one outgoing alert request, keyed by the WebClient that sends it. It also holds a sender
 * id, a message type, a sent time and a stopwatch that starts when the object is built with a key.
 * Equality and the hash come from Key alone, so a lookup finds the entry for a client whatever its
 * other fields hold. Update copies those other fields from a matching info.
 */
using System;
using System.Net;
using System.Diagnostics;

namespace NortaRen.Net.Alert
{
    public class AlertSenderInfo
    {
        #region Members
        public readonly WebClient Key;
        public int SenderID = int.MinValue;
        public AlertMsgDef.AlertMsgType MsgType;
        public DateTime SentTime = DateTime.MinValue;

        public readonly Stopwatch sw = new Stopwatch();
        public double Elapsed { get { return sw.Elapsed.TotalMilliseconds; } }
        /// <summary>
        /// Reading this stops the stopwatch and nothing restarts it. After the first read, both
        /// Latency and Elapsed keep returning the same frozen time.
        /// </summary>
        public double Latency 
        {
            get 
            {
                sw.Stop();
                return sw.Elapsed.TotalMilliseconds;
            }
        }
        #endregion

        #region Constructor
        private AlertSenderInfo()
        {
            InitData();
        }
        public AlertSenderInfo(WebClient key, int senderID = int.MinValue, AlertMsgDef.AlertMsgType msgType = AlertMsgDef.AlertMsgType.None)
        {
            InitData();
            Key = key;
            SenderID = senderID;
            MsgType = msgType;

            // Timing starts as the last step of construction, so Elapsed counts from object
            // creation rather than from SentTime.
            sw.Start();
        }
        ~AlertSenderInfo()
        {
            sw.Stop();
            DeinitData();
        }
        #endregion

        #region Public Function
        public override bool Equals(object obj)
        {
            if (!(obj is AlertSenderInfo info))
            {
                return false;
            }
            // Only Key is compared; SenderID, MsgType and SentTime play no part.
            return Key != null && Key.Equals(info.Key);
        }

        /// <summary>
        /// The hash comes from Key, as equality does, so hash-based lookups find equal infos.
        /// </summary>
        public override int GetHashCode()
        {
            return Key != null ? Key.GetHashCode() : base.GetHashCode();
        }

        public void Update(AlertSenderInfo obj)
        {
            // A null info, or one with a different Key, is ignored. Neither Key nor the stopwatch
            // is copied, so this object's timing is untouched.
            if (obj == null || !this.Equals(obj)) return;

            SenderID = obj.SenderID;
            MsgType = obj.MsgType;
            SentTime = obj.SentTime;
        }

        public bool IsValid()
        {
            return Key != null;
        }
        #endregion

        #region Private Function
        private void InitData()
        {

        }
        private void DeinitData()
        {

        }
        #endregion
    }
}
