// Stand-in for UnityEngine.Networking's download and upload handlers (Unity engine), written for
// this project: they hold what was received or is to be sent.
namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] m_Data;

        /// <summary>Called on the main thread with the whole body once the request has ended.</summary>
        internal void Receive(byte[] data)
        {
            m_Data = data;
        }

        public string text { get { return m_Data == null ? null : WebRequests.Text(m_Data); } }

        internal void Dispose() { m_Data = null; }
    }

    internal sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    internal class UploadHandler
    {
        internal byte[] m_Data;

        public byte[] data { get { return m_Data; } }

        public string contentType { get; set; }

        public void Dispose() { m_Data = null; }
    }

    internal sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_Data = data;
            contentType = "application/octet-stream";
        }
    }
}
