/*
 * A selectable entry for one track profile, with a rendered thumbnail. Init turns it on when it
 * matches the selected sequence's ProfileIndex, or when it is profile 0 and nothing is selected;
 * toggling it on sets the editor's profile index. Process builds a preview with CustomTrackRoot,
 * renders it into a RenderTexture sized to the image and destroys the preview. OnDestroy
 * unsubscribes and destroys the texture.
 */
using UnityEngine;
using UnityEngine.UI;
using static VRacer.TrackEditor.CustomTrackSkin;

namespace VRacer.UI.View
{
	public class UITrackProfileItem : MonoBehaviour, IListItemWithImage
	{
		public RawImage img;
		public int index;
		public Vector3 thumbnailEuler;
		public float thumbnailDistance = 1f;
		public Vector3 thumbnailOffset;

		protected RenderTexture _rt;
		VRacer.TrackEditor.CustomTrackSkin.Prop _prop;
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

		public void Init(int i)
		{
			index = i;
			// With no selected sequence, profile 0 is shown as the default choice.
			if (JMonoSingleton<VRacer.TrackEditor.SequenceEditor>.Instance.Selected != null) { VRButton.isOn = JMonoSingleton<VRacer.TrackEditor.SequenceEditor>.Instance.Selected.ProfileIndex == index; } 
			else { VRButton.isOn = index == 0; }
			
			VRButton.onValueChanged.AddListener((x) =>
			{
				if (x)
				{
					JMonoSingleton<VRacer.TrackEditor.SequenceEditor>.Instance.SetProfileIndex(index);
				}
			});
			JMonoSingleton<VRacer.TrackEditor.SequenceEditor>.Instance.OnSelectedChanged += OnSelectedChanged;

		}

		void OnSelectedChanged()
		{
			if (JMonoSingleton<VRacer.TrackEditor.SequenceEditor>.Instance.Selected != null && JMonoSingleton<VRacer.TrackEditor.SequenceEditor>.Instance.Selected.ProfileIndex == index) { VRButton.isOn = true; }
			
		}

		public void Process()
		{
			if (img)
			{
				RectTransform rt = img.GetComponent<RectTransform>();
				// The texture size follows the image's rect rounded to whole pixels, so 127.6 ×
				// 80.2 gives 128 × 80.
				_rt = new RenderTexture(Mathf.RoundToInt(rt.rect.width), Mathf.RoundToInt(rt.rect.height), 1, RenderTextureFormat.ARGB32);
				_rt.name = "UITrackProfileItem";
				Transform root = VRacer.TrackEditor.CustomTrackRoot.BuildProfilePreview(index);

				JMonoSingleton<Livery.DecalScreenshoter>.Instance.RenderObjectToTexture(root, _rt, thumbnailEuler, thumbnailDistance, thumbnailOffset);
				Destroy(root.gameObject);


				img.texture = _rt;
				img.enabled = true;
			}
		}

		void OnDestroy()
		{
			JMonoSingleton<VRacer.TrackEditor.SequenceEditor>.Instance.OnSelectedChanged -= OnSelectedChanged;
			Destroy(_rt);
		}
	}
}
