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
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Unity's enum also has DataProcessingError, which this stub never reports.
        /// </summary>
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3
        }

        /// <summary>
        /// These verb constants are private here; Unity exposes them as public fields of
        /// UnityWebRequest.
        /// </summary>
        private const string kHttpVerbGET = "GET";
        private const string kHttpVerbHEAD = "HEAD";
        private const string kHttpVerbPOST = "POST";
        private const string kHttpVerbPUT = "PUT";

        private readonly List<KeyValuePair<string, string>> m_RequestHeaders = new List<KeyValuePair<string, string>>();
        private WebRequestJob m_Job;
        private UnityWebRequestAsyncOperation m_Operation;
        private string m_Url;
        private string m_Method = kHttpVerbGET;
        private bool m_Done;
        private bool m_Disposed;

        private UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            m_Url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        // ---- the common requests ----

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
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

        // ---- settings ----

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

        public DownloadHandler downloadHandler { get; set; }

        /// <summary>
        /// Internal here; uploadHandler is public in Unity.
        /// </summary>
        internal UploadHandler uploadHandler { get; set; }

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

        // ---- sending ----

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Disposed) throw new ObjectDisposedException("UnityWebRequest");
            if (m_Job != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            m_Operation = new UnityWebRequestAsyncOperation();
            WebRequestJob job = new WebRequestJob { url = m_Url, method = m_Method };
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
            m_Job = job;
            WebRequests.Start(job, Finish);
            return m_Operation;
        }

        /// <summary>On the main thread, once the request has ended.</summary>
        private void Finish(WebRequestJob job)
        {
            if (job.connectionError == null && downloadHandler != null && job.method != kHttpVerbHEAD)
            {
                downloadHandler.Receive(job.data ?? new byte[0]);
            }
            m_Done = true;
            m_Operation.Finish();
        }

        /// <summary>
        /// Private here, while Unity's Abort is public. It only stops a job that was sent and has
        /// not finished yet.
        /// </summary>
        private void Abort()
        {
            if (m_Job != null && !m_Done) m_Job.Abort();
        }

        // ---- the outcome ----

        public Result result
        {
            get
            {
                if (!m_Done) return Result.InProgress;
                if (m_Job.connectionError != null) return Result.ConnectionError;
                if (m_Job.responseCode >= 400) return Result.ProtocolError;
                return Result.Success;
            }
        }

        /// <summary>Null on success; what went wrong, or "HTTP/1.1 404 Not Found" for an http error.</summary>
        public string error
        {
            get
            {
                switch (result)
                {
                    case Result.ConnectionError: return m_Job.connectionError;
                    case Result.ProtocolError: return "HTTP/1.1 " + m_Job.status;
                    default: return null;
                }
            }
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            Abort();
            if (downloadHandler != null) downloadHandler.Dispose();
            if (uploadHandler != null) uploadHandler.Dispose();
        }
    }
}
