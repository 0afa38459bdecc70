/*
 * Places a result reward model under root, chosen by state. FinalCup spawns the current career's
 * cup, stores that career's index as the profile's badge and shows the badge. Trophy spawns the
 * trophy matching the career's achieved rank, and BranchStar spawns the star. The spawned object
 * is then reset to the root's local origin.
 */
using UnityEngine;
using UnityEngine.UI;
using VRacer.UI.View;

public class UIResult_CareerCup : UIResult_Unlock_Base {
    public RawImage badge;
    public State state;
    public GameObject[] trophies;
    public GameObject star;

    void Start() {
        GameObject o = null;
        badge.gameObject.SetActive( false );
        switch ( state ) {
        case State.FinalCup:
            o = Instantiate( JMonoSingleton<UICoreController>.Instance.CurrentCareer.cupPrefab ).gameObject;
            badge.gameObject.SetActive( true );
            Globals.Profile.raceHistory.careerBadge = Globals.Settings.CareerToUse.IndexOf( JMonoSingleton<UICoreController>.Instance.CurrentCareer );
            badge.texture = JMonoSingleton<UICoreController>.Instance.CurrentCareer.badge;
            break;
        case State.Trophy:
            int rank = JMonoSingleton<UICoreController>.Instance.CurrentCareer.AchievedTrophy;
            // A negative rank is clamped to 0, so the first trophy is shown.
            if ( rank < 0 )
                rank = 0;
            o = Instantiate( trophies[rank] );
            break;
        case State.BranchStar:
            o = Instantiate( star );
            break;
        }

        // Each of the three State values assigns o before this point.
        o.transform.SetParent( root );
        o.transform.localPosition = Vector3.zero;
        o.transform.localRotation = Quaternion.identity;
    }

    public enum State {
        FinalCup,
        BranchStar,
        Trophy,
    }
}
