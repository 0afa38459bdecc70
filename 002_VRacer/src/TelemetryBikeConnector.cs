/*
 * Fills one TelemetryData object for the telemetry managers that exist. Start resolves the bike
 * references, hands the same data object and the Refresh method to each manager, and subscribes to
 * game events that only set flags to true. The managers then call Refresh, which writes the
 * continuous values: rotation, speed, pause state, track contact, gear and rpm.
 */
using UnityEngine;

public class TelemetryBikeConnector : MonoBehaviour {

    [SerializeField] private Telemetry.TelemetryData _data;

    [SerializeField] private Gears _gears;
    [SerializeField] private BikeEngine _bike;
    [SerializeField] private BikeAccelerationPitch _bikePitch;
    [SerializeField] private BikeFloorCollision _bikeFloor;
    [SerializeField] private InGamePauseController _pause;

    // Use this for initialization
    public void Start() {

        // instance telemetry data
        _data = new Telemetry.TelemetryData();

        // get missing elements
        if (_bike == null) {
            // _bike must be resolved here, because the following lines and every Refresh
            // dereference it.
            _bike = Globals.MainBike;
        }

        if (_bikeFloor == null) {
            _bikeFloor = _bike.GetComponent<BikeFloorCollision>();
        }

        if (_gears == null) {
            _gears = _bike.Gears;
        }

        // register in manager
        
        if (Telemetry.TelemetryManager.Exists) {
            // Both managers receive the same _data instance and the same Refresh callback.
            Telemetry.TelemetryManager.Instance.dataToSend = _data;
            Telemetry.TelemetryManager.Instance.refreshMethod = Refresh;
        }

        // start events registering

        _bike.OnEngineStart += () => _data.startEngine = true;
        _bike.OnEngineStop += () => _data.stopEngine = true;
        PickupManager.Instance.OnPlayerCollectPickup += () => _data.collectPickup = true;
        _gears.OnTurbo += () => _data.turbo = true;

        _bike.OnReportCollision += (x) => {
            _data.collision = true;
            _data.collisionAngle = x;
        };

        if (Telemetry.TelemetryDBoxManager.Exists) {
            Telemetry.TelemetryDBoxManager.Instance.dataToSend = _data;
            Telemetry.TelemetryDBoxManager.Instance.refreshMethod = Refresh;
        }
    }

    [ContextMenu("RefreshData")]
    public void Refresh() {

        // Looked up again on every Refresh until found.
        if (_bikePitch == null) {
            _bikePitch = _bike.GetComponentInChildren<BikeAccelerationPitch>();
        }

        // OnPause is subscribed once, when the pause controller is first found; until then the
        // scene is searched on each call.
        if (_pause == null) {
            _pause = FindObjectOfType<InGamePauseController>();
            if (_pause && Telemetry.TelemetryManager.Exists) {
                _pause.OnPause += () => Telemetry.TelemetryManager.Instance.SendPaused();
            }
        }
        
        // Update data
        _data.UpdateRotation(new Vector3(_bikePitch != null ? _bikePitch.transform.localRotation.eulerAngles.x : 0f, 0, _bike.BankAmount * _gears.gearSettings.maxBankAngle), Time.fixedDeltaTime);
        _data.UpdateSpeed(_gears.CurrentSpeed, _bike.LocalAcceleration, Time.fixedDeltaTime);

        _data.paused = _pause != null ? _pause.Paused : false;
        _data.onTrack = !_bikeFloor.OnBorders;

        _data.gear = _gears.CurrentGear;
        _data.rpm = Mathf.RoundToInt(_gears.EngineRPM);

        // When the turbo flag is set, any pickup flag is cleared.
        if (_data.turbo) {
            _data.collectPickup = false;
        }
    }
}
