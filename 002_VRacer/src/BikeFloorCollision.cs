/*
 * Keeps the bike on the track: CheckBorders, called from outside, casts a ray down to tell track
 * from border, and saves the last on-track position and lap. It calls OnOutOfTrack when the bike
 * leaves the track limits or sits nearly still on a border for over 3 seconds. OnOutOfTrack cuts
 * the engine and costs energy, then BackOnTrack moves the bike to a restart point taken from the
 * saved position. Awake needs a BikeEngine on the same object.
 */
using Meltetor.VR;
using UnityEngine;

public class BikeFloorCollision : MonoBehaviour
{
    public bool perfectLap = true; // this is set to false when we hit a wall
    /// <summary>
    /// Energy taken per out-of-track event, and only when the bike holds more than this amount.
    /// </summary>
    public float wallEnergyDamage = 0.2f;
    public float distanceFromTrack;
    private bool _onBorder;
    public bool onSand;
    public bool nearOrOnBorder;
    public bool onCurbs;
    private BikeEngine _bikeEngine;
    private Transform _moto;
    private Vector3 _lastValidPosition;
    private int _lastValidPositionLap;
    /// <summary>
    /// Time and place of the last border move longer than about 3.16 units (squared distance 10);
    /// used to spot a bike stuck on a border.
    /// </summary>
    private System.DateTime _lastMovingOnBorderTime;
    private Vector3 _lastMovingPositionOnBorder;

    public bool OnBorders
    {
        get { return _onBorder; }
        // The setter only acts on a change, so the collision haptic loop starts once on entering a
        // border and stops once on leaving it, not every frame.
        set
        {
            if (_onBorder != value)
            {
                _onBorder = value;
                if (value)
                {
                    JMonoSingleton<Haptics>.Instance.PlayLoop(Haptics.Event.Collision, 1, 0, false);
                }
                else
                {
                    JMonoSingleton<Haptics>.Instance.StopLoop(Haptics.Event.Collision);
                }
            }
        }
    }

    void Awake()
    {
        _bikeEngine = GetComponent<BikeEngine>();
        _moto = _bikeEngine.moto;
    }

    public void CheckBorders()
    {
        nearOrOnBorder = false;
        bool borders = false;
        RaycastHit hit;
        
        // The ray starts 5 units above the bike and reaches 10 down, so it finds surfaces up to 5
        // units above or below the bike.
        if (Physics.Raycast(transform.position + 5 * transform.up, -transform.up, out hit, 10f, Track.TrackAndBorderMask))
        {
            borders = hit.collider.gameObject.layer == (int) Track.TrackBorderLayer;

            onSand = false;

            // Once a border is touched, perfectLap stays false; nothing here sets it back.
            perfectLap = perfectLap && !borders;

            // The limit check comes first, so a position outside the limits is never saved as
            // valid.
            if (!Track.InsideTrackLimit(transform.position))
            {
                OnOutOfTrack();
            }
            else if (!borders)
            {
                // The lap is stored with the position so RepositionOnTrack can tell whether the
                // position belongs to an earlier lap.
                _lastValidPosition = _moto.transform.position;
                _lastValidPositionLap = _bikeEngine.progress.CurrentLap;
            }

            if (borders)
            {
                // Sand is only looked for on borders, using a second ray with the sand mask.
                if (Physics.Raycast(transform.position + 5 * transform.up, -transform.up, out hit, 10f, Track.SandMask))
                {
                    onSand = true;
                }
            }
        }
        else
        {
            borders = false;
        }

        if (borders && _bikeEngine.CurrentMode == SpeedMode.Running)
        {
            // Example: if the bike stays within about 3.16 units of the reference point for more
            // than 3 seconds while running on a border, it is treated as out of track; moving
            // farther resets both the point and the timer.
            if ((transform.position - _lastMovingPositionOnBorder).sqrMagnitude > 10f)
            {
                _lastMovingOnBorderTime = System.DateTime.Now;
                _lastMovingPositionOnBorder = transform.position;
            }
            else
            {
                if (System.DateTime.Now.Subtract(_lastMovingOnBorderTime).TotalSeconds > 3)
                {
                    // Resetting the timer gives the next stuck check a fresh 3 seconds once the
                    // bike is back.
                    _lastMovingOnBorderTime = System.DateTime.Now;
                    OnOutOfTrack();
                }
            }

            nearOrOnBorder = true;
            distanceFromTrack =
                Globals.Track.TrackInfo.IsCuttingCurve(transform.position,
                    Mathf.FloorToInt(_bikeEngine.progress.ProgressOnLapInSegments));

            // AI bikes less than 3 units off are treated as on track, so OnBorders and its haptics
            // stay off for them.
            if (_bikeEngine.currentType == BikeEngine.BikeType.AI && distanceFromTrack < 3f)
            {
                distanceFromTrack = 0;
                borders = false; //little hack do not jump on border
            }
        }
        else
        {
            distanceFromTrack = 0;
            onCurbs = false;
            // Off the border the timer is kept current, so the 3-second count starts fresh on the
            // next border contact.
            _lastMovingOnBorderTime = System.DateTime.Now;
        }

        OnBorders = borders;
    }

    public void OnOutOfTrack()
    {
        // Does nothing while the engine is already off, so repeated calls during a respawn are
        // ignored.
        if (_bikeEngine.CurrentMode != SpeedMode.EngineOff)
        {
            if (_bikeEngine.BikeFx)
            {
                _bikeEngine.BikeFx.PlayOutOfTrack();
            }

            // Example: with 0.15 energy and 0.2 damage, no energy is removed.
            if (_bikeEngine.PickupController.Energy > wallEnergyDamage)
            {
                _bikeEngine.PickupController.RemoveEnergy(wallEnergyDamage);
            }

            _bikeEngine.CurrentMode = SpeedMode.EngineOff;
            if (_bikeEngine.currentType == BikeEngine.BikeType.Player)
            {
                // For the player, BackOnTrack runs inside the crossfade callback and then calls
                // the fade's continuation x; AI bikes are moved at once.
                Fades.CrossFade(0.2f, (x) =>
                {
                    BackOnTrack();
                    x();
                });
            }
            else
            {
                BackOnTrack();
            }
        }
    }

    private void BackOnTrack()
    {
        Globals.Track.CheckCollisions = true;
        // The engine stays off while the bike is moved and snapped to the floor, and only then is
        // set running again.
        _bikeEngine.CurrentMode = SpeedMode.EngineOff;
        RepositionOnTrack();
        transform.position = Track.OnFloor(transform.position, Vector3.up);
        _bikeEngine.CurrentMode = SpeedMode.Running;
    }

    private void RepositionOnTrack()
    {
        Vector3 position;
        Vector3 direction;
        // If the saved position comes from an earlier lap, the bike restarts just after the start
        // line rather than near that old spot.
        if (_lastValidPositionLap < _bikeEngine.progress.CurrentLap)
        {
            Globals.Track.TrackInfo.RestartPositionAfterStartLine(out position, out direction);
        }
        else
        {
            Globals.Track.TrackInfo.NearestRestartPosition(_lastValidPosition, out position, out direction);
        }

        transform.position = position;
        // The bike faces along the restart direction before AdjustToTrack and PostTeleport run.
        transform.LookAt(position + direction);
        _bikeEngine.AdjustToTrack();
        _bikeEngine.PostTeleport();
    }
}
