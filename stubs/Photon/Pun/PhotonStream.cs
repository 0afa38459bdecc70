// Stand-in for Photon.Pun.PhotonStream (Photon PUN 2, by Exit Games), written for this project: the
// values an observed component writes with SendNext and reads back, in the same order, with
// ReceiveNext.
using System.Collections.Generic;

namespace Photon.Pun
{
    public class PhotonStream
    {
        private readonly List<object> m_Data;
        private int m_ReadIndex;

        internal PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            m_Data = incomingData != null ? new List<object>(incomingData) : new List<object>();
        }

        public bool IsWriting { get; private set; }

        public void SendNext(object obj)
        {
            if (!IsWriting)
            {
                UnityEngine.Debug.LogError("Error: you cannot write/send to a stream that is in read mode!");
                return;
            }
            m_Data.Add(obj);
        }

        public object ReceiveNext()
        {
            if (IsWriting)
            {
                UnityEngine.Debug.LogError("Error: you cannot read this stream that you are writing!");
                return null;
            }
            object result = m_ReadIndex < m_Data.Count ? m_Data[m_ReadIndex] : null;
            m_ReadIndex++;
            return result;
        }
    }
}
