/*
 * Draws ribbon trails behind this transform using ring-buffer meshes. Trail starts a new
 * TrailObject and tells the previous one to die whenever the transform jumps more than maxDistance
 * in one frame, which includes the first frame after enabling. Each frame it updates every segment
 * and drops the oldest once that one has disposed itself. Each TrailObject owns a mesh of size
 * quads under a shared root object and writes a new edge every slicingDistance of travel, wrapping
 * so that new edges overwrite the oldest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Trail : MonoBehaviour
{
	public Material mat;
	public float width = 1;
	public int size = 25;
	public float slicingDistance = 0.7f;

	List<TrailObject> _trails = new List<TrailObject>();
	Vector3 _previousPos;
	public float maxDistance = 5;

	void OnDisable()
	{
		foreach (var trail in _trails) trail.Dispose();
		_trails.Clear();
	}

	void OnEnable()
	{
		// Setting the previous position 1000 units up forces a fresh trail on the next LateUpdate,
		// unless maxDistance exceeds 1000.
		_previousPos = transform.position + Vector3.up * 1000;
	}

	void LateUpdate()
	{
		float distance = (transform.position - _previousPos).magnitude;
		if (distance > maxDistance)
		{
			if (_trails.Count > 0) _trails[_trails.Count - 1].Die();
			_trails.Add(new TrailObject(mat, size, transform, width, slicingDistance));
		}
		_previousPos = transform.position;
		if (_trails.Count > 0)
		{
			// Only the oldest entry is checked, so at most one is removed per frame.
			if (_trails[0].IsDisposed) _trails.RemoveAt(0);
			for (int i = 0; i < _trails.Count; i++) _trails[i].Update();
		}
	}

	public class TrailObject
	{
		GameObject _go;
		Mesh _mesh;
		Vector3[] _vertices;
		Vector2[] _uvs;
		int[] _tris;
		Transform _driver;
		float _slicingDistance = 0.7f;
		float _width;
		float _progress;
		int _vCount;

		int _index = 0;
		int _previousIndex = 0;
		int _span = 0;

		/// <summary>
		/// Shared by every TrailObject and created on the first construction.
		/// </summary>
		static Transform _trailRoot = null;
		bool _disposed = false;
		bool _dead = false;
		int _remainingFrames;
		Vector3 _previousPosition;
		bool _begin = true;

		public bool IsDisposed => _disposed;

		public TrailObject(Material mat, int size, Transform driver, float width, float slicingDistance = 0.7f)
		{
			_slicingDistance = slicingDistance;
			_driver = driver;
			_width = width;
			if (_trailRoot == null) _trailRoot = new GameObject("_trailRoot").transform;
			_go = new GameObject("Trail");
			_go.transform.SetParent(_trailRoot);
			var rend = _go.AddComponent<MeshRenderer>();
			rend.sharedMaterial = mat;

			rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			rend.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;

			_mesh = new Mesh();
			_go.AddComponent<MeshFilter>().sharedMesh = _mesh;
			// Each edge has two vertices: the bottom one at the driver and the top one offset by
			// driver.up * width.
			_vCount = size * 2;
			_vertices = new Vector3[_vCount];
			_uvs = new Vector2[_vCount];
			_tris = new int[_vCount * 3];
			int current = 0;
			for (int i = 0; i < size; i++)
			{
				// Each i builds the quad between edge i and edge i+1; indices wrap modulo _vCount.
				// For example, with size 25, i = 24 gives triangles 48,49,0 and 1,0,49.
				_tris[current++] = (i * 2 + 0) % _vCount;
				_tris[current++] = (i * 2 + 1) % _vCount;
				_tris[current++] = (i * 2 + 2) % _vCount;
				_tris[current++] = (i * 2 + 3) % _vCount;
				_tris[current++] = (i * 2 + 2) % _vCount;
				_tris[current++] = (i * 2 + 1) % _vCount;
			}
			for (int i = 0; i < _vCount; i++)
			{
				// All vertices start at a single point, so the mesh draws nothing until the driver
				// moves.
				_vertices[i] = _driver.position;
			}
			_mesh.vertices = _vertices;
			_mesh.uv = _uvs;
			_mesh.triangles = _tris;
			_mesh.RecalculateBounds();

			_previousPosition = _driver.position;
		}

		public void Update()
		{
			// A dying trail stops extending and counts down size frames before disposing itself.
			if (_dead && !_disposed)
			{
				_remainingFrames--;
				if (_remainingFrames == 0) Dispose();
				return;
			}

			float distance = (_previousPosition - _driver.position).magnitude;
			bool updateUVs = false;
			while (distance >= _slicingDistance)
			{
				// Lerping by slicingDistance/distance places each edge exactly slicingDistance
				// along the path; for example, moving 2.1 with slicing 0.7 adds edges at 0.7, 1.4
				// and 2.1.
				Vector3 position = Vector3.Lerp(_previousPosition, _driver.position, _slicingDistance / distance);
				_vertices[_index * 2 + 0] = position;
				_vertices[_index * 2 + 1] = position + _driver.up * _width;
				// V is the race time when a TimeManager exists, otherwise the time since level
				// load, and 0 on the first update.
				float time = JMonoSingleton<TimeManager>.Exists ? JMonoSingleton<TimeManager>.Instance.CurrentRaceTime : Time.timeSinceLevelLoad;
				_uvs[_index * 2 + 0] = new Vector2(0, _begin ? 0 : time);
				_uvs[_index * 2 + 1] = new Vector2(1, _begin ? 0 : time);
				updateUVs = true;

				// The next edge is collapsed onto the new one, and the edge after that has its top
				// set to its bottom, so no quad joins the newest edge to the oldest.
				_vertices[((_index + 1) * 2 + 0) % _vCount] = position;
				_vertices[((_index + 1) * 2 + 1) % _vCount] = position;
				_vertices[((_index + 2) * 2 + 1) % _vCount] = _vertices[((_index + 2) * 2 + 0) % _vCount];
				_previousIndex = _index;
				_previousPosition = position;
				_index = (_index + 1) % (_vCount / 2);
				distance = (_previousPosition - _driver.position).magnitude;
			}
			if (distance < _slicingDistance)
			{
				// Between slices, the last written edge follows the driver live and the next slot
				// stays collapsed onto it.
				_vertices[_previousIndex * 2 + 0] = _driver.position;
				_vertices[_previousIndex * 2 + 1] = _driver.position + _driver.up * _width;
				_vertices[_index * 2 + 0] = _driver.position;
				_vertices[_index * 2 + 1] = _driver.position;
			}
			_begin = false;
			_mesh.vertices = _vertices;
			if (updateUVs) _mesh.uv = _uvs;
			_mesh.RecalculateBounds();
		}

		public void Die()
		{
			_remainingFrames = _vCount / 2;
			_dead = true;
		}

		public void Dispose()
		{
			_disposed = true;
			// The mesh was created in code, so it is destroyed separately from the GameObject.
			UnityEngine.Object.Destroy(_go);
			UnityEngine.Object.Destroy(_mesh);
		}
	}
}
