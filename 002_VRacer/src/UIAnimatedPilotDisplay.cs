/*
 * Shows a posed bike and rider for a podium display. Awake runs the livery generator and, for the
 * player, takes the skin from the opponent entry matching the profile name. OnEnable generates the
 * model, reparents the rider under this object facing backwards and starts a random animation.
 * OnDisable removes it again.
 */
using Livery;
using RootMotion.FinalIK;
using UnityEngine;

public class UIAnimatedPilotDisplay : MonoBehaviour
{
    public int podiumRank = 1;

    private BikeFade   _bikeFade;

    [SerializeField] public bool        isPlayer;
    [SerializeField] public Vector2Int  animationIndex;

    private void Awake()
    {
        var bg = GetComponent<BikeLiveryGenerator>();
        bg.Awake();

        _bikeFade = GetComponent<BikeFade>();

        if (isPlayer)
        {
            _bikeFade.skin = OpponentManager.Instance.GetReplayOrRaceOpponent(Globals.Profile.name).skin;
        }
    }

    private void OnEnable()
    {
        Setup();
    }

    private void OnDisable()
    {
        Clear();
    }

    private void Setup()
    {
        _bikeFade.Generate(_bikeFade.skin);
        var biker = transform.GetComponentInChildren<FullBodyBipedIK>();

        if ((bool)biker)
        {
            // Destroy takes effect at the end of the frame, so if the rider sits under this child,
            // reparenting it on the next line moves it out before the child is removed.
            Destroy(transform.GetChild(0).gameObject);
            biker.transform.SetParent(transform);
            biker.transform.localPosition = Vector3.zero;
            biker.transform.localRotation = Quaternion.Euler(0, 180, 0);

            var bikerAnimator               = biker.GetComponent<Animator>();
            // The integer Random.Range excludes the upper bound, so animationIndex (0, 3) picks 0,
            // 1 or 2.
            bikerAnimator.SetInteger("AnimIndex", Random.Range(animationIndex.x, animationIndex.y));
            bikerAnimator.enabled           = true;
        }

        // Every renderer, inactive ones included, is moved to this object's layer.
        SetLayer();
    }

    private void Clear()
    {
        _bikeFade.OnDestroy();

        if (transform.childCount > 0)
        {
            Destroy(transform.GetChild(0).gameObject);
        }
    }

    private void SetLayer()
    {
        var renderers = transform.GetComponentsInChildren<Renderer>(true);
        foreach (var r in renderers)
        {
            r.gameObject.layer = gameObject.layer;
        }
    }
}
