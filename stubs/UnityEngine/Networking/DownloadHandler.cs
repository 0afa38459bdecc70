// Stand-in for UnityEngine.Networking's download and upload handlers (Unity engine), written for
// this project: they hold what was received or is to be sent.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        internal bool m_Done;
        internal string m_Error;

        /// <summary>Called on the main thread with the whole body once the request has ended.</summary>
        internal virtual void Receive(byte[] data, string contentType)
        {
            m_Data = data;
            m_Done = true;
        }

        /// <summary>Whether the body is written somewhere other than memory (then data stays null).</summary>
        internal virtual string FilePath { get { return null; } }

        public bool isDone { get { return m_Done; } }

        public string error { get { return m_Error; } }

        public virtual byte[] data { get { return m_Data; } }

        public virtual string text { get { return m_Data == null ? null : WebRequests.Text(m_Data); } }

        public virtual void Dispose() { m_Data = null; }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }

        public static string GetContent(UnityWebRequest www) { return www.downloadHandler == null ? null : www.downloadHandler.text; }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private readonly bool m_Readable;
        private Texture2D m_Texture;

        public DownloadHandlerTexture() : this(true) { }

        public DownloadHandlerTexture(bool readable) { m_Readable = readable; }

        internal override void Receive(byte[] data, string contentType)
        {
            base.Receive(data, contentType);
            m_Texture = new Texture2D(2, 2);
            if (data != null && !m_Texture.LoadImage(data, !m_Readable)) m_Error = "Failed to decode the image";
        }

        public Texture2D texture { get { return m_Texture; } }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            DownloadHandlerTexture h = www.downloadHandler as DownloadHandlerTexture;
            return h == null ? null : h.texture;
        }
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string m_Path;

        public DownloadHandlerFile(string path) { m_Path = path; }

        public DownloadHandlerFile(string path, bool append) { m_Path = path; }

        public bool removeFileOnAbort { get; set; }

        internal override string FilePath { get { return m_Path; } }

        public override byte[] data { get { throw new NotSupportedException("Raw data access is not supported"); } }

        public override string text { get { throw new NotSupportedException("String access is not supported"); } }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data { get { return m_Data; } }

        public string contentType { get; set; }

        public float progress { get; internal set; }

        public void Dispose() { m_Data = null; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_Data = data;
            contentType = "application/octet-stream";
        }
    }

    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) { return true; }

        public void Dispose() { }
    }

    internal static class FormText
    {
        internal static byte[] Bytes(string s) { return s == null ? null : Encoding.UTF8.GetBytes(s); }
    }
}
