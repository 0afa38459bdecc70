// Stand-in for UnityEngine.WWW (Unity engine), written for this project: the download starts at
// once on a background task (HttpClient for http/https, the file system for file:// URLs and
// plain paths) and isDone turns true in the frame loop once it has ended; a coroutine can yield it.
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly string m_Url;
        private readonly WebRequestJob m_Job;
        private bool m_Done;
        private string m_Error;
        private byte[] m_Bytes;
        private Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Texture2D m_Texture;
        private AssetBundle m_Bundle;
        private bool m_BundleLoaded;
        private bool m_Disposed;

        public WWW(string url) : this(url, null, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers, null) { }

        public WWW(string url, byte[] postData) : this(url, postData, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, null) { }

        private WWW(string url, byte[] postData, Dictionary<string, string> headers, object unused)
        {
            m_Url = url;
            m_Job = new WebRequestJob { url = url, method = postData == null ? "GET" : "POST", body = postData };
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) m_Job.contentType = h.Value;
                    else m_Job.headers.Add(h);
                }
            }
            if (postData != null && m_Job.contentType == null) m_Job.contentType = "application/x-www-form-urlencoded";
            WebRequests.Start(m_Job, Finish);
        }

        /// <summary>On the main thread, once the download has ended.</summary>
        private void Finish(WebRequestJob job)
        {
            if (m_Disposed) return;
            if (job.connectionError != null)
            {
                m_Error = job.connectionError;
            }
            else
            {
                m_Error = job.status;
                m_Bytes = job.data ?? new byte[0];
                foreach (KeyValuePair<string, string> h in job.responseHeaders) m_Headers[h.Key.ToUpperInvariant()] = h.Value;
                m_Headers["STATUS"] = "HTTP/1.1 " + job.responseCode + (job.status != null ? job.status.Substring(job.status.IndexOf(' ')) : " OK");
            }
            m_Done = true;
        }

        public override bool keepWaiting { get { return !m_Done; } }

        public string url { get { return m_Url; } }

        public bool isDone { get { return m_Done; } }

        public float progress { get { return m_Done ? 1f : 0f; } }

        public float uploadProgress { get { return m_Done || m_Job.body == null ? 1f : 0f; } }

        public int bytesDownloaded { get { return m_Bytes == null ? 0 : m_Bytes.Length; } }

        /// <summary>Null unless the download failed (then what went wrong, or the http status as "404 Not Found").</summary>
        public string error { get { return m_Error; } }

        public byte[] bytes { get { return m_Bytes ?? new byte[0]; } }

        public string text { get { return WebRequests.Text(m_Bytes); } }

        public Dictionary<string, string> responseHeaders
        {
            get { return new Dictionary<string, string>(m_Headers, StringComparer.OrdinalIgnoreCase); }
        }

        /// <summary>A new texture from the downloaded image (the same one each time).</summary>
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null)
                {
                    m_Texture = new Texture2D(2, 2);
                    m_Texture.name = m_Url;
                    if (m_Bytes != null) m_Texture.LoadImage(m_Bytes);
                }
                return m_Texture;
            }
        }

        public Texture2D textureNonReadable { get { return texture; } }

        /// <summary>Replaces the texture's size and pixels with the downloaded image.</summary>
        public void LoadImageIntoTexture(Texture2D texture)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            if (m_Bytes != null) texture.LoadImage(m_Bytes);
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (!m_BundleLoaded && m_Done && m_Error == null)
                {
                    m_BundleLoaded = true;
                    m_Bundle = AssetBundle.Open(m_Url);
                }
                return m_Bundle;
            }
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            if (!m_Done) m_Job.Abort();
        }

        public static string EscapeURL(string s) { return WebRequests.Escape(s); }

        public static string UnEscapeURL(string s) { return WebRequests.Unescape(s); }
    }
}
