using UnityEngine;

/// <summary>
/// A cinematic controller for the bike
/// </summary>
[ExecuteInEditMode]
public class BikeCinematicController : MonoBehaviour 
{
    public float maxBankAngle = 60;
    public float maxWheelingAngle = 20;

    public VRacer.DataModel.BikeSkin skin;
    public bool neon;
    public int neonColorIndex;
    
    protected IKPoseCharacter _replayIk;

    protected BikeEngine _bikeEngine;
    public BikeEngine BikeEngine
    {
        get
        {
            if (_bikeEngine == null)
            {
                _bikeEngine = gameObject.GetComponent<BikeEngine>();
                // The engine receives an Opponent controller on first access, so the first call
                // from SetPosition or TestWeapon also sets it.
                _bikeEngine.Controller = new Opponent();
            }
            return _bikeEngine;
        }
    }

    public bool isOpponent = false;
    [Range(-1, 1)] public float bank, wheeling, headDirection;
    [Range(0, 1)] public float offset;
    public float meterOffset = 0;
    public Pickup weaponForTest = Pickup.None;

    protected void Start()
    {
        if (Application.isPlaying)
        {
            Init();

            if (isOpponent)
            {
                var ctrl = FindObjectOfType<TrackCinematicController>();
                if (ctrl)
                {
                    ctrl.OnUpdatePosition += () => {
                        ctrl.UpdateOpponentPosition(this);
                    };
                }
            }
        }
    }

    [ContextMenu("Init")]
    protected void Init()
    {
        // Clear destroys the first child that holds any Renderer, removing one generated visual
        // before BikeFade builds again.
        Clear();

        var bf = GetComponent<BikeFade>();
        bf.skin = skin;
        bf.explicitNeonColorIndex = neonColorIndex;
        bf.GenerateFromEditor();
        if (neon)
            bf.ToggleNeon(true);

        // Outside play mode, the first child is hidden and kept out of the saved scene.
        if (!Application.isPlaying)
            transform.GetChild(0).gameObject.hideFlags = HideFlags.HideAndDontSave;
    }

    [ContextMenu("Clear")]
    protected void Clear()
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            if (transform.GetChild(i).GetComponentInChildren<Renderer>() != null)
            {
                DestroyImmediate(transform.GetChild(i).gameObject);
                // Stops after one removal, so later indices are never read from a child list that
                // has just shrunk.
                break;
            }
        }
    }

    protected void ProcessIK()
    {
        if (_replayIk == null)
            _replayIk = GetComponentInChildren<IKPoseCharacter>();

        if (_replayIk)
        {
            // Side lean is the negated bank, so bank 1 sets the IK side position to -1.
            _replayIk.sidePosition = -bank;
            _replayIk.forwardPosition = 1;
            _replayIk.headDirection = headDirection;
            // Start, Refresh and ForceRefresh run on every LateUpdate, so the pose tracks bank and
            // head direction each frame.
            _replayIk.Start();
            _replayIk.Refresh();
            _replayIk.ForceRefresh();
        }
    }

    [ContextMenu("TestWeapon")]
    public void TestWeapon()
    {
        BikeEngine.PickupController.CurrentWeapon = weaponForTest;
        JMonoSingleton<PickupManager>.Instance.UseWeaponCinematic(BikeEngine);
    }

    public void SetPosition(TrackInfo trackInfo, float progressInMeter, float speed)
    {
        BikeEngine.Gears.CurrentSpeed = speed;
        // Transform
        var length = trackInfo.Length;
        Vector3 up, forward;
        // offset (0..1) is passed through as the lateral position on the band. speed only sets
        // Gears.CurrentSpeed and does not move the bike.
        transform.position = trackInfo.GetPositionFromLength(progressInMeter, out up, out forward, false, offset);
        transform.LookAt(transform.position + forward, up);
        // Rolls and pitches in local space: bank 0.5 with maxBankAngle 60 rolls 30 degrees about
        // Z, and wheeling 1 pitches -20 degrees about X.
        transform.Rotate(-wheeling * maxWheelingAngle, 0, bank * maxBankAngle, Space.Self);
    }

    protected virtual void LateUpdate()
    {
        if (Application.isPlaying) 
            ProcessIK();
    }

}
