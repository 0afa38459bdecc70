/*
 * Drives one selectable preview tile for a director view. Init makes a render texture the size of
 * the tile's RawImage and shows it there, puts the toggle in the parent ToggleGroup, and calls
 * onSelect when the toggle turns on. RefreshShow decides whether the tile is shown and reports
 * whether it is the selected, visible tile. Refresh then aims a shared camera along the view's
 * current virtual camera and renders into this tile's texture. The texture belongs to this
 * component and is destroyed in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Cinemachine;
using Meltetor;
using Meltetor.UI;

public class CineMachineDirectorPreview : MonoBehaviour
{
    public LocalizedText label;
    public RawImage img;
    public Toggle toggle;

    private IDirectorView _view;
    private RenderTexture _rt;
    public IDirectorView View
    {
        get { return _view; }
    }
    private IRaceReplayManager _replayManager;

    public void Init(IDirectorView view, Action<IDirectorView> onSelect)
    {
        _replayManager = JServices.Get<IRaceReplayManager>();

        gameObject.name = view.Name;
        label.key = view.Name;
        toggle.group = transform.GetComponentInParent<ToggleGroup>();
        _view = view;
        // The size is read once at Init, so a 200.4 x 99.6 rect gives a 200 x 100 texture with a
        // 24-bit depth buffer; later layout changes do not resize it.
        _rt = new RenderTexture(Mathf.RoundToInt(img.rectTransform.rect.size.x), Mathf.RoundToInt(img.rectTransform.rect.size.y), 24, RenderTextureFormat.ARGB32);
        _rt.name = "DirectorPreview";
        img.texture = _rt;
        toggle.onValueChanged.AddListener((bool x) =>
        {
            if (x)
                onSelect.Invoke(_view);
        });
    }

    public bool RefreshShow()
    {
        // A live multiplayer race or a started replay counts as in race, and the tile is active
        // only when its view's inRace flag matches that state.
        bool showView = 
            (Globals.GameType == GameType.MultiPlayer && 
             JMonoSingleton<MultiGameStateController>.Instance.GameState == MultiGameState.Race) 
            || _replayManager.ReplayStarted;
        gameObject.SetActive(_view.inRace == showView);

        if (toggle.isOn && gameObject.activeInHierarchy)
            return true;
        return false;
    }

    public bool Refresh(Camera _renderer, int nearest)
    {
        if (!gameObject.activeInHierarchy)
            return false;

        // The target texture is assigned even when the view yields no camera, and true is still
        // returned because the tile is active.
        _renderer.targetTexture = _rt;

        var vcam = _view.Refresh(nearest);
        if (vcam != null)
        {
            _renderer.transform.position = vcam.transform.position;
            _renderer.transform.rotation = vcam.transform.rotation;
            _renderer.fieldOfView = vcam.m_Lens.FieldOfView;
            _renderer.nearClipPlane = vcam.m_Lens.NearClipPlane;
            _renderer.farClipPlane = vcam.m_Lens.FarClipPlane;
            RefreshWhenInView.TryRefresh(_renderer);
            _renderer.Render();
        }

        return true;
    }

    private void OnDestroy()
    {
        Destroy(_rt);
    }
}
