/*
 * Shows a preview of the livery from one of several cameras and shares a photo of it. Enabling the
 * panel creates a 1920x1080 render texture and, when a logo canvas is set, a hidden copy of it
 * carrying the profile name. It then renders the first view. Disabling destroys both, so each
 * opening starts fresh. Next cycles the cameras, wrapping to the first after the last.
 */
using DG.Tweening;
using Livery;
using UnityEngine;
using UnityEngine.UI;

public class LiveryPhotoPanel : MonoBehaviour {
    private RenderTexture _rt;

    public RawImage result;
    public Material fillAlpha;

    public Camera[] views;
    public int viewIndex = 0;
    public Canvas canvasForLogos;

    private Canvas _canvas;
    public GameObject shareMessage;

    private void OnEnable() {
        shareMessage.SetActive(false);
        if (canvasForLogos) {
            _canvas = Instantiate(canvasForLogos);
            _canvas.GetComponentInChildren<Text>().text = Globals.Profile.name;
            _canvas.gameObject.SetActive(false);
        }

        viewIndex = 0;
        _rt = new RenderTexture(1920, 1080, 1, RenderTextureFormat.ARGB32);
        _rt.name = "LiveryPhotoPanel";
        result.texture = _rt;

        Render();
    }

    private void OnDisable() {
        Destroy(_rt);
        if (_canvas) {
            Destroy(_canvas.gameObject);
        }
    }

    public void Next() {
        viewIndex = (viewIndex + 1) % views.Length;
        Render();
    }

    void Render() {
        JMonoSingleton<DecalScreenshoter>.Instance.RenderToTexture(_rt, views[viewIndex]);
    }

    public void Share() {
        PhotoRenderer photo = new PhotoRenderer(fillAlpha);

        photo.Share(views[viewIndex], 1920, 1080, _canvas);

        shareMessage.SetActive(true);
        Sequence s = DOTween.Sequence();
        // The share confirmation stays visible for five seconds, then this sequence hides it.
        s.AppendInterval(5);
        s.AppendCallback(() => shareMessage.SetActive(false));
    }
}
