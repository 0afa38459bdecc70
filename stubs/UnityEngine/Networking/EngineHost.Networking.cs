// The host's part of the networking stand-ins, written for this project and called only by start/
// and the tests: which hosts web requests may reach, waiting for requests in flight, asset bundles.
using System;
using System.Net;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Says whether WWW and UnityWebRequest may contact a host; a request to any other fails as
        /// with no network ("Cannot resolve destination host"). Unset: loopback hosts only.</summary>
        public static Func<Uri, bool> NetworkFilter { get; set; }

        internal static bool MayContact(Uri uri)
        {
            Func<Uri, bool> filter = NetworkFilter;
            if (filter != null) return filter(uri);
            if (uri.IsLoopback) return true;
            IPAddress address;
            return IPAddress.TryParse(uri.DnsSafeHost, out address) && IPAddress.IsLoopback(address);
        }

        /// <summary>Blocks until the web requests in flight have their answer (the next frame then finishes them); false on timeout.</summary>
        public static bool WaitForWebRequests(float seconds)
        {
            return Networking.WebRequests.WaitAll(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>Makes a bundle file name (as the end of a path or URL) load as a bundle of these assets.</summary>
        public static void RegisterAssetBundle(string fileName, params Object[] assets) { AssetBundle.Register(fileName, assets); }

        /// <summary>Web requests started and not finished yet by a frame.</summary>
        public static int PendingWebRequests { get { return Networking.WebRequests.PendingCount; } }
    }
}
