/*
 * Sends asynchronous HTTP GET and POST requests through WebClient and reports each result through
 * events. WebReqCtrl builds one CustWebClient per request (timeout, cookies, gzip header, proxy),
 * attaches a completion handler and starts the transfer. Each handler turns the event arguments
 * into a success flag, content and error text, and passes them to ProcessRecvString or
 * ProcessRecvByte; the OpenRead path raises its events directly. Those steps gunzip when needed,
 * raise one received or failure event, then destroy the client. CustWebClient keeps the last
 * request and response so a failure can carry an HTTP status code, and dictReq marks gzip requests
 * whose bytes must be reported as a string.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;

namespace NortaRen.Net
{
    /// <summary>
    /// WebClient subclass that applies its timeout to both connect and read/write, and keeps the
    /// underlying request and response so the HTTP status stays readable after WebClient reports an
    /// error.
    /// </summary>
    public class CustWebClient : WebClient
    {
        const int DEF_TIMEOUT_CONN = 5000;
        const int DEF_TIMEOUT_REQ = 30000;
        const int CONNECTION_LIMIT = 100;

        /// <summary>
        /// Set in GetWebRequest and GetWebResponse and read by StatusCode; each holds only the
        /// latest request or response on this client.
        /// </summary>
        WebRequest _Request;
        WebResponse _Response;

        bool bKeepAlive;

        /// <summary>
        /// Returns NotFound when no request has been made yet, or when no HTTP response came for
        /// it.
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get
            {
                if (_Request == null)
                    return HttpStatusCode.NotFound;
                HttpWebResponse resp = _Response as HttpWebResponse;
                try
                {
                    // A response that WebClient has closed since throws here.
                    if (resp != null)
                        return resp.StatusCode;
                }
                catch { }
                return HttpStatusCode.NotFound;
            }
        }

        private int nTimeout = int.MinValue;
        private CustWebClient()
        {

        }
        /// <summary>
        /// The timeout is in milliseconds, and zero or negative falls back to DEF_TIMEOUT_REQ
        /// (30000 ms). WebReqCtrl passes seconds already multiplied by 1000.
        /// </summary>
        public CustWebClient(int timeout = int.MinValue, bool keepAlive = false) : base()
        {
            this.nTimeout = timeout > 0 ? timeout : DEF_TIMEOUT_REQ;
            this.bKeepAlive = keepAlive;
        }

        /// <summary>
        /// The request is kept in _Request; StatusCode reads the response kept by GetWebResponse.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            _Request = base.GetWebRequest(address);
            HttpWebRequest request = _Request as HttpWebRequest;
            // A request that is not an HttpWebRequest (for example a file URI) leaves request
            // null; the NullReferenceException lands in the catch, is logged, and the request is
            // returned without these settings.
            try
            {
                // ServicePoint objects are shared per host, so this limit affects every request to
                // the same host in the process, not only this one.
                request.ServicePoint.ConnectionLimit = CONNECTION_LIMIT;
                request.Timeout = nTimeout;
                request.ReadWriteTimeout = nTimeout;
                if (bKeepAlive)
                {
                    var servicePoint = request.ServicePoint;
                    var aType = servicePoint.GetType();
                    // Sets a non-public ServicePoint property by reflection; GetProperty returns
                    // null if no such property exists, and the resulting exception is caught
                    // below.
                    var keepAlive = aType.GetProperty("HttpBehaviour", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    keepAlive.SetValue(servicePoint, (byte)0, null);
                }
                // The callback is process-wide: removed first, so every request leaves it there once.
                ServicePointManager.ServerCertificateValidationCallback -= ValidateRemoteCertificate;
                ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
                // Process-wide setting, reassigned on every request, so it also governs
                // connections opened by other code.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("GetWebRequest Exception: " + e.StackTrace);
            }
            return _Request;
        }

        /// <summary>
        /// The response, or for an HTTP error the response that the error carries, is kept for
        /// StatusCode.
        /// </summary>
        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            try
            {
                // The response is stored before being returned so StatusCode can read it once the
                // completion handler runs.
                return _Response = base.GetWebResponse(request, result);
            }
            catch (WebException e)
            {
                // e.Response is null when no HTTP response arrived (DNS failure, timeout), and
                // StatusCode then reports NotFound. Rethrowing keeps WebClient's own error
                // reporting.
                _Response = e.Response;
                throw;
            }
        }

        /// <summary>
        /// Accepts a certificate only when the SSL policy check found no errors; any other result
        /// is logged with the certificate subject and rejected.
        /// </summary>
        static bool ValidateRemoteCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors error)
        {
            bool result = false;
            if (error == System.Net.Security.SslPolicyErrors.None)
            {
                result = true;
            }
            else
            {
                System.Console.WriteLine("X509Certificate [{0}] Policy Error: '{1}'",
                    cert.Subject,
                    error.ToString());
                result = false;
            }
            return result;
        }
    }

    /// <summary>
    /// Event-driven front end for asynchronous requests. Callers subscribe to the events, send with
    /// SendRequestString or SendRequestByte, and match the returned WebClient against the conn
    /// argument of the event, or pass it to CancelSendRequest.
    /// </summary>
    public class WebReqCtrl
    {
        public delegate void DidReceivedStream(object sender, WebClient conn, Stream data);
        public delegate void DidReceivedString(object sender, WebClient conn, string data);
        public delegate void DidReceivedData(object sender, WebClient conn, byte[] data);
        /// <summary>
        /// code is the HTTP status from CustWebClient.StatusCode, or 404 when no HTTP response was
        /// kept.
        /// </summary>
        public delegate void DidFailWithError(object sender, WebClient conn, int code, string msg);

        /// <summary>
        /// In seconds, unlike CustWebClient's millisecond timeouts; CreateWebClient does the
        /// conversion.
        /// </summary>
        public const int DEF_TIMEOUT = 30; //30 sec
        public const int UNZIP_SIZE = 4096; //4 K
        /// <summary>
        /// Static, so one culture setting is shared by every instance and applied on each callback
        /// thread by UpdateThreadRegionSet.
        /// </summary>
        public static System.Globalization.CultureInfo RegionSet;

        public enum Method
        {
            GET,
            POST,
        }

        public event DidReceivedStream DidReceivedStreamDelegate;
        public event DidReceivedString DidReceivedStringDelegate;
        public event DidReceivedData DidReceivedDataDelegate;
        public event DidFailWithError DidFailWithErrorDelegate;

        string sProxyUserID;
        string sProxyUserPW;
        string sProxyDomain;
        string sProxyIP;
        int nProxyPort = 80;

        bool bEnableGZip;
        bool bKeepAlive;
        List<string> arrCookies = new List<string>();

        private int nTimeout = int.MinValue;
        /// <summary>
        /// Keyed by client; an entry means a gzip-enabled string request that travels the byte path
        /// and must be reported as a string. Removed on completion or in DestroyWebClient.
        /// </summary>
        private ConcurrentDictionary<WebClient, bool> dictReq = new ConcurrentDictionary<WebClient, bool>();

        /// <summary>
        /// A timeout of zero or less means DEF_TIMEOUT (30 seconds). With gzip on, string requests
        /// are sent as byte requests; with keepAlive on, every send goes through OpenReadAsync.
        /// </summary>
        public WebReqCtrl(int timeout = int.MinValue, bool gzip = false, bool keepAlive = false)
        {
            InitData();
            this.nTimeout = timeout > 0 ? timeout : DEF_TIMEOUT;
            this.bEnableGZip = gzip;
            this.bKeepAlive = keepAlive;
        }
        ~WebReqCtrl()
        {
            DeinitData();
        }
        /// <summary>
        /// Registered on every client only so the shared culture is applied on the progress thread;
        /// it reports nothing.
        /// </summary>
        protected virtual void WebClient_OnProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            UpdateThreadRegionSet();
        }

        /// <summary>
        /// WebClient completion events may run on a thread other than the sender's, which is why
        /// each handler starts by applying the shared culture.
        /// </summary>
        protected virtual void WebClient_OnGetStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            UpdateThreadRegionSet();
            WebClient client = sender as WebClient;
            if (client == null)
                return;
            bool Valid = false;
            string content = null;
            string errmsg = null;
            try
            {
                // Valid is assigned before Result is read, so it is already false if reading
                // Result throws for an errored or cancelled transfer.
                Valid = (e != null && !e.Cancelled && e.Error == null);
                content = (e != null ? e.Result : null);
                errmsg = (e != null && e.Error != null ? e.Error.Message : null);
            }
            catch (Exception ex)
            {
                // Reading Result after an error throws a TargetInvocationException that wraps that
                // error, so the wrapped exception's message is reported.
                errmsg = "Timeout? -" + ex.InnerException.Message;
            }
            ProcessRecvString(client, Valid, content, errmsg);
        }

        protected virtual void WebClient_OnGetDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            UpdateThreadRegionSet();
            WebClient client = sender as WebClient;
            if (client == null)
                return;
            bool Valid = false;
            byte[] content = null;
            string errmsg = null;
            try
            {
                Valid = (e != null && !e.Cancelled && e.Error == null);
                content = (e != null ? e.Result : null);
                errmsg = (e != null && e.Error != null ? e.Error.Message : null);
            }
            catch (Exception ex)
            {
                errmsg = "Timeout? -" + ex.InnerException.Message;
            }
            ProcessRecvByte(client, Valid, content, errmsg);
        }

        /// <summary>
        /// File transfers carry no content in their event arguments, so ProcessRecvByte gets null
        /// and, on success, raises DidReceivedData with null.
        /// </summary>
        protected virtual void WebClient_OnGetFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            UpdateThreadRegionSet();
            WebClient client = sender as WebClient;
            if (client == null)
                return;
            bool Valid = (e != null && !e.Cancelled && e.Error == null);
            string errmsg = (e != null && e.Error != null ? e.Error.Message : null);
            ProcessRecvByte(client, Valid, null, errmsg);
        }

        protected virtual void WebClient_OnPostStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            UpdateThreadRegionSet();
            WebClient client = sender as WebClient;
            if (client == null)
                return;
            bool Valid = false;
            string content = null;
            string errmsg = null;
            try
            {
                Valid = (e != null && !e.Cancelled && e.Error == null);
                content = (e != null ? e.Result : null);
                errmsg = (e != null && e.Error != null ? e.Error.Message : null);
            }
            catch (Exception ex)
            {
                errmsg = "Timeout? -" + ex.InnerException.Message;
            }
            ProcessRecvString(client, Valid, content, errmsg);
        }

        protected virtual void WebClient_OnPostDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            UpdateThreadRegionSet();
            WebClient client = sender as WebClient;
            if (client == null)
                return;
            bool Valid = false;
            byte[] content = null;
            string errmsg = null;
            try
            {
                Valid = (e != null && !e.Cancelled && e.Error == null);
                content = (e != null ? e.Result : null);
                errmsg = (e != null && e.Error != null ? e.Error.Message : null);
            }
            catch (Exception ex)
            {
                errmsg = "Timeout? -" + ex.InnerException.Message;
            }
            ProcessRecvByte(client, Valid, content, errmsg);
        }

        protected virtual void WebClient_OnPostFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            UpdateThreadRegionSet();
            WebClient client = sender as WebClient;
            if (client == null)
                return;
            bool Valid = (e != null && !e.Cancelled && e.Error == null);
            string errmsg = (e != null && e.Error != null ? e.Error.Message : null);
            ProcessRecvByte(client, Valid, null, errmsg);
        }

        /// <summary>
        /// Used only when keepAlive is on. The stream goes to DidReceivedStream untouched, with no
        /// gzip handling and no dictReq check, so gzip string requests made in this mode also
        /// arrive here.
        /// </summary>
        protected virtual void WebClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            UpdateThreadRegionSet();
            WebClient client = sender as WebClient;
            if (client == null)
                return;
            bool Valid = (e != null && !e.Cancelled && e.Error == null);
            string errmsg = (e != null && e.Error != null ? e.Error.Message : null);
            if (Valid)
                DidReceivedStreamDelegate?.Invoke(this, client, (e != null ? e.Result : null));
            else
                DidFailWithErrorDelegate?.Invoke(this, client, GetRecvCode(client), errmsg);
            // The client is disposed as soon as the event handlers return, so subscribers should
            // finish with conn before returning.
            DestroyWebClient(client);
        }

        /// <summary>
        /// Stored only; CreateWebClient reads these values for each new client, so a change affects
        /// requests sent afterwards, not ones already running.
        /// </summary>
        public void SetProxy(string ip, int port, string domain = null, string uid = null, string pw = null)
        {
            sProxyIP = ip;
            nProxyPort = port;
            sProxyDomain = domain;
            sProxyUserID = uid;
            sProxyUserPW = pw;
        }
        /// <summary>
        /// Replaces the whole list; null or empty clears it. The lock matches CreateWebClient,
        /// which can read the list from another thread.
        /// </summary>
        public void SetCookies(List<string> cookies)
        {
            lock (arrCookies)
            {
                arrCookies.Clear();
                if (cookies != null && cookies.Count > 0)
                {
                    arrCookies.AddRange(cookies);
                }
            }
        }

        /// <summary>
        /// Returns the client handle, or null when the URL is empty or not absolute or when
        /// starting the transfer threw.
        /// </summary>
        public WebClient SendRequestByte(string url, string param = null, Method method = Method.GET, int timeout = int.MinValue)
        {
            if (string.IsNullOrEmpty(url) || !Uri.IsWellFormedUriString(url, UriKind.Absolute))
                return null;
            string fullurl = string.Format("{0}{1}{2}", url, (param != null ? "?" : string.Empty), (param != null ? param : string.Empty));

            WebClient client = CreateWebClient(timeout);
            try
            {
                // keepAlive takes precedence over method: a POST in this mode is sent as a plain
                // OpenRead of fullurl.
                if (bKeepAlive)
                {
                    client.OpenReadCompleted += new OpenReadCompletedEventHandler(WebClient_OpenReadCompleted);
                    client.OpenReadAsync(new Uri(fullurl), client);
                }
                else
                {
                    if (method == Method.POST)
                    {
                        client.UploadDataCompleted += new UploadDataCompletedEventHandler(WebClient_OnPostDataCompleted);
                        client.Encoding = Encoding.UTF8;
                        client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        // The form body is param encoded as UTF-8 and sent as
                        // application/x-www-form-urlencoded.
                        client.UploadDataAsync(new Uri(url), "POST", client.Encoding.GetBytes(param), client);
                    }
                    else
                    {
                        client.DownloadDataCompleted += new DownloadDataCompletedEventHandler(WebClient_OnGetDataCompleted);
                        client.DownloadDataAsync(new Uri(fullurl), client);
                    }
                }
            }
            catch
            {
                // The client created above is returned as null here, and no event will be raised
                // for it.
                client = null;
            }
            return client;
        }

        /// <summary>
        /// Same contract as SendRequestByte, but success is reported through DidReceivedString.
        /// </summary>
        public WebClient SendRequestString(string url, string param = null, Method method = Method.GET, int timeout = int.MinValue)
        {
            if (string.IsNullOrEmpty(url) || !Uri.IsWellFormedUriString(url, UriKind.Absolute))
                return null;
            // With gzip the string download path cannot gunzip reliably, so the byte path is used
            // and the dictReq flag tells ProcessRecvByte to decode the bytes as UTF-8 and raise
            // the string event.
            if (bEnableGZip)
            {
                WebClient webclient = SendRequestByte(url, param, method, timeout);
                if (webclient != null)
                    dictReq.TryAdd(webclient, true);
                return webclient;
            }

            string fullurl = string.Format("{0}{1}{2}", url, (param != null ? "?" : string.Empty), (param != null ? param : string.Empty));
            WebClient client = CreateWebClient(timeout);
            try
            {
                if (method == Method.POST)
                {
                    client.UploadStringCompleted += new UploadStringCompletedEventHandler(WebClient_OnPostStringCompleted);
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    client.UploadStringAsync(new Uri(url), "POST", param, client);
                }
                else
                {
                    client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(WebClient_OnGetStringCompleted);
                    client.DownloadStringAsync(new Uri(fullurl), client);
                }
            }
            catch
            {
                client = null;
            }
            return client;
        }

        public void CancelSendRequest(WebClient client)
        {
            DestroyWebClient(client);
        }

        protected WebClient CreateWebClient(int timeout = int.MinValue)
        {
            // Seconds become milliseconds: timeout 10 gives 10000 ms; timeout 0 with the default
            // nTimeout 30 gives 30000 ms.
            CustWebClient client = new CustWebClient(((((timeout > 0) ? timeout : nTimeout) * 1000)), keepAlive: false);
            lock (arrCookies)
            {
                if (arrCookies.Count > 0)
                {
                    // The stored cookies share one Cookie header, separated by "; ". Added one by
                    // one, WebHeaderCollection would join them with commas.
                    client.Headers[HttpRequestHeader.Cookie] = string.Join("; ", arrCookies);
                }
            }
            if (bEnableGZip)
            {
                // Only gzip is decompressed (IsCompressed, DecompressToByte), so only gzip is asked for.
                client.Headers[HttpRequestHeader.AcceptEncoding] = "gzip";
            }

            // A proxy is set only when an IP is given and the port lies between 1 and 65534;
            // otherwise WebClient's default proxy handling stays.
            if (!string.IsNullOrEmpty(sProxyIP) && nProxyPort > 0 && nProxyPort < 65535)
            {
                string sProxyurl = string.Format("http://{0}:{1}", sProxyIP, nProxyPort);
                ICredentials cred = null;
                // Credentials are attached only when domain, user and password are all non-empty;
                // otherwise the proxy is used without credentials.
                if (!string.IsNullOrEmpty(sProxyDomain) && !string.IsNullOrEmpty(sProxyUserID) && !string.IsNullOrEmpty(sProxyUserPW))
                {
                    cred = new NetworkCredential(sProxyUserID, sProxyUserPW, sProxyDomain);
                }
                // The second argument makes local addresses bypass the proxy.
                client.Proxy = new WebProxy(sProxyurl, true, null, cred);
            }

            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClient_OnProgress);
            return client;
        }
        /// <summary>
        /// The completion handlers are removed before CancelAsync, so cancelling does not raise a
        /// second completion into the events. The client's dictReq entry goes too, whichever way
        /// it ends. Null is ignored.
        /// </summary>
        protected void DestroyWebClient(WebClient client)
        {
            if (client != null)
            {
                bool bIsResultStr;
                dictReq.TryRemove(client, out bIsResultStr);
                client.DownloadProgressChanged -= WebClient_OnProgress;
                if (bKeepAlive)
                {
                    client.OpenReadCompleted -= WebClient_OpenReadCompleted;
                }
                else
                {
                    client.UploadStringCompleted -= WebClient_OnPostStringCompleted;
                    client.UploadDataCompleted -= WebClient_OnPostDataCompleted;
                    client.UploadFileCompleted -= WebClient_OnPostFileCompleted;
                    client.DownloadDataCompleted -= WebClient_OnGetDataCompleted;
                    client.DownloadFileCompleted -= WebClient_OnGetFileCompleted;
                    client.DownloadStringCompleted -= WebClient_OnGetStringCompleted;
                }
                client.CancelAsync();
                client.Dispose();
                client = null;
            }
        }
        /// <summary>
        /// The string's characters are turned back into bytes with the given encoding (UTF-8 by
        /// default) before gunzipping; an empty or null string gives null.
        /// </summary>
        protected string DecompressToString(string data, Encoding encoding = null)
        {
            if (string.IsNullOrEmpty(data))
                return null;
            string result = null;
            using (var msData = new MemoryStream((encoding ?? Encoding.UTF8).GetBytes(data)))
            {
                result = DecompressToString(msData);
            }
            return result;
        }
        protected string DecompressToString(ref byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            string result = null;
            using (var msData = new MemoryStream(data))
            {
                result = DecompressToString(msData);
            }
            return result;
        }
        /// <summary>
        /// Returns null when the data is not valid gzip or reading fails, since every exception is
        /// caught. GZipStream disposes the passed stream when it is disposed.
        /// </summary>
        protected string DecompressToString(Stream data)
        {
            if (data == null)
                return null;
            string result = string.Empty;
            try
            {
                using (var gs = new GZipStream(data, CompressionMode.Decompress))
                {
                    using (var objReader = new StreamReader(gs))
                    {
                        result = objReader.ReadToEnd();
                    }
                    gs.Flush();
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }
        protected byte[] DecompressToByte(string data, Encoding encode = null)
        {
            if (string.IsNullOrEmpty(data))
                return null;
            byte[] result = null;
            using (var msData = new MemoryStream((encode ?? Encoding.UTF8).GetBytes(data)))
            {
                result = DecompressToByte(msData);
            }
            return result;
        }
        protected byte[] DecompressToByte(ref byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            byte[] result = null;
            using (var msData = new MemoryStream(data))
            {
                result = DecompressToByte(msData);
            }
            return result;
        }
        /// <summary>
        /// Decompresses in UNZIP_SIZE chunks: 10000 decompressed bytes are read as 4096, 4096 and
        /// 1808, and the next read of 0 ends the loop. Any failure returns null.
        /// </summary>
        protected byte[] DecompressToByte(Stream data)
        {
            if (data == null)
                return null;
            byte[] result = null;
            try
            {
                var buffer = new byte[UNZIP_SIZE];
                using (var gs = new GZipStream(data, CompressionMode.Decompress))
                {
                    using (MemoryStream objRaw = new MemoryStream())
                    {
                        var readSize = 0;
                        while ((readSize = gs.Read(buffer, 0, buffer.Length)) > 0) //Read unzip data
                        {
                            objRaw.Write(buffer, 0, readSize);
                        }
                        result = objRaw.ToArray();
                        objRaw.Flush();
                    }
                    gs.Flush();
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }

        private void InitData()
        {
        }
        private void DeinitData()
        {
        }

        /// <summary>
        /// Checks every response header value, not only Content-Encoding, for "gzip" in any letter
        /// case; the first match is enough.
        /// </summary>
        private bool IsCompressed(WebClient client)
        {
            if (client == null || client.ResponseHeaders == null)
                return false;
            bool bIsGZip = false;
            foreach (string key in client.ResponseHeaders.AllKeys)
            {
                string enc = client.ResponseHeaders[key];
                if (!string.IsNullOrEmpty(enc) && enc.ToUpper().Contains("GZIP"))
                {
                    bIsGZip = true;
                    break;
                }
            }
            return bIsGZip;
        }

        /// <summary>
        /// 404 is returned both for a real Not Found and when no HTTP response was recorded, so the
        /// two cannot be told apart from the code alone.
        /// </summary>
        private int GetRecvCode(WebClient client)
        {
            CustWebClient cli = client as CustWebClient;
            if (cli == null)
                return 404;
            return (int)cli.StatusCode;
        }

        /// <summary>
        /// Does nothing while RegionSet is null, leaving the callback thread's culture as it was.
        /// </summary>
        private void UpdateThreadRegionSet()
        {
            if (RegionSet!=null)
            {
                Thread.CurrentThread.CurrentCulture = RegionSet;
                Thread.CurrentThread.CurrentUICulture = RegionSet;
            }
        }

        /// <summary>
        /// A failed decompression does not raise the failure event: DidReceivedString is raised
        /// with null.
        /// </summary>
        private void ProcessRecvString(WebClient client, bool status, string content, string errMsg = null)
        {
            if (client == null)
                return;
            string outstr = null;
            if (status)
            {
                try {
                    // A compressed string result is turned back into bytes with ASCII before
                    // gunzipping; an uncompressed one is passed on as received.
                    outstr = content != null ? (IsCompressed(client) ? DecompressToString(content, Encoding.ASCII) : content) : null;
                }
                catch {
                    outstr = null;
                }
                
                DidReceivedStringDelegate?.Invoke(this, client, outstr);
            }
            else
                DidFailWithErrorDelegate?.Invoke(this, client, GetRecvCode(client), errMsg);
            // Runs on both success and failure, so each completed request gives exactly one event
            // and then disposes its client.
            DestroyWebClient(client);
        }
        private void ProcessRecvByte(WebClient client, bool status, byte[] content, string errMsg = null)
        {
            if (client == null)
                return;
            byte[] output;
            if (status)
            {
                try
                {
                    output = (content != null) ? (IsCompressed(client) ? DecompressToByte(ref content) : content) : null;
                }
                catch {
                    output = null;
                }
                bool bIsResultStr;
                // TryRemove both reads and clears the flag, so the entry is gone before the event
                // fires; a missing entry means a plain byte request.
                if (dictReq.TryRemove(client, out bIsResultStr) && bIsResultStr)
                {
                    // The (possibly gunzipped) bytes are decoded as UTF-8 whatever charset the
                    // response declared.
                    string result = output != null ? Encoding.UTF8.GetString(output) : null;                    
                    DidReceivedStringDelegate?.Invoke(this, client, result);
                }
                else
                    DidReceivedDataDelegate?.Invoke(this, client, output);
            }
            else
                DidFailWithErrorDelegate?.Invoke(this, client, GetRecvCode(client), errMsg);
            DestroyWebClient(client);
        }
    }
}
