/*
 * Binds a Unity Toggle to a shared integer property so that a group of toggles works as a
 * single-choice picker. Turning a toggle on writes its _id into the property, and each change to
 * the property switches on only the toggle whose _id matches.
 */
using Meltetor;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
	public class IntToggle : JMonoBehaviour
	{
		protected PropertyController<int> _prop;
		protected Toggle _toggle;
		protected int _id;

		protected void InitToggle(PropertyController<int> prop, bool interactable = true)
		{
			_prop = prop;
			_toggle = GetComponentInChildren<Toggle>();
			_toggle.group = GetComponentInParent<ToggleGroup>();
			_toggle.isOn = false;
			_toggle.interactable = interactable;
			// The listener reads _id when it fires, not when it is added, so subclasses may set
			// _id after InitToggle returns. Only switching on writes the property; switching off
			// writes nothing.
			_toggle.onValueChanged.AddListener(x => {
				if (x)
					_prop.Value = _id;
			});
			_prop.OnValueChanged += OnValueChanged;
		}

		private void OnValueChanged(int o)
		{
			_toggle.isOn = o == _id;
		}

		/// <summary>
		/// Unsubscribes before destroying, so later property changes no longer reach this toggle.
		/// </summary>
		public void Dispose()
		{
			_prop.OnValueChanged -= OnValueChanged;
			transform.SetParent(null);
			Destroy(gameObject);
		}
	}

}
