// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation (Unity
// engine), written for this project: SendWebRequest runs the request on a background task
// (HttpClient for http/https, the file system for file:// URLs and plain paths); the operation is
// finished in the frame loop, so completed callbacks and coroutines resume on the main thread.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        private readonly List<KeyValuePair<string, string>> m_RequestHeaders = new List<KeyValuePair<string, string>>();
        private Dictionary<string, string> m_ResponseHeaders;
        private WebRequestJob m_Job;
        private UnityWebRequestAsyncOperation m_Operation;
        private string m_Url;
        private string m_Method = kHttpVerbGET;
        private bool m_Done;
        private bool m_Disposed;

        public UnityWebRequest() { }

        public UnityWebRequest(string url) { m_Url = url; }

        public UnityWebRequest(Uri uri) { m_Url = uri == null ? null : uri.OriginalString; }

        public UnityWebRequest(string url, string method)
        {
            m_Url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        // ---- the common requests ----

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }

        public static UnityWebRequest Get(Uri uri) { return Get(uri.OriginalString); }

        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }

        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, FormText.Bytes(bodyData)); }

        /// <summary>postData is sent url-encoded, as a form.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            UploadHandlerRaw up = new UploadHandlerRaw(string.IsNullOrEmpty(postData) ? null : FormText.Bytes(WebRequests.Escape(postData)));
            up.contentType = "application/x-www-form-urlencoded";
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            UploadHandlerRaw up = new UploadHandlerRaw(FormText.Bytes(postData));
            up.contentType = contentType;
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                byte[] body = formData.data;
                UploadHandlerRaw up = new UploadHandlerRaw(body.Length == 0 ? null : body);
                up.contentType = formData.headers["Content-Type"];
                r.uploadHandler = up;
            }
            return r;
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            WWWForm form = new WWWForm();
            if (formFields != null)
            {
                foreach (KeyValuePair<string, string> f in formFields) form.AddField(f.Key, f.Value);
            }
            return Post(uri, form);
        }

        public static string EscapeURL(string s) { return WebRequests.Escape(s); }

        public static string UnEscapeURL(string s) { return WebRequests.Unescape(s); }

        // ---- settings ----

        public string url
        {
            get { return m_Url; }
            set
            {
                CheckModifiable();
                m_Url = value;
            }
        }

        public Uri uri
        {
            get { return new Uri(m_Url, UriKind.RelativeOrAbsolute); }
            set { url = value == null ? null : value.OriginalString; }
        }

        public string method
        {
            get { return m_Method; }
            set
            {
                CheckModifiable();
                if (string.IsNullOrEmpty(value)) throw new ArgumentException("Cannot set a UnityWebRequest's method to an empty or null string");
                m_Method = value.ToUpperInvariant();
            }
        }

        /// <summary>Seconds; 0 for none.</summary>
        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public CertificateHandler certificateHandler { get; set; }

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public bool disposeCertificateHandlerOnDispose { get; set; } = true;

        public int redirectLimit { get; set; } = 32;

        public bool useHttpContinue { get; set; } = true;

        public bool chunkedTransfer { get; set; }

        public bool isModifiable { get { return m_Job == null; } }

        private void CheckModifiable()
        {
            if (m_Job != null) throw new InvalidOperationException("UnityWebRequest has already been sent and its properties cannot be changed");
        }

        public void SetRequestHeader(string name, string value)
        {
            CheckModifiable();
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with a null or empty name");
            m_RequestHeaders.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            m_RequestHeaders.Add(new KeyValuePair<string, string>(name, value));
        }

        public string GetRequestHeader(string name)
        {
            foreach (KeyValuePair<string, string> h in m_RequestHeaders)
            {
                if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)) return h.Value;
            }
            return null;
        }

        // ---- sending ----

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Disposed) throw new ObjectDisposedException("UnityWebRequest");
            if (m_Job != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            WebRequestJob job = new WebRequestJob { url = m_Url, method = m_Method, timeout = timeout };
            string type = null;
            if (uploadHandler != null && uploadHandler.data != null)
            {
                job.body = uploadHandler.data;
                type = uploadHandler.contentType;
            }
            foreach (KeyValuePair<string, string> h in m_RequestHeaders)
            {
                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) type = h.Value;
                else job.headers.Add(h);
            }
            job.contentType = type;
            if (downloadHandler != null) job.downloadPath = downloadHandler.FilePath;
            m_Job = job;
            WebRequests.Start(job, Finish);
            return m_Operation;
        }

        [Obsolete("Use SendWebRequest.")]
        public AsyncOperation Send() { return SendWebRequest(); }

        /// <summary>On the main thread, once the request has ended.</summary>
        private void Finish(WebRequestJob job)
        {
            m_ResponseHeaders = new Dictionary<string, string>(job.responseHeaders, StringComparer.OrdinalIgnoreCase);
            if (job.connectionError == null && downloadHandler != null && job.method != kHttpVerbHEAD)
            {
                string type;
                m_ResponseHeaders.TryGetValue("Content-Type", out type);
                downloadHandler.Receive(job.data ?? new byte[0], type);
            }
            m_Done = true;
            m_Operation.Finish();
        }

        public void Abort()
        {
            if (m_Job != null && !m_Done) m_Job.Abort();
        }

        // ---- the outcome ----

        public bool isDone { get { return m_Done; } }

        public Result result
        {
            get
            {
                if (!m_Done) return Result.InProgress;
                if (m_Job.connectionError != null) return Result.ConnectionError;
                if (m_Job.responseCode >= 400) return Result.ProtocolError;
                if (downloadHandler != null && downloadHandler.error != null) return Result.DataProcessingError;
                return Result.Success;
            }
        }

        [Obsolete("Use result.")]
        public bool isNetworkError { get { return result == Result.ConnectionError; } }

        [Obsolete("Use result.")]
        public bool isHttpError { get { return result == Result.ProtocolError; } }

        /// <summary>Null on success; what went wrong, or "HTTP/1.1 404 Not Found" for an http error.</summary>
        public string error
        {
            get
            {
                switch (result)
                {
                    case Result.ConnectionError: return m_Job.connectionError;
                    case Result.ProtocolError: return "HTTP/1.1 " + m_Job.status;
                    case Result.DataProcessingError: return downloadHandler.error;
                    default: return null;
                }
            }
        }

        /// <summary>The http status (200 for a local file read); 0 when no response came.</summary>
        public long responseCode { get { return m_Done && m_Job.connectionError == null ? m_Job.responseCode : 0; } }

        public float downloadProgress { get { return m_Job == null ? -1f : m_Done ? 1f : 0f; } }

        public float uploadProgress { get { return m_Job == null ? -1f : m_Done ? 1f : 0f; } }

        public ulong downloadedBytes { get { return m_Done ? (ulong)m_Job.bytesReceived : 0; } }

        public ulong uploadedBytes { get { return m_Done ? (ulong)m_Job.bytesSent : 0; } }

        public string GetResponseHeader(string name)
        {
            string v;
            return m_ResponseHeaders != null && name != null && m_ResponseHeaders.TryGetValue(name, out v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return m_ResponseHeaders == null ? null : new Dictionary<string, string>(m_ResponseHeaders, StringComparer.OrdinalIgnoreCase);
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
            if (disposeCertificateHandlerOnDispose && certificateHandler != null) certificateHandler.Dispose();
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }

        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }
    }
}
