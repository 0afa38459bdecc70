using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the homing lock for one bike: picks a target in view, holds it in an engaging state for
/// lockingTime seconds, then promotes it to locked. Every change is announced over the network.
/// </summary>
public class HomingMissileLock : MonoBehaviour
{
    #region LockState enum

    public enum LockState
    {
        Disengaging,
        Engaging,
        Locked,
    }

    #endregion


    public TargetHUDController canvasTryLock; // UI to display an Arrow Pointing to our target when we are trying to lock
    public TargetHUDController canvasLocked;  // UI to display an Arrow Pointing to our target when it is locked

    public Image lockingFill; // UI to display that we are trying to lock, filled when we have a locked on it.

    [Header("Settings")]
    public float lockingTime = 3f; // Seconds to try and lock


    public float homingMinDist = 10f;    // Bike wont be able to lock targets before this distance
    public float homingMaxDist = 600f;   // World distance where support no longer works.
    public float engageAngle = 15f;      // Engaging, keep over 10, under 30
    public float keepEngageAngle = 16f;// Keep Engage reticle inside  Keep on main Bike, so it doesnt lose target when in camera
    public float keepLockedAngle = 30f;  //  Keep locked


    [SerializeField]
    BikeEngine _lockedTarget;
    [SerializeField]
    BikeEngine _tryLockTarget;
    [SerializeField]
    BikeEngine _owner;
    string _ownerName;
    [SerializeField]
    float _lockTime; // Current time making a lock
    [SerializeField]
    float angleTmp = 0;

    Transform _view;

     
    List<BikeEngine> _potentialTargets;


       
    public bool Locked => _lockedTarget != null;  // Is our bike locked on another bike

    public BikeEngine Target => _lockedTarget;    // Returns our locked on target (for test code)

    /// <summary>
    /// Locked represents Locked vs lock reticle
    /// TryLock is engaging with target set, but not locked.
    /// </summary>
    public BikeEngine LockedTarget
    {
        get
        {
            return _lockedTarget;
        }
        set
        {
            // Setting the same target again sends nothing. A change first sends Disengaging for
            // the old target, then Locked for the new one, so remote clients never see two locks
            // from one owner.
            if (value != _lockedTarget)
            {
                if (_lockedTarget != null) PickupManager.Instance.NotifyNetWorkLock(_lockedTarget, _ownerName, LockState.Disengaging);
                _lockedTarget = value;  
                
                if (_lockedTarget != null) {
                    PickupManager.Instance.NotifyNetWorkLock(_lockedTarget, _ownerName, LockState.Locked); 
                    _owner.Announce(AnnounceEvent.HomingMissileEngaged);
                }
            }
        }
    }
    public BikeEngine TryLockTarget
    {
        get
        {
            return _tryLockTarget;
        }
        set
        {
            // Any change of engage target restarts the lock timer. Switching targets therefore
            // always costs the full lockingTime again.
            if (value != _tryLockTarget)
            {
                if (_tryLockTarget != null) PickupManager.Instance.NotifyNetWorkLock(_tryLockTarget, _ownerName, LockState.Disengaging);
                _tryLockTarget = value; _lockTime = 0;
                if (_tryLockTarget != null) PickupManager.Instance.NotifyNetWorkLock(_tryLockTarget, _ownerName, LockState.Engaging);
            }
        }
    }
#region Methods
    /// <summary>
    /// Must run before the first Update, because it sets _view and the target list. Bikes that are
    /// not Visible at this moment are never considered later, even if they become visible.
    /// </summary>
    public void Init(BikeEngine owner, Transform view)
    {
        _owner = owner;
        _ownerName = OpponentManager.Instance.GetOpponent(_owner).name;
        _view = view;
        _potentialTargets = new List<BikeEngine>(FindObjectsOfType<BikeEngine>());
        _potentialTargets.Remove(_owner); //         Remove ourselves from potential target List

        for (int i = _potentialTargets.Count - 1; i >= 0; i--) //  Remove any bikes that are not currently visible
        {
            if (!_potentialTargets[i].Visible)
            {
                _potentialTargets.RemoveAt(i);
            }
        }


        
        canvasTryLock.view = _view;
        canvasLocked.view = _view;
        canvasLocked.gameObject.SetActive(false);
        canvasTryLock.gameObject.SetActive(false);
    }
   
