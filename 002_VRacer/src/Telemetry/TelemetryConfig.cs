using System;

namespace Telemetry
{
    /// <summary>
    /// Where and how often telemetry is sent: read from a JSON config file.
    /// </summary>
    [Serializable]
    public class TelemetryConfig
    {
        public string ip;
        public int port;
        /// <summary>
        /// Sends per second.
        /// </summary>
        public float refreshRate = 20f;
    }
}
