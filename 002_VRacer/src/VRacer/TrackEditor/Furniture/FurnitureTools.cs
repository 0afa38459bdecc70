/*
 * Declares track furniture types: a side choice and a mesh-based object duplicated under a
 * transform root.
 */
using UnityEngine;

namespace VRacer.TrackEditor.Furniture
{
	public enum Side
	{
        Both,
        Left,
		Right
	}

	public interface IDuplicateObject
	{
		Mesh Mesh { get; }
		Material Material { get; }

		/// <summary>
		/// Turns one vertex into an offset, a world-up offset, a z offset along the track and a
		/// side value.
		/// </summary>
		void Transform(Vector3 vertex, out Vector3 offset, out Vector3 worldUpOffset, out float zOffsetOnTrack, out float side);
		bool InvertWinding { get; }
		float SortCriteria { get; }
		bool IsCollider { get; }
		TrackHeightMode HeightMode { get; }
		float AbsoluteHeight { get; }

		void DuplicateObjects(Transform root);
	}
}
