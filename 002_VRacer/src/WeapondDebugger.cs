/*
 * Editor-only test helper: pressing W hands the chosen pickup type to the main bike through
 * PickupManager as if collected; outside the editor it disables itself in Awake.
 */
using UnityEngine;

public class WeapondDebugger : MonoBehaviour
{
    [Header( "Press W to test weapon" )]
    public Pickup   type;
    public AudioClip announce;

    private void Awake()
    {
        if ( !Application.isEditor )
        {
            enabled = false;
        }
    }

    void Update()
    {
        if ( Application.isEditor && Input.GetKeyDown( KeyCode.W ) )
        {
            JMonoSingleton<PickupManager>.Instance.CollectPickup( Globals.MainBike, type, null );
        }
    }
}
