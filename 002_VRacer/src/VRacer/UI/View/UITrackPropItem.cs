/*
 * A selectable entry for one prop in the library; toggling it on writes the prop's id into the
 * furniture panel controller's libId. Process renders the prop's prefab into a RenderTexture sized
 * to the image, using a fixed view angle with the prop's own thumbnail distance and offset, and
 * OnDestroy destroys that texture.
 */
using UnityEngine;
using UnityEngine.UI;
using VRacer.TrackEditor;
using static VRacer.TrackEditor.CustomTrackSkin;

namespace VRacer.UI.View
{
	public class UITrackPropItem : MonoBehaviour, IListItemWithImage
	{
		public RawImage img;
		public int index;
		public Vector3 thumbnailEuler = new Vector3(20, 45, 0);

		protected RenderTexture _rt;
		Prop _prop;
		Toggle _button;

		public Toggle VRButton
		{
			get
			{
				if(_button == null)
				{
					_button = GetComponentInChildren<Toggle>();
				}
				return _button;
			}
		}

		/// <summary>
		/// Must be called before Process, which reads _prop.
		/// </summary>
		public void Init(Prop prop, UITrackEditorFurniturePanelController ctrl)
		{
			_prop = prop;
			index = prop.id;
			VRButton.onValueChanged.AddListener((x) =>
			{
				if (x)
				{
					ctrl.libId = index;
				}
			});
		}

		public void Process()
		{
			if (img)
			{
				RectTransform rt = img.GetComponent<RectTransform>();
				_rt = new RenderTexture(Mathf.RoundToInt(rt.rect.width), Mathf.RoundToInt(rt.rect.height), 1, RenderTextureFormat.ARGB32);
				_rt.name = "UILiveryItem";
				JMonoSingleton<Livery.DecalScreenshoter>.Instance.RenderObjectToTexture(_prop.prefab, _rt, thumbnailEuler, _prop.thumbnailDistance, _prop.thumbnailOffset);
				img.texture = _rt;
				img.enabled = true;

			}
		}

		void OnDestroy()
		{
			Destroy(_rt);
		}
	}
}
