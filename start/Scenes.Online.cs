using Firesplash.UnityAssets.SocketIO;
using UnityEngine;
using VRacer.Server;

namespace VRacerStart
{
    /// <summary>
    /// The online server types' node server, which the boot scene holds for them: NodeServerManager2
    /// (Cloud Code, answered by its stand-in on this machine), or with --node socketio NodeServerManager
    /// with its socket.io communicator (at the build settings' host and port, this machine). The
    /// local server type has none: ServerManager adds the dummy node server, as offline.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>The online node server is NodeServerManager (socket.io) instead of NodeServerManager2 (Cloud Code).</summary>
        public static bool SocketIO;

        private static void BuildNodeServer(BuildSettingsData settings)
        {
            if (settings.target.type == ServerType.Local)
            {
                return;
            }
            GameObject go = New("NodeServer");
            if (SocketIO)
            {
                SocketIOCommunicator sioCom = Add<SocketIOCommunicator>(go);
                Add<NodeServerManager>(go, n => n.sioCom = sioCom);
            }
            else
            {
                Add<NodeServerManager2>(go);
            }
        }
    }
}
