/*
 * Positions the bike on the cinematic path, in edit mode too. Each LateUpdate it asks the
 * CinematicManager for the point at the slider progress, then aligns the bike to the road's
 * forward and up vectors. It then tilts the bike by the inherited wheeling and bank values and
 * runs IK.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimTest : BikeCinematicController
{
    CinematicManager _mgr;

    [Range(0,1)]
    public float progress;

    public float dampening = .5f;

    public float cutDistance = 100;

    protected override void LateUpdate()
    {
		if (_mgr == null)
			_mgr = FindObjectOfType<CinematicManager>();

		if (_mgr == null || !_mgr.Ready)
			return;

        Vector3 roadUp;
        Vector3 roadForward;
        Vector3 newpos = _mgr.GetPosition(progress, offset, out roadUp, out roadForward);

        // A jump larger than cutDistance is treated as a cut and snapped to. Otherwise the bike
        // closes the fraction dampening of the gap each frame: with dampening .5, a 10 m gap
        // becomes 5 m, then 2.5 m.
        if ((transform.position - newpos).magnitude > cutDistance)
        {
            transform.position = newpos;
        }
        else
        {
            transform.position = Vector3.Lerp(transform.position, newpos, dampening);
        }
        transform.LookAt(transform.position + roadForward, roadUp);

        transform.Rotate(-wheeling * maxWheelingAngle, 0, bank * maxBankAngle, UnityEngine.Space.Self);

        ProcessIK();
    }


}
