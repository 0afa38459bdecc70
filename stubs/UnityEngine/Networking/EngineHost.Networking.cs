// The host's part of the networking stand-ins, written for this project: which hosts web requests
// may reach, and waiting for the requests in flight (called only by start/ and the tests).
using System;
using System.Net;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Whether WWW and UnityWebRequest may contact a host: loopback hosts only; a request to any
        /// other fails as with no network ("Cannot resolve destination host").</summary>
        internal static bool MayContact(Uri uri)
        {
            if (uri.IsLoopback) return true;
            IPAddress address;
            return IPAddress.TryParse(uri.DnsSafeHost, out address) && IPAddress.IsLoopback(address);
        }

        /// <summary>Blocks until the web requests in flight have their answer (the next frame then finishes them); false on timeout.</summary>
        public static bool WaitForWebRequests(float seconds)
        {
            return Networking.WebRequests.WaitAll(TimeSpan.FromSeconds(seconds));
        }
    }
}
