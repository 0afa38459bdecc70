/*
 * Shows a photo from the photo panel manager inside a frame, keeping the image's aspect ratio and
 * setting the frame height to fit it. Start records the frame width, hooks Load to OnPhotoReady
 * and registers; enabling and disabling then register and unregister the panel, while OnDestroy
 * drops the photo listener.
 */
using UnityEngine;

using UnityEngine.UI;

namespace Meltetor {
public class UIPhotoPanel : JMonoBehaviour {
	public RectTransform frame;
	public RawImage img;
	public GameObject tip;

	IPhotoPanelManager _mgr;
	float _maxWidth;

	void Start () {
		// Read once before any resize, so every photo is fitted to the frame's original width.
		_maxWidth = frame.rect.size.x;
		img.enabled = false;
		_mgr = JServices.Get<IPhotoPanelManager> ();
		_mgr.OnPhotoReady += Load;
		_mgr.Register (this);
	}

	void OnEnable () {
		// On first activation OnEnable runs before Start, so _mgr is still null and registration
		// waits for Start.
		if (_mgr != null) {
			_mgr.Register (this);
		}
	}

	void OnDisable () {
		if (_mgr != null) {
			_mgr.Unregister (this);
		}
	}

	void OnDestroy () {
		if (JServices.Exists <IPhotoPanelManager> ()) {
			JServices.Get<IPhotoPanelManager> ().OnPhotoReady -= Load;
		}
	}

	void Load (Texture2D tex) {
		img.texture = tex;
		img.enabled = true;
		RectTransform tr = img.GetComponent<RectTransform> ();
		tr.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, tex.width);
		tr.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, tex.height);
		// Multiplying by 1f avoids integer division; a 1920x1080 texture gives about 1.78, so an
		// 800-wide frame becomes 450 high.
		var a = tex.width * 1f / tex.height;
		img.GetComponent<AspectRatioFitter> ().aspectRatio = a;
		frame.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, _maxWidth / a);
		tip.SetActive (false);
	}
}
}
