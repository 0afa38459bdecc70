/*
 * Singleton that holds per-mode button mappings, the declared triggers looked up by id, and a
 * stack of help types. Components push a help type when enabled and pop it when disabled. After
 * each change RefreshHelpers clears every controller's labels and applies the HelpMappings
 * matching the top of the stack. Label text is localized under the "controllers." key prefix.
 * Current returns the gamepad mapping when local settings select a gamepad.
 */
using System;
using System.Collections.Generic;
using Meltetor.UI;
using UnityEngine;
using UnityEngine.XR;

public class VRControllerInput : JMonoSingleton<VRControllerInput>
{
	public enum HelpType
	{
		Pause0,
		Pause1,
		Pause2,
		Pause3,
		Pause4,
		Pause5,
		Pause6,
		Pause7,
		UI = 10,
		None,
		Calibration,
		Photo,
		PhotoTweak,
		Garage,
		Livery,
		LiveryPaint,
		LiveryDecal
	}

	public enum Hand
	{
		Both,
		Left,
		Right,
		Main,
		Other
	}

	[Serializable]
	public class Mapping
	{
		public VRController.Mode mode;

		public string[] fire;

		public string[] pause;

		public string[] energy;
	}

	[Serializable]
	public class HelpMapping
	{
		[Serializable]
		public class Map
		{
			public Hand hand;

			public string helper;

			public string label;

			/// <summary>
			/// Splits on commas without trimming, so "A,B" puts the same label on two parts.
			/// </summary>
			public string[] Get => helper.Split(',');
		}

		public HelpType type;

		public string tip;

		public List<Map> mapping;

		/// <summary>
		/// Clears each controller's labels, then applies the matching entries. Both always matches.
		/// Left and Right match by XR node, Main matches the main controller, and Other matches the
		/// rest.
		/// </summary>
		public void Apply()
		{
			foreach (VRController controller in VRController.Controllers)
			{
				controller.Labels.ClearLabels();
				foreach (Map item in mapping)
				{
					if (item.hand != Hand.Both && (item.hand != Hand.Left || controller.node != XRNode.LeftHand) && (item.hand != Hand.Right || controller.node != XRNode.RightHand) && (item.hand != Hand.Main || !controller.IsMain) && (item.hand != Hand.Other || controller.IsMain))
					{
						continue;
					}
					string[] array = item.Get;
					foreach (string text in array)
					{
						controller.Labels.ShowLabel(text, JMonoSingleton<LocalizationManager>.Instance.Get("controllers." + item.label));
					}
				}
				controller.EnableLabels = true;
			}
		}

		/// <summary>
		/// Only Both, Left and Right entries apply here; Main and Other entries are skipped.
		/// </summary>
		public void ApplyToController(VRController v)
		{
			v.Labels.ClearLabels();
			foreach (Map item in mapping)
			{
				if (item.hand != Hand.Both && (item.hand != Hand.Left || v.node != XRNode.LeftHand) && (item.hand != Hand.Right || v.node != XRNode.RightHand))
				{
					continue;
				}
				string[] array = item.Get;
				foreach (string text in array)
				{
					v.Labels.ShowLabel(text, JMonoSingleton<LocalizationManager>.Instance.Get("controllers." + item.label));
				}
			}
			v.EnableLabels = true;
		}

		/// <summary>
		/// Applies every entry regardless of hand.
		/// </summary>
		public void ApplyToControllerWithLabels(ControllerWithLabels c)
		{
			c.ClearLabels();
			foreach (Map item in mapping)
			{
				string[] array = item.Get;
				foreach (string text in array)
				{
					c.ShowLabel(text, JMonoSingleton<LocalizationManager>.Instance.Get("controllers." + item.label));
				}
			}
			c.EnableLabels = true;
		}
	}

	public List<Mapping> mappings;

	public VRRayController mouseRay;

	[SerializeField]
	private Mapping _current;

	[SerializeField]
	private Mapping _gamepad;

	public GameObject gamePadModel;

	public bool enableRecenter = true;

	public bool RightHandPointer = true;

	public bool PointingAtMenu;

	public bool CanChangeController;

	public bool showSeatedExperienceLabel = true;

	public bool enableKeyboardShortcutsInVRMode;

	private float threshold = 0.9f;

	public List<VRTriggerOld> vrTriggers = new List<VRTriggerOld>();

	private VRTriggerOld _leftTrigger;

	private VRTriggerOld _rightTrigger;

	private VRTriggerOld _xboxValidationButton = new VRTriggerOld();

	public List<HelpMapping> helpMappings = new List<HelpMapping>();

