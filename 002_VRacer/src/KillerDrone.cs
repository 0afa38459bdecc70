/*
 * Runs a homing drone through a three-state machine stepped from FixedUpdate. In state 0 it rides
 * on the launching bike while the intro timeline plays, in state 1 it steers along the track
 * centre and speeds up, and in state 2 it closes on the target bike and matches its speed.
 * OnEnable resets the state, resolves launcher and target from player ids, catches remote copies
 * up by repeating Move, and records or restores replay data. The timeline clock decides both when
 * steering starts and when the hit lands.
 */
using Photon.Pun;
using System;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class KillerDroneReplayPickupItem : ReplayPickupItem
{
    public int target;

    public float launcherSpeed;
    public KillerDroneReplayPickupItem(Transform t, Pickup type) : base(t, type)
    {
    }

    public void PrepareForRecording(KillerDrone m)
    {
        target = m.target;
        launcherSpeed = m.launcherSpeed;
    }
    public void PrepareForReplay(KillerDrone m)
    {
        m.launcherSpeed = launcherSpeed;
        m.target = target;
    }
}
public class KillerDrone : ReplayItem
{
    public float topSpeed = 500;
    public int target;
    public float timer = 1;
    public float launcherSpeed;

    public float energyDamageIfNotFirst = 0.1f;
    public float dropSpeedPercentageIfNotFirst = 0.5f;
    public float hitSlowDownTime = 1f;

    // Temp State variables
    int _nearest = -1;
    int _nearestTarget = -1;

    [SerializeField]
    float _speed;
    private BikeEngine _target;

    public PlayableDirector timeline;
    public float endIntroFrame = 108;
    public float endFrame = 200;

    /// <summary>
    /// The Opponent who launched the Killer Drone
    /// </summary>
    Opponent _bike = null;
    float _initialTime;
    float _timer;

    public int state; // Initial = 0, Acceleration = 1, Target = 2
    private void Record()
    {
        _record = new KillerDroneReplayPickupItem(transform, Pickup.KillerDrone);
        (_record as KillerDroneReplayPickupItem).PrepareForRecording(this);
        PickupManager.Instance.entries.Add(_record);
    }
    void OnEnable()
    {
        if (PickupManager.Instance.CurrentState == PickupManager.State.Replay)
        {
            (_record as KillerDroneReplayPickupItem).PrepareForReplay(this);
        }
        state = 0;
        _speed = launcherSpeed;
        _nearest = -1;
        _nearestTarget = -1;
        _timer = timer;
        _bike = OpponentManager.Instance.GetReplayOrRaceOpponentById(playerID);
        // If no opponent has this id, the target stays null and the first Move call explodes the
        // drone.
        Opponent tmp = OpponentManager.Instance.GetReplayOrRaceOpponentById(target);
        if (tmp != null)
        {
            _target = tmp.bike;
        }

        if (IsNetworkRemote)
        {
            // On remote clients, Move is replayed once for each fixed step since the network spawn
            // time. For example, a 0.1 s delay at a 0.02 s step gives 5 steps.
            var missileIntegrationUpdateCount = Mathf.FloorToInt((float)(PhotonNetwork.Time - networkTime) / Time.fixedDeltaTime);
         
            for (int i = 0; i < missileIntegrationUpdateCount; i++)
            {
                Move();
            }
        }
        if (PickupManager.Instance.CurrentState == PickupManager.State.Recording)
        {
            Record();
        }

        // Intro length in seconds at 60 frames per second: 108 / 60 = 1.8 s, counted down in
        // FixedUpdate.
        _initialTime = endIntroFrame / 60;
        timeline.Play();

    }
    
    
    void Move()
    {
        if (Globals.Track == null)
        {
            gameObject.SetActive(false);
            return;
        }

        if (_target == null)
        {
            Explode();
            return;
        }

        // Ties the timeline speed to Timer.animationSpeed, so the clock that triggers the hit
        // stays in step with the scaled physics time.
        if(timeline)
        {
            if(timeline.playableGraph.IsValid())
                timeline.playableGraph.GetRootPlayable(0).SetSpeed(Timer.animationSpeed);
        }
        _nearest = Globals.Track.NearestTrackSegment(transform.position, _nearest);
        switch (state)
        {
            case 0://Initial
                transform.position = _bike.bike.transform.position;
                transform.rotation = _bike.bike.transform.rotation;
                break;
            case 1://Acceleration
                // Closes 10% of the gap to topSpeed each step: from a launcherSpeed of 100, the
                // first step gives 140 and the next 176.
                _speed = Mathf.Lerp(_speed, topSpeed, 0.1f);
                DoMove();
                Vector3 pos = _target.transform.InverseTransformPoint(transform.position);
           
                // In the target's local space, z > 0 means the drone is ahead of the target and
                // |x| < 20 means it is within 20 units sideways.
                if (pos.z > 0 && Mathf.Abs(pos.x) < 20)
                {
                    _timer = timer;
                    state = 2; //Target Mode   
                    timeline.Play();
 
                }
                break;
            case 2://Target
                _speed = Mathf.Lerp(_speed, _target.Gears.CurrentSpeed, 0.25f);
                DoMove();
                // Keeps 75% of the drone's own position and moves 25% toward the target each step,
                // so the gap shrinks geometrically.
                transform.position = Vector3.Lerp(_target.transform.position, transform.position, 0.75f);
                // The hit lands when the timeline reaches endFrame / 60 seconds, 200 / 60 ≈ 3.33
                // s.
                if (timeline.time>=endFrame / 60) {
                    Explode();
                    // The callback captures the rank, so the race leader takes energyDamage and
                    // dropSpeedPercentage and every other rank takes the IfNotFirst values.
                    int rank = _target.Controller.rankInRace;
                 
                    _target.WeaponHit(rank == 1 ? energyDamage: energyDamageIfNotFirst, Pickup.KillerDrone, 0, playerID, ()=>
                    {
                        _target.Gears.DropSpeed(rank == 1 ? dropSpeedPercentage:dropSpeedPercentageIfNotFirst, hitSlowDownTime);
                       
                    }, 0.3f);
                }
                break;
        }
        void DoMove()
        {
            // Aims at the centre three segments past the nearest one, so the drone follows the
            // curve of the track.
            transform.LookAt(Globals.Track.TrackInfo.Center(_nearest + 3));
            // Speed is in km/h, and dividing by 3.6 gives units per second: at 500 with a 0.02 s
            // step the drone moves about 2.78 units.
            float movementDistance = _speed / 3.6f * BikeAnimationController.ScaledfixedDeltaTime;
            transform.Translate(0, 0, movementDistance, Space.Self);
        }      
       
    }

    private void FixedUpdate()
    {
        
        //Timer before it begins to target the opponent for the first time
        if (state == 0 && _initialTime > 0)
        {
            // Counts the intro down in scaled time. Reaching zero pauses the timeline and starts
            // acceleration, and state 2 plays the timeline again.
            _initialTime -= BikeAnimationController.ScaledfixedDeltaTime;
            if (_initialTime <= 0)
            {
                timeline.Pause();
                state = 1;
            }
        }

        CheckLifeSpan();
        Move();
    }

   
}
