// Stand-in for Photon.Pun.PhotonMessageInfo (Photon PUN 2, by Exit Games), written for this project:
// plain, who sent a message and at what server time.
using Photon.Realtime;

namespace Photon.Pun
{
    public struct PhotonMessageInfo
    {
        public readonly Player Sender;
        private readonly int m_Timestamp;

        internal PhotonMessageInfo(Player player, int timestamp)
        {
            Sender = player;
            m_Timestamp = timestamp;
        }

        public int SentServerTimestamp { get { return m_Timestamp; } }
    }
}
