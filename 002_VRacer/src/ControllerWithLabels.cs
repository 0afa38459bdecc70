/*
 * Manages label canvases found anywhere under this controller. ShowLabel writes text into the
 * canvases whose parent name matches a button and tracks which ones hold text. RefreshLabels
 * activates a canvas only when labels are enabled, the canvas holds text and
 * VRController.neverShowControllers is false. Awake collects the canvases once and hides them all.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ControllerWithLabels : JMonoBehaviour
{
	private List<Canvas> _canvas = new List<Canvas>();

	private List<Canvas> _displayedLabels = new List<Canvas>();

	private bool _enableLabels = true;

	public bool EnableLabels
	{
		get
		{
			return _enableLabels;
		}
		set
		{
			_enableLabels = value;
			RefreshLabels();
		}
	}

	private void Awake()
	{
		if (_canvas.Count == 0)
		{
			FindCanvasInChildren(base.transform);
			ClearLabels();
		}
	}

	public void ShowLabel(string button, string text)
	{
		foreach (Canvas item in _canvas)
		{
			// The match is a case-insensitive substring test, so "trigger" matches a parent named
			// "RightTrigger", and every canvas that matches is updated.
			if (item.transform.parent.name.ToLower().Contains(button.ToLower()))
			{
				bool hasText = !string.IsNullOrEmpty(text);
				Text label = item.GetComponentInChildren<Text>();
				label.text = text;
				label.horizontalOverflow = HorizontalWrapMode.Wrap;
				label.verticalOverflow = VerticalWrapMode.Overflow;
				label.resizeTextForBestFit = true;
				label.resizeTextMaxSize = 24;
				// The Contains check keeps a canvas from being listed twice when its label is set
				// again.
				if (hasText && !_displayedLabels.Contains(item))
				{
					_displayedLabels.Add(item);
				}
				// Null or empty text drops the canvas from the displayed set, so the refresh below
				// hides it.
				if (!hasText)
				{
					_displayedLabels.Remove(item);
				}
			}
		}
		RefreshLabels();
	}

	public void ClearLabels()
	{
		_displayedLabels.Clear();
		RefreshLabels();
	}

	public void RefreshLabels()
	{
		foreach (Canvas item in _canvas)
		{
			item.gameObject.SetActive(_enableLabels && _displayedLabels.Contains(item) && !VRController.neverShowControllers);
		}
	}

	private void FindCanvasInChildren(Transform root)
	{
		// Depth-first walk that includes the root itself.
		if (root.GetComponent<Canvas>() != null)
		{
			_canvas.Add(root.GetComponent<Canvas>());
		}
		for (int i = 0; i < root.childCount; i++)
		{
			FindCanvasInChildren(root.GetChild(i));
		}
	}
}
