/*
 * Singleton that streams a telemetry string over UDP when a JSON config file exists. Awake first
 * tries the path with $data swapped for $appPersistentData, then the path as written. It
 * deserializes the config and opens the sender, and disables itself when no file is found or
 * loading throws. Other code writes dataToSend. FixedUpdate sends it only once the refresh
 * interval has passed and the string has changed. OnDisable sends "EXT" before disposing the
 * sender.
 */
using System;
using System.IO;
using Meltetor.VR;
using Newtonsoft.Json;
using Telemetry;
using UnityEngine;

/// <summary>
/// Installation file can be added to Appdata/..
/// and provide your configuration.
/// </summary>
public class HSimRacing : JMonoSingleton<HSimRacing>
{
    public string configPath = "$appData/../hsimracing.cfg";

    public string dataToSend;
    string _previousData;

    TelemetryConfig _config;
    
    UDPSender _udp;

    float _deltaTime;
    DateTime _lastSend;

    /// <summary>
    /// True when a config loaded, independent of the component's own enabled flag.
    /// </summary>
    public bool Enabled => _config != null;
    public TelemetryConfig Config => _config;

    protected override void Awake()
    {
        base.Awake();

        string p = AssetLocator.ResolvePath(configPath.Replace("$data", "$appPersistentData"), false);
        if (!File.Exists(p)) { p = AssetLocator.ResolvePath(configPath, false); }
        if (File.Exists(p))
        {
            configPath = p;
            try
            {
                _config = JsonConvert.DeserializeObject<TelemetryConfig>(File.ReadAllText(configPath));
                _udp = new UDPSender(_config.ip, _config.port);
                
                dataToSend = "";
                _lastSend = DateTime.Now;
                // Interval in milliseconds: a refreshRate of 20 gives 1000 / 20 = 50 ms between
                // sends.
                _deltaTime = 1000.0f / _config.refreshRate;
                
                Debug.Log("Launching HSimRacing");
            }
            catch (Exception ex)
            {
                Debug.LogError($"Telemetry init failed: {ex.Message}");
                enabled = false;
            }
        }
        else
        {
            enabled = false;
        }
    }

    void FixedUpdate()
    {
        // An unchanged string is not resent even after the interval, so a steady value goes out
        // once.
        if ((DateTime.Now.Subtract(_lastSend)).TotalMilliseconds >= _deltaTime && dataToSend != _previousData)
        {
            _previousData = dataToSend;
            _lastSend = DateTime.Now;
            _udp.Send(dataToSend);
        }
    }

    protected override void OnDisable()
    {
        if (_udp != null)
        {
            dataToSend = "EXT";
            _udp.Send(dataToSend);
            _udp.Dispose();
        }

        _udp = null;
        _previousData = null;
    }
}
