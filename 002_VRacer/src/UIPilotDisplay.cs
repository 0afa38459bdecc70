/*
 * Displays the main bike's model under this object in one of three modes: the full model, the bike
 * with its rider removed, or the rider alone in a chosen idle pose. Awake picks the build method
 * for the mode and subscribes it to the bike's livery event, so a regenerated livery rebuilds the
 * display. Each build first clears the last child, and a build that runs while the component is
 * disabled only sets _needRefresh for OnEnable to act on. With destroyOnDisable, the model is
 * dropped on disable and rebuilt at the end of the frame after re-enable; otherwise Start builds
 * it once.
 */
using Meltetor;
using RootMotion.FinalIK;
using System;
using System.Collections;
using UnityEngine;

public class UIPilotDisplay : JMonoBehaviour
{
    public enum Mode
    {
        Full,
        Bike,
        Biker
    }

    public Mode mode;
    public bool destroyOnDisable;

    [Header("Biker Pose")]
    public BikerPose randomPose;
    public AnimationClip overridePose;

    /// <summary>
    /// mode is read only in Awake, so changing it later does not switch the build method.
    /// </summary>
    private Action _buildAction;
    private bool _needRefresh;
    private BikeFade _bikeFade;

    private Animator _bikerAnimator;
    private AnimatorOverrideController _poseOverride;
    private int _randomPoseIndex;

    private void Awake()
    {
        Globals.OnNeonChanged += RefreshNeon;
        _bikeFade = Globals.MainBike.GetComponent<BikeFade>();

        _buildAction = null;
        switch (mode)
        {
            case Mode.Bike:
                _buildAction = Bike;
                break;
            case Mode.Biker:
                _buildAction = Biker;
                break;
            default:
                _buildAction = Full;
                break;
        }

        _bikeFade.OnLiveryGenerated += _buildAction;
    }

    private void OnEnable()
    {
        if (_needRefresh || destroyOnDisable)
        {
            StartCoroutine(DelayedSetup());
        }
        else
        {
            // Without a rebuild, re-enabling only advances to the next pose.
            NextPose();
        }
    }

    private void OnDisable()
    {
        if (destroyOnDisable)
        {
            _needRefresh = true;
            // Passing false leaves the child in place while its destroy is pending.
            Clear(false);
        }
    }

    private void Start()
    {
        if (!destroyOnDisable)
        {
            Setup();
        }
    }

    private void OnDestroy()
    {
        Globals.OnNeonChanged -= RefreshNeon;
        Clear();
        _bikeFade.OnLiveryGenerated -= _buildAction;
    }

    private IEnumerator DelayedSetup()
    {
        yield return Globals.waitForEndOfFrame;
        Setup();
    }

    private void Setup()
    {
        // Removing before adding keeps a single subscription, even though Awake already subscribed
        // and Setup can run many times.
        _bikeFade.OnLiveryGenerated -= _buildAction;
        _bikeFade.OnLiveryGenerated += _buildAction;
        _buildAction();
    }

    [ContextMenu("Refresh")]
    private void Refresh()
    {
        _buildAction();
    }

    [ContextMenu("RefreshNeon")]
    private void RefreshNeon()
    {
        _bikeFade.ToggleNeon(transform, Globals.UseNeonStyle);
    }

    /// <summary>
    /// Livery events that arrive while disabled are skipped but remembered through _needRefresh,
    /// which OnEnable checks.
    /// </summary>
    private bool CheckEnabled()
    {
        if (!enabled)
        {
            _needRefresh = true;
        }
        return enabled;
    }

    private void Bike()
    {
        // Clear runs before the enabled check, so a livery change while disabled removes the
        // current model until the next enable.
        Clear();
        if (!CheckEnabled()) return;

        var inst = _bikeFade.InstantiateModel(transform);
        var biker = inst.GetComponentInChildren<FullBodyBipedIK>();

        if (biker)
        {
            Destroy(biker.gameObject);
        }

        SetLayer();
    }

    private void Biker()
    {
        Clear();
        if (!CheckEnabled()) return;

        var inst = _bikeFade.InstantiateModel(transform, 1);
        _bikerAnimator = inst.GetComponentInChildren<Animator>();

        // An override controller is made only when a pose source exists, and SetPose writes the
        // chosen clip into it.
        if (randomPose != null || overridePose != null)
        {
            _poseOverride = new AnimatorOverrideController(_bikerAnimator.runtimeAnimatorController);
            _bikerAnimator.runtimeAnimatorController = _poseOverride;
        }

        var biker = inst.GetComponentInChildren<FullBodyBipedIK>();
        if (biker)
        {
            biker.enabled = false;
        }

        var controller = inst.GetComponent<BikerController>();
        if (controller && controller.neck != null)
        {
            controller.neck.transform.localScale = Vector3.one;
        }

        SetLayer();
        SetPose();
    }

    private void Full()
    {
        Clear();
        if (!CheckEnabled()) return;

        _bikeFade.InstantiateModel(transform);

        SetLayer();
    }

    private void Clear(bool deparent = true)
    {
        if (transform.childCount > 0)
        {
            // Only the last child is removed per call. Deparenting takes it out of the hierarchy
            // at once, so the following build's childCount and GetComponentsInChildren no longer
            // see it, even though Destroy is deferred.
            var t = transform.GetChild(transform.childCount - 1);
            if (deparent)
            {
                t.SetParent(null);
            }
            Destroy(t.gameObject);

            // The pose override is destroyed only when a child was there to remove.
            if (_poseOverride != null)
            {
                Destroy(_poseOverride);
            }
        }
    }

    private void SetLayer()
    {
        var renderers = transform.GetComponentsInChildren<Renderer>(true);
        foreach (var r in renderers)
        {
            r.gameObject.layer = gameObject.layer;
        }
        // A completed build clears the pending refresh.
        _needRefresh = false;
    }

    public void NextPose()
    {
        if (randomPose == null || _bikerAnimator == null) return;
        // The index wraps through the list: with 3 poses it goes 1, 2, 0, 1 starting from 0.
        _randomPoseIndex = (_randomPoseIndex + 1) % randomPose.poses.Count;
        SetPose();
    }

    private void SetPose()
    {
        if (_poseOverride != null)
        {
            // overridePose takes precedence over the random list, and "Idle" is the key of the
            // clip being replaced in the controller.
            _poseOverride["Idle"] = overridePose != null ? overridePose : randomPose.poses[_randomPoseIndex];
        }
    }
}
