/*
 * When enabled, creates one prop item per propsLibrary entry and adds each to the base class's
 * _queue. Each item gets the furniture panel controller found on this object or a parent so it can
 * report the chosen prop. OnDisable destroys the items through _garbage, so the list is rebuilt on
 * every enable.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.UI.View
{
	public class UITrackPropList : LiveryListBase
	{
		public UITrackPropItem template;
		public Transform container;

		List<GameObject> _garbage = new List<GameObject>();

		public void OnEnable()
		{
			VRacer.TrackEditor.UITrackEditorFurniturePanelController controller = gameObject.GetComponentInParent<VRacer.TrackEditor.UITrackEditorFurniturePanelController>();
			foreach (VRacer.TrackEditor.CustomTrackSkin.Prop prop in JMonoSingleton<CustomTrackManager>.Instance.propsLibrary)
			{
				UITrackPropItem itemInstance = Instantiate(template, container);
				itemInstance.Init(prop, controller);
				_queue.Add(itemInstance);
				_garbage.Add(itemInstance.gameObject);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			foreach (GameObject go in _garbage)
			{
				Destroy(go);
			}
			_garbage.Clear();
		}
	}
}
