/*
 * Runs spectator camera selection for replays through preview toggles. Start turns off transform
 * interpolation, the main camera's audio listener and the preview renderer. A coroutine then
 * builds previews for whichever of the auto, virtual, track, overview and start-line views exist,
 * each one calling SetDirectorView. Choosing the auto view hands selection to ToggleAutomaticView.
 * LateUpdate keeps the chosen view's camera active and refreshes previews one per frame, and
 * OnDestroy restores interpolation and audio.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

public class CineMachineSpectatorManager : CineMachineReplayManagerBase
{
    public bool createPreviews = true;
    public bool refreshPreviews;
    public CineMachineDirectorPreview template;
    public Camera _renderer;

    private List<CineMachineDirectorPreview> _previews = new List<CineMachineDirectorPreview>();

    private int _previewIndex;

    public List<CineMachineDirectorPreview> Previews => _previews;


    public IEnumerator CreatePreviews()
    {
        CineMachineDirectorPreview preview = null;
        DisplayReplay d = FindObjectOfType<DisplayReplay>();
        CinemachineDirectorPreviewContainer c =
            d.transform.parent.GetComponentInChildren<CinemachineDirectorPreviewContainer>();
        // Polls each frame until a preview container exists; the first lookup only searches under
        // the replay display's parent.
        while (c == null)
        {
            c = FindObjectOfType<CinemachineDirectorPreviewContainer>();
            yield return Globals.waitForEndOfFrame;
        }

        Transform con = c.transform;
        if (_autoDirectorView != null)
        {
            preview = Instantiate(template, con);
            _autoDirectorView.Name = "VIEW_AUTO";
            preview.Init(_autoDirectorView, SetDirectorView);
            _previews.Add(preview);
        }

        foreach (CinemachineVirtualCamera vcam in virtualViews)
        {
            IDirectorView view = new BasicDirectorView(vcam);
            preview = Instantiate(template, con);
            // The preview label comes from the camera's VCamPostFx component.
            view.Name = vcam.GetComponent<VCamPostFx>().vcamName;
            preview.Init(view, SetDirectorView);
            _previews.Add(preview);
            virtualDirectorViews.Add(view);
        }

        if (_trackDirectorView != null && _trackDirectorView.TrackViewsExist)
        {
            preview = Instantiate(template, con);
            _trackDirectorView.Name = "VIEW_TRACK";
            preview.Init(_trackDirectorView, SetDirectorView);
            _previews.Add(preview);
        }

        if (_overviewDirectorView != null)
        {
            preview = Instantiate(template, con);
            _overviewDirectorView.Name = "VIEW_OVERVIEW";
            preview.Init(_overviewDirectorView, SetDirectorView);
            _previews.Add(preview);
        }

        if (_introDirectorView != null)
        {
            preview = Instantiate(template, con);
            _introDirectorView.Name = "VIEW_STARTLINE";
            preview.Init(_introDirectorView, SetDirectorView);
            _previews.Add(preview);
        }

        RefreshVisibility();
        StartCoroutine(ForceFirstCamera());
    }

    public override void Start()
    {
        TransformInterpolator.disableInterpolators = true;
        Globals.Camera.GetComponent<AudioListener>().enabled = false;
        _renderer.enabled = false;
        base.Start();
        if (createPreviews)
            StartCoroutine(CreatePreviews());
    }

    private IEnumerator ForceFirstCamera()
    {
        yield return Globals.waitForEndOfFrame;
        _actualCamera = null;
        // Lowers every view's priority to -1 and clears the actual camera, so no earlier selection
        // persists.
        foreach (CinemachineVirtualCamera v in _allViews)
        {
            v.Priority = -1;
        }

        yield return Globals.waitForEndOfFrame;

        for (int i = 0; i < _previews.Count; i++)
        {
            if (_previews[i].gameObject.activeInHierarchy)
            {
                // Setting isOn to its current value changes nothing, so a toggle that is already
                // on has its view applied directly instead.
                if (!_previews[i].toggle.isOn)
                {
                    _previews[i].toggle.isOn = true;
                    break;
                }
                else
                {
                    SetDirectorView(_previews[i].View);
                    break;
                }
            }
        }
    }


    protected override void SetDirectorView(IDirectorView view)
    {
        if (view == null)
        {
            return;
        }

        if (_currentDirectorView != null)
            _currentDirectorView.EnablePostFx = false;
        // Any selection ends auto mode. Picking the auto view re-enters it through
        // ToggleAutomaticView, which calls back here with a concrete view and then sets isActive
        // again.
        _autoDirectorView.isActive = false;
        if (_autoDirectorView == view)
        {
            _currentDirectorView = null;
            ToggleAutomaticView();
            return;
        }

        _currentDirectorView = view;
        if (_currentDirectorView != null)
            _currentDirectorView.EnablePostFx = true;
        ActualCamera = view.Current;
    }

    protected override void ToggleAutomaticView()
    {
        IDirectorView v = _trackDirectorView;
        // Uses the track view unless it is current or absent, otherwise a random virtual view. For
        // example, 4 views with Random.value 0.6 give index 2, and the modulo maps a value of 1 to
        // index 0.
        if (_currentDirectorView == _trackDirectorView || _trackDirectorView == null)
        {
            v = virtualDirectorViews[
                Mathf.FloorToInt(virtualDirectorViews.Count * Random.value) % virtualDirectorViews.Count
            ];
        }

        SetDirectorView(v);
        _autoDirectorView.isActive = true;
        _autoDirectorView.lastSwitchTime = Time.time;
    }

    bool RefreshVisibility()
    {
        bool b = false;
        for (int i = 0; i < _previews.Count; i++)
        {
            // b sits after the call so every preview is refreshed instead of stopping at the first
            // true.
            b = _previews[i].RefreshShow() || b;
        }

        return b;
    }

    void ToggleFirstVisible()
    {
        for (int i = 0; i < _previews.Count; i++)
        {
            if (_previews[i].gameObject.activeInHierarchy)
            {
                _previews[i].toggle.isOn = true;
                return;
            }
        }
    }

    private void OnDestroy()
    {
        TransformInterpolator.disableInterpolators = false;
        Globals.Camera.GetComponent<AudioListener>().enabled = true;
        foreach (CineMachineDirectorPreview v in _previews)
        {
            Destroy(v.gameObject);
        }
    }

    protected override void LateUpdate()
    {
        if (!renderView.enabled)
        {
            return;
        }

        if (_currentDirectorView != null)
        {
            ActualCamera = _currentDirectorView.Current;
        }

        base.LateUpdate();
        if (_previews.Count > 0)
        {
            // If RefreshShow returns false for every preview, the first active preview is switched
            // on.
            if (!RefreshVisibility())
            {
                ToggleFirstVisible();
            }

            if (!refreshPreviews)
            {
                return;
            }

            // Refreshes one preview per frame in turn. A failed Refresh moves on to the next
            // preview, for up to three retries, and the index then passes the last one tried. For
            // example, 5 previews at index 4 with 4 and 0 failing: preview 1 is refreshed, and the
            // next frame starts at 2.
            _previewIndex %= _previews.Count;
            int retryCount = 3;
            while (!_previews[_previewIndex].Refresh(_renderer, _nearest) && retryCount > 0)
            {
                retryCount--;
                _previewIndex = (_previewIndex + 1) % _previews.Count;
            }

            _previewIndex = (_previewIndex + 1) % _previews.Count;
        }
    }
}
