/*
 * When enabled, creates one profile item per track profile and adds each to the base class's
 * _queue; when disabled, destroys them through _garbage, so every enable starts from an empty
 * container.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.UI.View
{
	public class UITrackProfileList : LiveryListBase
	{
		public UITrackProfileItem template;
		public Transform container;

		List<GameObject> _garbage = new List<GameObject>();

		public void OnEnable()
		{
			for (int i = 0; i < JMonoSingleton<CustomTrackManager>.Instance.TrackProfileCount; i++)
			{
				UITrackProfileItem itemInstance = Instantiate(template, container);
				itemInstance.Init(i);
				_queue.Add(itemInstance);
				_garbage.Add(itemInstance.gameObject);
			}
		}

		protected override void OnDisable()
		{
			// The base class cleanup runs before the items are destroyed.
			base.OnDisable();
			foreach (GameObject go in _garbage)
			{
				Destroy(go);
			}
			_garbage.Clear();
		}
	}
}
