/*
 * Puts the parent garage on its rotater while this state is enabled and releases it when disabled.
 */
using Meltetor.UI;
using UnityEngine.UI;
using UnityEngine;

namespace VRacer.GameLogic
{
	public class LiveryState : MonoBehaviour {

        void OnEnable()
		{
            GetComponentInParent<GarageState>().MoveToRotater();
        }

        void OnDisable()
		{
            GetComponentInParent<GarageState>().ReleaseFromRotater();
        }
    }
}
