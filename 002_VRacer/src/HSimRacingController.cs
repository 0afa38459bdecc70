/*
 * Each frame, feeds the vehicle's rounded speed to the HSimRacing singleton as a three-digit
 * string, or "000" when gears are off or time is paused. In the editor it can also open a UDP
 * receiver on the configured ip and port and keep the last message it got for inspection.
 */
using Telemetry;
using UnityEngine;


public class HSimRacingController : JMonoBehaviour
{
    UDPReceiver _receiver;

    public bool useUdpReceiver = true;
    [SerializeField] string _sending;
    [SerializeField] string _last;
    Gears _gears;

    private void Start()
    {
        if (!HSimRacing.Exists)
        {
            JLog("No support for HSimRacing");
            // Disabling here does not stop the rest of Start from running.
            enabled = false;
        }

        _gears = GetComponent<Gears>();

        if (Application.isEditor && useUdpReceiver && HSimRacing.Exists && HSimRacing.Instance.Enabled)
        {
            _receiver = new UDPReceiver(HSimRacing.Instance.Config.ip, HSimRacing.Instance.Config.port);
        }
    }

    protected void OnDestroy()
    {
        if (_receiver != null)
        {
            _receiver.Dispose();
        }

        _receiver = null;
    }

    private void Update()
    {
        if (HSimRacing.Instance.enabled)
        {
            // "D3" zero-pads to three digits: a speed of 7.6 rounds to 8 and is sent as "008".
            _sending = _gears.enabled && Time.timeScale > 0 ? Mathf.RoundToInt(_gears.CurrentSpeed).ToString("D3") : "000";
            HSimRacing.Instance.dataToSend = _sending;
        }
        else
        {
            // Once the sender is disabled, this controller stops updating too.
            enabled = false;
        }

        ReadData();
    }

    void ReadData()
    {
        if (_receiver != null)
        {
            _last = _receiver.LastMessage;
        }
    }
}
