/*
 * When enabled, fills the container with one furniture item per library entry for this side and
 * adds each to the base class's _queue; when disabled, destroys them all. Nothing is built if the
 * SequenceEditor has no selected furniture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.UI.View
{
	public class UITrackBorderFurnitureList : LiveryListBase
	{
		public UITrackBorderFurnitureItem template;
		public Transform container;

		List<GameObject> _garbage = new List<GameObject>();
		public int side;

		public void OnEnable()
		{
			if(JMonoSingleton<VRacer.TrackEditor.SequenceEditor>.Instance.SelectedFurniture == null)
			{
				return;
			}

			for (int i = 0; i < JMonoSingleton<CustomTrackManager>.Instance.TrackBorderFurnitureCount(side); i++)
			{
				UITrackBorderFurnitureItem itemInstance = Instantiate(template, container);
				itemInstance.Init(i, side);
				_queue.Add(itemInstance);
				_garbage.Add(itemInstance.gameObject);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// _garbage holds the created objects, so they are destroyed here and the list is
			// rebuilt on the next enable.
			foreach (GameObject go in _garbage)
			{
				Destroy(go);
			}
			_garbage.Clear();
		}
	}
}
