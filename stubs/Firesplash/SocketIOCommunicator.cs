// Stand-in for Firesplash.UnityAssets.SocketIO.SocketIOCommunicator (Firesplash "SocketIO for
// Unity"), written for this project: the component holding the socket.io instance for
// socketIOAddress ("host:port"); it runs the instance's handlers in Update and closes it when
// destroyed. See SocketIOInstance.
using UnityEngine;

namespace Firesplash.UnityAssets.SocketIO
{
    public class SocketIOCommunicator : MonoBehaviour
    {
        public string socketIOAddress = "localhost:3000";

        private SocketIOInstance m_Instance;

        public SocketIOInstance Instance
        {
            get
            {
                if (m_Instance == null) m_Instance = new SocketIOInstance(this);
                return m_Instance;
            }
        }

        private void Update()
        {
            if (m_Instance != null) m_Instance.DispatchQueue();
        }

        private void OnDestroy()
        {
            if (m_Instance != null) m_Instance.Close();
        }
    }
}
