/*
 * One selectable entry for one side in the track editor's border furniture list, with a rendered
 * thumbnail. Init stores the index and side, syncs the toggle with the SequenceEditor's selected
 * furniture, and writes the choice back when the toggle turns on; later selection events turn the
 * toggle on when they match this entry. Process builds a preview of the range under a temporary
 * root, renders it into a RenderTexture sized to the image and destroys the preview. OnDestroy
 * unsubscribes and destroys the texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
	public class UITrackBorderFurnitureItem : MonoBehaviour, IListItemWithImage
	{
		public RawImage img;
		public int side;
		public int index;
		public Vector3 thumbnailEuler;
		public float thumbnailDistance = 1f;
		public Vector3 thumbnailOffset;

		protected RenderTexture _rt;
		VRacer.TrackEditor.CustomTrackSkin.Prop _prop;
		Toggle _button;

		/// <summary>
		/// Finds the child Toggle on first use and caches it.
		/// </summary>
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

		public void Init(int i, int s)
		{
			side = s;
			index = i;
			// SelectedFurniture.data is indexed by side and holds the furniture index chosen for
			// that side.
			VRButton.isOn = JMonoSingleton<VRacer.TrackEditor.SequenceEditor>.Instance.SelectedFurniture.data[s] == index;
			VRButton.onValueChanged.AddListener((x) =>
			{
				if (x)
				{
					JMonoSingleton<VRacer.TrackEditor.SequenceEditor>.Instance.SetFurnitureIndex(side, index);
				}
			});
			JMonoSingleton<VRacer.TrackEditor.SequenceEditor>.Instance.OnFurnitureSelectedChanged += OnSelectedChanged;
		}

		void OnSelectedChanged()
		{
			// This handler only ever turns the toggle on, never off.
			if (JMonoSingleton<VRacer.TrackEditor.SequenceEditor>.Instance.SelectedFurniture.data[side] == index) { VRButton.isOn = true; }
			
		}

		public void Process()
		{
			
			if (img)
			{
				// Side 1 reads the center library and any other side reads the side library; a
				// null entry hides the image and skips rendering.
				GlobalRange range = side == 1 ?  JMonoSingleton<CustomTrackManager>.Instance.centerRangeLibrary[index] : JMonoSingleton<CustomTrackManager>.Instance.sideRangeLibrary[index];
				if(range == null)
				{
					img.enabled = false;
					return;
				}
				Transform root = new GameObject("_RangeViewerRoot").transform;
				RangeViewer viewer = new RangeViewer();
				viewer.segmentRenderer.SetParent(root);

				GlobalRange ghost = Instantiate(range, root);
				ghost.ForceBothSides();
				// The limits run from 0 to the viewer's segment length, and ForceBothSides changes
				// only this copy, not the library entry.
				ghost.limits = new Vector2(0f, viewer.Length);

				List<DuplicateObject> objs = new List<DuplicateObject>();
				ghost.Refresh(null, objs);

				// sort objs by material
				objs.Sort((x, y) =>
				{
					// Items with the same material are ordered by lengthOnTrack, and different
					// materials by instance id, so each material's items end up next to each
					// other.
					if(x.material == y.material)
					{
						return x.lengthOnTrack.CompareTo(y.lengthOnTrack);
					}
					else
					{
						return x.material.GetInstanceID().CompareTo(y.material.GetInstanceID());
					}
				});

				// Because of the sort, every item that shares objs[0]'s material is at the front,
				// so removing as many items as were matched takes exactly that group. For example,
				// materials A, A, B give a group of 2 and then a group of 1. Each group is built
				// by one DuplicateJob that runs and completes immediately.
				while (objs.Count > 0)
				{
					Material rootMat = objs[0].material;
					List<DuplicateObject> sub = new List<DuplicateObject>();
					for (int i = 0; i < objs.Count; i++)
					{
						if (objs[i].material == rootMat)
						{
							sub.Add(objs[i]);
						}
					}
					objs.RemoveRange(0, sub.Count);
					DuplicateJob job = new DuplicateJob(sub, root);
					job.Run();
					job.Complete();
				}

				RectTransform rt = img.GetComponent<RectTransform>();
				_rt = new RenderTexture(Mathf.RoundToInt(rt.rect.width), Mathf.RoundToInt(rt.rect.height), 1, RenderTextureFormat.ARGB32);
				_rt.name = "UITrackBorderProfileItem";
				JMonoSingleton<Livery.DecalScreenshoter>.Instance.RenderObjectToTexture(root, _rt, thumbnailEuler, thumbnailDistance, thumbnailOffset);


				// Destroy only takes effect at the end of the frame, so the meshes are removed and
				// the root is deactivated right away as well.
				foreach (MeshFilter filter in root.GetComponentsInChildren<MeshFilter>())
				{
					Destroy(filter);
				}

				root.gameObject.SetActive(false);
				Destroy(root.gameObject);


				img.texture = _rt;
				img.enabled = true;
				viewer.Dispose();
			}
		}

		void OnDestroy()
		{
			JMonoSingleton<VRacer.TrackEditor.SequenceEditor>.Instance.OnFurnitureSelectedChanged -= OnSelectedChanged;
			// Destroys the RenderTexture that Process created.
			Destroy(_rt);
		}
	}
}
