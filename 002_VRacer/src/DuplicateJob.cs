/*
 * Merges placed copies of meshes into one combined mesh under a root transform. Each
 * DuplicateObject holds a source mesh, material, local-to-world matrix and, when it comes from a
 * GlobalRange, its distance along the track and its side. The constructor caches each distinct
 * mesh's arrays. Run appends every copy's transformed vertices, UVs and offset indices to shared
 * lists. Complete must follow Run: it builds the Mesh and hangs it on a new child GameObject.
 */
using System.Collections.Generic;
using UnityEngine;


public class DuplicateObject
{
	public ITrackSequence trackSequence;
	public Mesh mesh;
	public Material material;
	public Matrix4x4 localToWorldMatrix;
	public float lengthOnTrack;
	public bool rightSide;

	public ObjectSettings settings;
	public GlobalRange gRange;
	public float zAxisScaling;

	/// <summary>
	/// Mesh and material are read as shared assets from the MeshFilter and MeshRenderer on t.
	/// </summary>
	public DuplicateObject (ITrackSequence tSequence, Transform t, Matrix4x4 matrix, float lengthOnTrack, bool rightSide, float zScaling, GlobalRange range, ObjectSettings oSettings)
	{
		trackSequence = tSequence;
		zAxisScaling = zScaling;
		gRange = range;
		settings = oSettings;
		localToWorldMatrix = matrix;
		mesh = t.GetComponent<MeshFilter> ().sharedMesh;
		material = t.GetComponent<MeshRenderer> ().sharedMaterial;
		this.lengthOnTrack = lengthOnTrack;
		this.rightSide = rightSide;
	}
}

public class DuplicateJob : JobBase, IJob
{
	List<DuplicateObject> input;
	List<Vector3> vertices = new List<Vector3>();
	List<Vector2> uvs = new List<Vector2>();
	List<int> indices = new List<int>();
	Transform root;
	/// <summary>
	/// Filled once per distinct mesh, so Run reads cached arrays for every copy.
	/// </summary>
	Dictionary<Mesh,System.Tuple<Vector3[],Vector2[],int[]>> dic = new Dictionary<Mesh, System.Tuple<Vector3[], Vector2[], int[]>> ();

	Material _overrideMaterial;
	public DuplicateJob (List<DuplicateObject> input, Transform root, Material overrideMaterial = null)
	{
		_overrideMaterial = overrideMaterial;
		this.root = root;
		this.input = input;
		foreach( var it in input )
		{
			if( !dic.ContainsKey( it.mesh) )
				dic[it.mesh] = new System.Tuple<Vector3[], Vector2[], int[]>(it.mesh.vertices, it.mesh.uv, it.mesh.triangles);
		}
		
	}

	public void Run()
	{
		foreach( var it in input )
		{
			// Index of this copy's first vertex in the combined list, added to each of its
			// triangle indices.
			int from = vertices.Count;
			Vector3[] verts = dic[it.mesh].Item1;
			Vector2[] uvss = dic[it.mesh].Item2;
			int[] triangles = dic[it.mesh].Item3;
			// Zero UVs keep the UV list as long as the vertex list.
			if( uvss.Length == 0 )
				uvss = new Vector2[verts.Length];

			if( it.gRange == null )
			{
				for( int j = 0; j < verts.Length; j++ )
				{					
					vertices.Add( it.localToWorldMatrix.MultiplyPoint3x4( verts[j] ) );
				}
				//uvss might be empty for non unity primitives
		}
		else			{
			
			for( int j = 0; j < verts.Length; j++ )
			{					
				Vector3 vertPos = it.localToWorldMatrix.MultiplyPoint3x4( verts[j] );

				// The scaled z plus lengthOnTrack is the distance along the track; z is then
				// cleared, so only x and y reach WorldPosition as a lateral and vertical offset.
				vertPos += (Vector3)it.settings.positionOffset;
				vertPos.z *= it.zAxisScaling;
				float globalTrackLength = it.lengthOnTrack + vertPos.z;
				// A scale with x or y at zero is ignored rather than flattening the copy.
				if ( it.settings.scale.x * it.settings.scale.y != 0 )
				{
					vertPos = Vector3.Scale( vertPos, it.settings.scale );
				}
				vertPos.z = 0;
				// Left copies are mirrored in x; 2 and -1 match the side values GlobalRange passes
				// for right and left.
				if( !it.rightSide )
					vertPos.x *= -1;

				vertices.Add( it.trackSequence.WorldPosition( globalTrackLength, vertPos, it.rightSide ? 2f : -1f ) );
			}
		}
			uvs.AddRange( uvss );
			// Mirroring flips facing, so left copies swap the last two indices: right emits
			// (0,1,2), left emits (0,2,1).
			int indicesOffset = it.rightSide ? 1 : 2;
			for ( int j = 0; j < triangles.Length; j+= 3)
			{
				indices.Add(from + triangles[j]);
				indices.Add(from + triangles[j+indicesOffset]);
				indices.Add(from + triangles[j+3-indicesOffset]);
			}
		}
	}
	/// <summary>
	/// Complete is called when the job is completed.
	/// </summary>
	public void Complete()
	{
		// Nothing was emitted, so no GameObject is made.
		if( vertices.Count == 0 )
			return;
		if( vertices.Count != uvs.Count )
		{
			Debug.Log(string.Format("verts={0} and uvs={1} on compositeRoot={2}",vertices.Count,uvs.Count,root.name));
		}

		var m = new Mesh();
		// Above 65534 vertices the mesh uses 32-bit indices.
		m.indexFormat = vertices.Count > 65534 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
		m.SetVertices( vertices );
		m.SetIndices( indices, MeshTopology.Triangles, 0 );
		m.SetUVs( 0, uvs );
		m.RecalculateNormals();
		var go = new GameObject();
		var mf = go.AddComponent<MeshFilter>();
		mf.sharedMesh = m;
		var mr = go.AddComponent<MeshRenderer>();
		// The override material replaces the first copy's material; the name always comes from the
		// first copy's material.
		mr.sharedMaterial = _overrideMaterial != null ? _overrideMaterial : input[0].material;
		go.transform.SetParent( root );
		go.layer = root.gameObject.layer;
		go.name = input[0].material.name;
	}

	#region implemented IJob
	/// <summary>
	/// Each IJob member forwards to the JobBase field of the same name.
	/// </summary>
	float IJob.submissionTime {
		get {
			return base.submissionTime;
		}
		set {
			base.submissionTime = value;
		}
	}
	float IJob.startTime {
		get {
			return base.startTime;
		}
		set {
			base.startTime = value;
		}
	}
	float IJob.endTime {
		get {
			return base.endTime;
		}
		set {
			base.endTime = value;
		}
	}
	float IJob.completeStartTime {
		get {
			return base.completeStartTime;
		}
		set {
			base.completeStartTime = value;
		}
	}
	float IJob.completeTime {
		get {
			return base.completeTime;
		}
		set {
			base.completeTime = value;
		}
	}
	string IJob.name {
		get {
			return base.name;
		}
		set {
			base.name = value;
		}
	}
	int IJob.type {
		get {
			return base.type;
		}
		set {
			base.type = value;
		}
	}
	int IJob.id {
		get {
			return base.id;
		}
		set {
			base.id = value;
		}
	}
	int IJob.worker {
		get {
			return base.worker;
		}
		set {
			base.worker = value;
		}
	}
	float IJob.priority {
		get {
			return base.priority;
		}
		set {
			base.priority = value;
		}
	}
	#endregion

}
