// Stand-in for UnityEngine.WWW (Unity engine), written for this project: the download starts at
// once on a background task (HttpClient for http/https, the file system for file:// URLs and
// plain paths) and isDone turns true in the frame loop once it has ended; a coroutine can yield it.
using System;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        private readonly string m_Url;
        private readonly WebRequestJob m_Job;
        private bool m_Done;
        private string m_Error;
        private byte[] m_Bytes;
        private bool m_Disposed;

        public WWW(string url)
        {
            m_Url = url;
            m_Job = new WebRequestJob { url = url, method = "GET" };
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
            }
            m_Done = true;
        }

        public override bool keepWaiting { get { return !m_Done; } }

        public string url { get { return m_Url; } }

        public bool isDone { get { return m_Done; } }

        /// <summary>Null unless the download failed (then what went wrong, or the http status as "404 Not Found").</summary>
        public string error { get { return m_Error; } }

        public byte[] bytes { get { return m_Bytes ?? new byte[0]; } }

        public string text { get { return WebRequests.Text(m_Bytes); } }

        /// <summary>Replaces the texture's size and pixels with the downloaded image.</summary>
        public void LoadImageIntoTexture(Texture2D texture)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            if (m_Bytes != null) texture.LoadImage(m_Bytes);
        }

        /// <summary>No bundle files can be read here: null, as for data that is no bundle.</summary>
        public AssetBundle assetBundle { get { return null; } }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            if (!m_Done) m_Job.Abort();
        }
    }
}
