/*
 * Base for the replay camera behaviours: it caches the virtual camera on the same object in Awake.
 * PlaneVector drops y and normalizes, so (3, 5, 4) becomes (0.6, 0, 0.8).
 */
using Cinemachine;
using UnityEngine;

public class CineMachineReplayBehaviour : MonoBehaviour
{
    protected CinemachineVirtualCamera _vCam;

    public virtual void Awake()
    {
        _vCam = GetComponent<CinemachineVirtualCamera>();
    }

    protected Vector3 PlaneVector(Vector3 v)
    {
        Vector3 vv = v;
        vv.y = 0f;
        vv = vv.normalized;
        return vv;
    }
}
