using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Telemetry
{
    /// <summary>
    /// Sends the bike's telemetry frame over UDP as JSON, at the config's rate, to the host and port
    /// of its config file; without a readable config file it stays off. refreshMethod fills the frame
    /// before each send; the frame's event flags are cleared once sent.
    /// </summary>
    public class TelemetryManager : JMonoSingleton<TelemetryManager>
    {
        public string configPath = "$appData/../telemetry.cfg";

        public TelemetryData dataToSend;
        public Action refreshMethod;

        private TelemetryConfig _config;
        private UDPSender _udp;
        private float _nextSend;

        protected override void Awake()
        {
            base.Awake();
            string p = AssetLocator.ResolvePath(configPath, false);
            if (!File.Exists(p))
            {
                enabled = false;
                return;
            }
            try
            {
                _config = JsonConvert.DeserializeObject<TelemetryConfig>(File.ReadAllText(p));
                _udp = new UDPSender(_config.ip, _config.port);
            }
            catch (Exception ex)
            {
                JLogError("Telemetry init failed: " + ex.Message);
                enabled = false;
            }
        }

        private void FixedUpdate()
        {
            if (_udp == null || dataToSend == null || Time.unscaledTime < _nextSend)
            {
                return;
            }
            _nextSend = Time.unscaledTime + 1f / Mathf.Max(1f, _config.refreshRate);
            refreshMethod?.Invoke();
            Send();
        }

        public void SendPaused()
        {
            if (_udp == null || dataToSend == null)
            {
                return;
            }
            dataToSend.paused = true;
            Send();
        }

        private void Send()
        {
            _udp.Send(JsonUtility.ToJson(dataToSend));
            dataToSend.ClearEvents();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _udp?.Dispose();
            _udp = null;
        }
    }
}