	/// <summary>
	/// Help types in push order; only the last one decides which labels are shown.
	/// </summary>
	private List<HelpType> _stacked = new List<HelpType>();

	/// <summary>
	/// Read by Current; GetTriggerById reads _current directly, so the gamepad setting does not
	/// affect trigger ids.
	/// </summary>
	protected Mapping Current
	{
		get
		{
			if (JMonoSingleton<LocalSettingsManager>.Instance.Settings.IsGamePad)
			{
				return _gamepad;
			}
			return _current;
		}
	}

	public event Action OnMainControllerChanged;

	public float GetAxis(string axisName)
	{
		return Input.GetAxis(axisName);
	}

	public VRTriggerOld LeftTrigger
	{
		get
		{
			// A failed lookup leaves the field null, so the search and error log repeat on the
			// next access.
			if (_leftTrigger == null)
			{
				_leftTrigger = GetTriggerById("LeftTrigger");
			}
			return _leftTrigger;
		}
	}

	public VRTriggerOld RightTrigger
	{
		get
		{
			if (_rightTrigger == null)
			{
				_rightTrigger = GetTriggerById("RightTrigger");
			}
			return _rightTrigger;
		}
	}

	public VRTriggerOld XBoxControllerValidationButton => _xboxValidationButton;

	public VRTriggerOld GetTriggerById(string id)
	{
		string text = id;
		// In Index mode, ids containing "Grip" get an "Index" suffix, so "LeftGrip" becomes
		// "LeftGripIndex".
		if (_current.mode == VRController.Mode.Index && id.Contains("Grip"))
		{
			text += "Index";
		}
		// Linear search; the first trigger with a matching id wins, and no match logs an error and
		// returns null.
		for (int i = 0; i < vrTriggers.Count; i++)
		{
			if (vrTriggers[i].id == text)
			{
				return vrTriggers[i];
			}
		}
		Debug.LogError("Undeclared trigger: " + text);
		return null;
	}

	public void NotifyMainControllerChanged()
	{
		if (this.OnMainControllerChanged != null)
		{
			this.OnMainControllerChanged();
		}
	}

	public void PopHelpers(HelpType type)
	{
		// Removes every occurrence of the type, not just the top. Stepping i back keeps the
		// element that shifted into the removed slot. The helpers are refreshed even when nothing
		// was removed.
		for (int i = 0; i < _stacked.Count; i++)
		{
			if (_stacked[i] == type)
			{
				base.JLog("Pop helpers " + type.ToString());
				_stacked.RemoveAt(i);
				i--;
			}
		}
		RefreshHelpers();
	}

	public void PushHelpers(HelpType type)
	{
		// A type already on top is not pushed again, but it can still appear lower down. For
		// example, [UI, Photo] plus UI gives [UI, Photo, UI], and popping UI leaves [Photo].
		if (_stacked.Count == 0 || _stacked[_stacked.Count - 1] != type)
		{
			base.JLog("Push helpers " + type.ToString());
			_stacked.Add(type);
			RefreshHelpers();
		}
	}

	private void RefreshHelpers()
	{
		if (VRController.Controllers == null)
		{
			return;
		}
		VRController[] controllers = VRController.Controllers;
		foreach (VRController vRController in controllers)
		{
			// Returns as soon as a controller has no labels. Controllers earlier in the array are
			// already cleared at that point, and nothing is applied.
			if (vRController.Labels == null)
			{
				return;
			}
			vRController.Labels.ClearLabels();
		}
		base.JLog("RefreshHelpers " + _stacked.Count);
		// An empty stack leaves all labels cleared.
		if (_stacked.Count == 0)
		{
			return;
		}
		HelpType helpType = _stacked[_stacked.Count - 1];
		// Each Apply clears labels first, so when several mappings share the top type, only the
		// last one's labels remain.
		foreach (HelpMapping helpMapping in helpMappings)
		{
			if (helpMapping.type == helpType)
			{
				helpMapping.Apply();
			}
		}
	}

	public void RefreshHelpersOnAdditionalControllerModels(VRController v, HelpType type)
	{
		v.Labels.ClearLabels();
		// ApplyToController also clears first, so the last mapping of the given type wins.
		foreach (HelpMapping helpMapping in helpMappings)
		{
			if (helpMapping.type == type)
			{
				helpMapping.ApplyToController(v);
			}
		}
	}

	public void RefreshHelpersOnControllerWithLabels(ControllerWithLabels c, HelpType type)
	{
		c.ClearLabels();
		foreach (HelpMapping helpMapping in helpMappings)
		{
			if (helpMapping.type == type)
			{
				helpMapping.ApplyToControllerWithLabels(c);
			}
		}
	}
}
