/*
 * Places a mine on the track and keeps it live until a bike touches it or it leaves the camera's
 * view. The Init coroutine hides the mine and disables its collider, lifts it above the floor,
 * records it, then arms it two frames later. After its lifespan it checks every frame and explodes
 * once it is out of sight. A bike entering the trigger takes damage and a speed drop, and the mine
 * then explodes.
 */
using System.Collections;
using UnityEngine;

public class Mine : ReplayItem
{
    Collider _collider;
    public SimpleAudioEvent drop;
    public Vector2 aiDropTimeMinMax;

    public float height = 1;
    public float behindBike = 1.5f;

    public float deltaTime = 0.15f;
    public float lifeSpan = 45;
    public float neonLifeSpan = 10;
    
    Renderer _renderer;
    void Awake()
    {
        _renderer = GetComponent<Renderer>();
        _collider = GetComponent<Collider>();
    }
    protected virtual  void Record()
    {
        if (PickupManager.Instance.CurrentState == PickupManager.State.Recording)
        {
            _record = new ReplayPickupItem(transform, Pickup.Mine);
            PickupManager.Instance.entries.Add(_record);
        }
    }
    
  private void OnEnable()
    {
        StartCoroutine(Init());
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        StopAllCoroutines();
    }
    IEnumerator Init()
    {
        // In replay the coroutine stops here, so the collider stays off.
        _collider.enabled = false;

        if (PickupManager.Instance.CurrentState == PickupManager.State.Replay)
            yield break;

        if (_renderer)
        {
            _renderer.enabled = false;
        }

        if (Track.OnFloor(transform.position, transform.up, out RaycastHit hit))
        {
            // Keeps the mine at least height above the floor: with height 1, a floor 0.4 below
            // lifts it to 1, while a floor 2.5 below leaves it at 2.5.
            transform.position = Track.OnFloor(transform.position, transform.up, 0) + Mathf.Max(height, hit.distance) * transform.up;
        }

        Record();
        
        yield return Globals.waitForEndOfFrame; //To ensure that the player isnt inside the mine radius
        yield return Globals.waitForEndOfFrame;

        _collider.enabled = true;
        if (_renderer)
        {
            _renderer.enabled = true;
        }
        
        // The MineAttack game mode uses the shorter neonLifeSpan.
        yield return new WaitForSeconds(Globals.GameMode == GameMode.MineAttack ? (neonLifeSpan) : lifeSpan);

        while (true)
        {
            yield return Globals.waitForEndOfFrame;
            Vector3 offset = Globals.Camera.transform.InverseTransformPoint(transform.position);

            // Leaves the loop when the mine is behind the camera or more than 200 units ahead.
            if (offset.z < 0 || offset.z > 200)
            {
                break;
            }
            else if (offset.z > 100)
            {
                // Dividing by depth gives the sideways slope, and a squared length over 1 means
                // more than 45 degrees off the camera axis: x = 160 at z = 150 gives about 1.14.
                offset /= offset.z;
                offset.z = 0;

                if (offset.sqrMagnitude > 1)
                {
                    break;
                }
            }

        }

        Explode();
    }

   

    void FixedUpdate()
    {
        CheckLifeSpan();
    }

    void OnTriggerEnter(Collider other)
    {
        BikeEngine _moto = other.transform.GetComponentInParent<BikeEngine>();

        if (_moto)
        {
            // The owner's bike is ignored for 1000 frames after the spawn, but only once the frame
            // counter is past zero.
            if (_moto.Controller.playerdID == playerID && PickupManager.Instance.frame > 0 && PickupManager.Instance.frame - spawnFrame < 1000)
            {
                return;
            }

            if (OpponentManager.Exists)
            {
                _moto.WeaponHit(energyDamage, Pickup.Mine, 0, playerID, () =>
                {
                    _moto.Gears.DropSpeed(dropSpeedPercentage, OpponentManager.Instance.aiSettings.GetDropSpeedTime());

                }, 0.3f);
            }

            transform.position = _moto.transform.TransformPoint(Vector3.forward * 3f);

            if (IsNetwork && _moto == Globals.MainBike)
            {
                PickupManager.Instance.RPCDispose(networkId);
            }

            Explode(_moto.transform, _moto);
        }
    }
}
