/*
 * Downloads the offline broker list and each broker's small icon through one shared WebReqCtrl,
 * and records progress as NetState values on CommonSource and on each BrokerItem.
 * DownloadBrokerList sends the list request only when BrokerListState is Connecting.
 * DownloadBrokerIcons then sends one request for each broker whose icon state is None. Both kinds
 * of request end in the two WebReqCtrl callbacks, which tell them apart by the WebClient they
 * receive: the one held in wcBrokerList, or one keyed in dictIconBrokerID. Each request's
 * WebClient is disposed and forgotten once either callback has handled it.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using NortaRen.Common;
using NortaRen.Net;
using QuanoLin.Definition;
using QuanoLin.Handler;
using static QuanoLin.Definition.Definition;
using NLog;

namespace QuanoLin
{
    /////////////////////////////////////////////////////////////////////////////////
    public class NetworkMgr
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Passed as the first argument of the WebReqCtrl constructor in CreateWebCtrl.
        /// </summary>
        private static readonly Int32 PARAM_WEB_TIMEOUT = 30;

        /////////////////////////////////////////////////////////////////////////////////
        private CommonSource commSource         { get { return CommonSource.Instance; } }
        private CommRes commRes                 { get { return CommRes.Instance; } }
        private WebReqCtrl webCtrl;

        /// <summary>
        /// WebClient of the broker-list request while it is outstanding; it is null before the
        /// request is sent and after either callback has handled it.
        /// </summary>
        private WebClient wcBrokerList;
        /// <summary>
        /// Maps each outstanding icon request to the BrokerID of its item, so a callback can find
        /// the BrokerItem to update; an entry is removed when its request ends either way.
        /// </summary>
        private ConcurrentDictionary<WebClient, String> dictIconBrokerID = new ConcurrentDictionary<WebClient, String>();

        /////////////////////////////////////////////////////////////////////////////////
        public NetworkMgr()
        {
            InitData();
        }

        ~NetworkMgr()
        {
            DestroyWebCtrl();
            DeinitData();
        }

        /// <summary>
        /// Handles a finished request. For the broker list, the payload goes to ConfigHandler, and
        /// BrokerListState becomes Connected if the offline list then holds any broker, else End.
        /// For an icon, the bytes are written under the broker icon folder and IconState becomes
        /// Connected, or End on empty data, a refused name or a write error.
        /// </summary>
        private void WebReqCtrl_DidReceivedData(Object sender, WebClient conn, Byte[] data)
        {
            if (conn == null) { return; }

            if (conn == wcBrokerList)
            {
                // A null or empty payload is still passed to LoadOfflineBrokerList, with bLoaded
                // false.
                Boolean bLoaded = (data != null && data.Length > 0);
                ConfigHandler.LoadOfflineBrokerList(data, bLoaded);
                ConfigHandler.SaveTokenList();

                wcBrokerList.Dispose();
                wcBrokerList = null;

                // The state follows the resulting list, not this payload: with bLoaded false, a
                // list that still holds brokers yields Connected, while the failure message below
                // is still logged.
                Boolean hasListData = (commSource.OfflineBrokerList.Count > 0);
                commSource.BrokerListState = hasListData ? NetState.Connected : NetState.End;

                if (hasListData && bLoaded)
                {
                    Log.Info("Download BrokerList SUCCESS");
                }
                else
                {
                    Log.Error("Download BrokerList FAIL - Cannot extract");
                }
            }

            else if (dictIconBrokerID.ContainsKey(conn))
            {
                BrokerItem findItem = commSource.GetOfflineBroker(dictIconBrokerID[conn]);
                if (findItem != null)
                {
                    NetState nsIcon = NetState.End;
                    if (data != null && data.Length > 0)
                    {
                        // The folder is RootPath followed directly by SUBPATH.BrokerIcon, with no
                        // separator added between them.
                        String folderPath = String.Format("{0}{1}", CommRes.RootPath, SUBPATH.BrokerIcon);
                        String iconPath = System.IO.Path.Combine(folderPath, findItem.IconSmall);

                        // IconSmall comes from the downloaded list, so the file is written only
                        // when its full path lies strictly inside the icon folder; a name such as
                        // ../x.png is refused.
                        if (IsInsideFolder(folderPath, iconPath))
                        {
                            // Any IO error is swallowed and leaves nsIcon at End.
                            try
                            {
                                if (!System.IO.Directory.Exists(folderPath))
                                {
                                    System.IO.Directory.CreateDirectory(folderPath);
                                }
                                System.IO.File.WriteAllBytes(iconPath, data);
                                nsIcon = NetState.Connected;
                            }
                            catch { }
                        }
                        else
                        {
                            Log.Error("Download BrokerIcon FAIL - Invalid icon name: {0}", findItem.IconSmall);
                        }
                    }
                    findItem.IconState = nsIcon;
                }

                // The entry is removed and the WebClient disposed even when no BrokerItem matches
                // the ID any more.
                String remKey;
                dictIconBrokerID.TryRemove(conn, out remKey);
                conn.Dispose();
            }
        }

        /// <summary>
        /// Handles a failed request the same way as a finished one, but only sets BrokerListState
        /// or the item's IconState to End, without loading a list or writing a file; code and msg
        /// are not used.
        /// </summary>
        private void WebReqCtrl_DidFailWithError(Object sender, WebClient conn, Int32 code, String msg)
        {
            if (conn == null) { return; }

            if (conn == wcBrokerList)
            {
                commSource.BrokerListState = NetState.End;

                wcBrokerList.Dispose();
                wcBrokerList = null;

                Log.Error("Download BrokerList FAIL");
            }
            else if (dictIconBrokerID.ContainsKey(conn))
            {
                BrokerItem findItem = commSource.GetOfflineBroker(dictIconBrokerID[conn]);
                if (findItem != null)
                {
                    findItem.IconState = NetState.End;
                    Log.Error("Download BrokerIcon FAIL - {0}", findItem.IconSmall);
                }

                String remKey;
                dictIconBrokerID.TryRemove(conn, out remKey);
                conn.Dispose();
            }
        }

        /// <summary>
        /// Runs only when BrokerListState is Connecting; any other state, including Sent while a
        /// request is out, returns at once. The state moves to Sent before the request and to End
        /// if no WebClient could be created, so a failed start is not retried until something sets
        /// Connecting again.
        /// </summary>
        public void DownloadBrokerList()
        {
            if (commSource.BrokerListState != NetState.Connecting)
            {
                return;
            }

            commSource.BrokerListState = NetState.Sent;
            
            String urlAddr = String.Format("{0}/{1}", "http://www.brokerlist.example", URLPATH.MobileConfig);
            // The shared WebReqCtrl and its callbacks are set up on first use; later calls reuse
            // it.
            CreateWebCtrl();

            Log.Debug("Download BrokerList [URL]: {0}", urlAddr);
            WebClient wc = webCtrl.SendRequestByte(urlAddr, null);
            if (wc != null)
            {
                Log.Info("Start Download BrokerList");
                wcBrokerList = wc;
            }
            else
            {
                Log.Error("Download BrokerList FAIL: Cannot create WebClient");
                commSource.BrokerListState = NetState.End;
            }
        }

        /// <summary>
        /// Holds the lock on OfflineBrokerList for the whole loop. Items that are invalid, lack
        /// IconURL or IconSmall, or already have their icon are skipped. Only items whose IconState
        /// is None get a request, so an item left at End is not retried by a later call.
        /// </summary>
        public void DownloadBrokerIcons()
        {
            if (commSource.OfflineBrokerList.Count == 0) { return; }

            lock (commSource.OfflineBrokerList)
            {
                Log.Info("Start Download Broker Icons");

                foreach (BrokerItem item in commSource.OfflineBrokerList)
                {
                    if (!item.IsValid()) { continue; }
                    if (String.IsNullOrEmpty(item.IconURL)) { continue; }
                    if (String.IsNullOrEmpty(item.IconSmall)) { continue; }
                    if (item.IconState == NetState.Connected) { continue; }

                    if (item.IconState == NetState.None)
                    {
                        // Marked Connecting before the send, then Sent once a WebClient is
                        // registered, or End when none is created or registration throws.
                        item.IconState = NetState.Connecting;

                        // IconSmall is appended to IconURL with nothing in between, so IconURL
                        // must end with its own separator; for example, icons/ and b1.png give
                        // icons/b1.png.
                        String urlAddr = String.Format("{0}{1}", item.IconURL, item.IconSmall);
                        NetState nsSend = NetState.End;

                        Log.Debug("Download BrokerIcon ({0}) [URL]: {1}", item.IconSmall, urlAddr);
                        WebClient wc = webCtrl.SendRequestByte(urlAddr, null);
                        try
                        {
                            if (wc != null)
                            {
                                // If the same WebClient is already a key, its BrokerID is
                                // replaced.
                                dictIconBrokerID.AddOrUpdate(wc, item.BrokerID, (k, o) => item.BrokerID);
                                nsSend = NetState.Sent;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error("Download BrokerIcon FAIL ({0}) : {1}", item.IconSmall, e.Message);
                        }
                        item.IconState = nsSend;
                    }

                    // A 10 ms pause follows every item that got past the checks above, whether or
                    // not a request was sent, and the lock is held during it.
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Reports whether filePath resolves to a location strictly below folderPath. A separator
        /// is appended to the full folder path first, so /data/Icon/ rejects /data/IconX/a.png, and
        /// the length check rejects the folder itself. Any path error returns false.
        /// </summary>
        private static Boolean IsInsideFolder(String folderPath, String filePath)
        {
            try
            {
                String fullFolder = System.IO.Path.GetFullPath(folderPath);
                if (!fullFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    fullFolder += System.IO.Path.DirectorySeparatorChar;
                }
                String fullFile = System.IO.Path.GetFullPath(filePath);
                return fullFile.Length > fullFolder.Length && fullFile.StartsWith(fullFolder, StringComparison.Ordinal);
            }
            catch
            {
                return false;
            }
        }

        private void InitData()
        {
        }

        private void DeinitData()
        {
        }

        /// <summary>
        /// Creates the WebReqCtrl once and subscribes both callbacks. DestroyWebCtrl removes the
        /// subscriptions and drops the reference, so a later CreateWebCtrl builds a new one.
        /// </summary>
        private void CreateWebCtrl()
        {
            if (webCtrl == null)
            {
                webCtrl = new WebReqCtrl(PARAM_WEB_TIMEOUT, true, false);
                webCtrl.DidFailWithErrorDelegate += WebReqCtrl_DidFailWithError;
                webCtrl.DidReceivedDataDelegate += WebReqCtrl_DidReceivedData;
            }
        }

        private void DestroyWebCtrl()
        {
            if (webCtrl != null)
            {
                webCtrl.DidFailWithErrorDelegate -= WebReqCtrl_DidFailWithError;
                webCtrl.DidReceivedDataDelegate -= WebReqCtrl_DidReceivedData;
                webCtrl = null;
            }
        }
    }
}
