/*
 * Gives option controllers a helper that turns one template toggle into a radio group, one toggle
 * per value.
 */
using System.Collections.Generic;
using Meltetor.UI;
using UnityEngine;
using UnityEngine.UI;


namespace VRacer.UI.View {

	public class OptionsPropertyController : JMonoBehaviour {

		/// <summary>
		/// Clones the first Toggle under r once for each extra value, then binds each toggle to
		/// prop with its value. A label of "*" shows the bare number. Otherwise "*" inside the
		/// label is replaced. For example, values {1, 3} with "* laps" give "1 laps" and "3 laps".
		/// </summary>
		protected void Prepare(Transform r, PropertyController<int> prop, List<int> values, string label) {
			// dupe
			var toggle = r.GetComponentInChildren<Toggle>();
			var forButton = new List<Toggle> {toggle};

			for(int i = 1; i < values.Count; i++) {
				forButton.Add(Instantiate(toggle, toggle.transform.parent));
			}

			for(int i = 0; i < values.Count; i++) {
				var v = values[i];
				string l = label == "*" ? v.ToString() : label.Replace("*", v.ToString());
				RadioBinder.Bind(forButton[i].gameObject, prop, v, l);
			}
		}

	}
}