    private void Update()
    {


        if (_owner == null)
        {
            // Destroy takes effect at the end of the frame, so the rest of this Update still runs
            // once with a null owner. IsInsideRadius returns -1 for a null owner, which clears the
            // targets.
            Destroy(gameObject);
        } // Have we been destroyed?

        if (LockedTarget != null)
        { // Target is in a lock state
            // The locked angle (30) is wider than the engage angle (15), so a lock survives
            // moderate steering before it drops.
            if (IsInsideRadius(LockedTarget, keepLockedAngle) < 0)
            { // Is target outside of locked angle (meaning locked, but not firing a missile)

                LockedTarget = null; // Remove locked, but stay trying to lock

            }
            // Note that we dont nuke a try lock here, we want it to try and re-lock 
        }

        if (TryLockTarget != null)
        { // Target in Engaging (Reticle) State
            // The main bike gets double tolerance. With the default of 16 degrees it keeps the
            // reticle until 32 degrees off centre.
            float angleLimit = TryLockTarget == Globals.MainBike ? 2 * keepEngageAngle : keepEngageAngle;

            if (IsInsideRadius(TryLockTarget, angleLimit) < 0 || IsBlocked(TryLockTarget))
            { // Is target outside the Try Lock Angle keep, or is the line of sight blocked.
                TryLockTarget = null;

            }
            else
            {
                _lockTime += Time.deltaTime; // Still able to keep trying lock, so add a bit of time

                if (_lockTime > lockingTime)
                {
                    // The try-lock is cleared before the lock is assigned, so Disengaging is sent
                    // for the target before Locked.
                    BikeEngine lockAssignment = TryLockTarget;
                    TryLockTarget = null;
                    LockedTarget = lockAssignment; // Counted as a lock on

                }
            }
        }

        if (TryLockTarget == null)
        {   // We are not trying to lock a target, so find a new target
            // With no lock, search for a target to engage. With a lock, only look for a
            // replacement once the locked bike has left the engage cone.
            if (LockedTarget == null)
            { // We do not have a lock
                TryLockTarget = SelectPotentialTarget();
            }
            else // If we do have a lock, verify we still are inside lockable angle
            {
                float angleLimit = LockedTarget == Globals.MainBike ? 2 * engageAngle : engageAngle;
                if (IsInsideRadius(LockedTarget, angleLimit) < 0)
                {
                    TryLockTarget = SelectPotentialTarget();
                }
                 
                
            }

        }
        
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        // Draws in camera space: each cube sits 10 units ahead, and its half-width is
        // tan(angle)·10. For example, 15 degrees gives about 2.7.
        Gizmos.matrix = Globals.Camera.transform.localToWorldMatrix;

        Gizmos.DrawWireCube(Vector3.forward * 10, Mathf.Tan(engageAngle * Mathf.Deg2Rad) * new Vector3(10, 10, 0.1f));
        Gizmos.DrawWireCube(Vector3.forward * 10, Mathf.Tan(keepLockedAngle * Mathf.Deg2Rad) * new Vector3(10, 10, 0.1f));
    }

    BikeEngine SelectPotentialTarget()
    {
        // The human player takes priority whenever they are within twice the engage angle and not
        // hidden behind track borders. It checks > 0, so a player exactly on the centre line
        // (angle 0) falls through to the normal search.
        if (_potentialTargets.Contains(OpponentManager.Instance.Player.bike) && // only select human player when near enough,
            IsInsideRadius(OpponentManager.Instance.Player.bike, engageAngle * 2) > 0 &&
            !IsBlocked(OpponentManager.Instance.Player.bike))
        {
            return OpponentManager.Instance.Player.bike;
        }

        // This starts at 90, which is above any angle IsInsideRadius can return for a point in
        // front. Any valid candidate therefore beats it, and the smallest angle off centre wins.
        float angleMin = 90f;

        BikeEngine bestTarget = null; 
        for (int i = 0; i < _potentialTargets.Count; i++)
        {
            float angle = IsInsideRadius(_potentialTargets[i], engageAngle);
            // The bike that is already locked is skipped, so the new engage target is always a
            // different bike.
            if (_potentialTargets[i] != LockedTarget && 
                angle >= 0 &&
                angle < angleMin && 
                !IsBlocked(_potentialTargets[i]))
            {
                angleMin = angle;
                bestTarget = _potentialTargets[i];
            }
        }
        return bestTarget;
    }

    /// <summary>
    /// We can fire a missile when the player is within a certain point on the viewpoint,
    /// this points calculates how far out of center they are.
    /// </summary>
    /// <param name="bike"></param>
    /// <param name="limitAngle"></param>
    /// <returns></returns>
    float IsInsideRadius(BikeEngine bike, float limitAngle)
    {        
        if (bike == null || _owner == null)
        {
            return -1;
        }

        // The angle is measured in view space, from the view's forward axis. -1 means the bike is
        // out of range or outside the cone.
        Vector3 p = _view.InverseTransformPoint(bike.transform.position);

        // Points behind the view have a negative z and are rejected here. This also keeps the
        // division in Atan off zero and negative values.
        if (p.z < homingMinDist || p.z > homingMaxDist)
        {
            return -1;
        }

        // Example: a point at x=3, y=4, z=50 gives atan(5/50), about 5.7 degrees.
        float angle = Mathf.Atan(Mathf.Sqrt(p.x * p.x + p.y * p.y) / p.z) * Mathf.Rad2Deg;
        angleTmp = angle;
        return (angle < limitAngle) ? angle : -1;
    }
    
    bool IsBlocked(BikeEngine bike)
    {
        Vector3 d = bike.transform.position - _owner.transform.position;
        // The ray is cast only as far as the target, so only track limits or borders between the
        // two bikes count as blocking.
        return Physics.Raycast(new Ray(_owner.transform.position, d), d.magnitude, Track.LimitAndBorderMask);
    }

    void OnDestroy() 
    {
        // Clearing through the setters sends Disengaging to the network for any target still held
        // when this component goes away.
        TryLockTarget = null;
        LockedTarget = null;
    }

    public void ClearTarget()
    {
        TryLockTarget = null;
        LockedTarget = null; 
        _lockTime = 0;
    }

    private void FixedUpdate()
    {
        // HUD reticles are driven only for the local main bike.
        if (_owner == Globals.MainBike) // Only animate the main bike, others are server controlled
        {
            canvasLocked.gameObject.SetActive(LockedTarget != null);

            if (LockedTarget != null)
            {
                canvasLocked.target = LockedTarget.transform;
            }
            canvasTryLock.gameObject.SetActive(TryLockTarget != null);

            if (TryLockTarget != null)
            {
                canvasTryLock.target = TryLockTarget.transform;
                // Goes from 0 to just over 1, since the lock is promoted once _lockTime exceeds
                // lockingTime.
                lockingFill.fillAmount = _lockTime / lockingTime;
            }
        }
    }
    #endregion
}
