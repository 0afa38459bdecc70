using System;
using UnityEngine;

/// <summary>
/// A widget of a VR list.
/// </summary>
public interface IWidgetVR {
}

/// <summary>
/// A VR list widget bound to data of type T, set up with its index.
/// </summary>
public interface IWidgetVR<T> : IWidgetVR {
	event Action<T> onSelected;
	void SetUp (T data, int index);
	void OnSelectionChanged (T selection);
	void Dispose ();
}
