/*
 * Turns preset track and border meshes into cross-section profiles for extrusion along a path.
 * Parse finds, in each submesh, edges at a single z that begin a strip toward larger z, keeps them
 * as vertex pairs and measures how V changes per unit z. Each Part compacts those vertices and
 * normalizes x to 0..1. AddSection then emits one cross-section at a time, stitching it to the
 * previous one. Init must run before the profile lists are used.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TrackEditorProfile", menuName = "VRacer/TrackEditorProfile", order = 1)]
public class TrackEditorProfile : ScriptableObject {
	[System.Serializable]
	public class Profile
	{
		[System.Serializable]
		public class Part
		{
			public Material material;
			
			public List<Vector3> vertices = new List<Vector3>();
			public List<Vector2> uvs = new List<Vector2>();
			public List<Vector2> uvs2 = new List<Vector2>();
			public List<int> segments = new List<int>();
			
			public float vTile;
			public float vTile2;
			public float scaleInLightmap = 2;
			public Part (Material mat, List<int> seg, Mesh mesh, float tile, float tile2)
			{
				vTile = tile;
				vTile2 = tile2;
				material = mat;
				Vector3[] verts = mesh.vertices;
				Vector2[] uvss = mesh.uv;
				Vector2[] uvss2 = mesh.uv2;
				if( uvss.Length != uvss2.Length )
					Debug.Log("not same uv on mesh "+mesh.name + " "+ uvss.Length.ToString()+" "+uvss2.Length.ToString());
				Dictionary<int,int> translation = new Dictionary<int, int>();
				// translation maps a mesh index to its compact index, so a vertex shared by two
				// edges is copied once while segments stays in pairs.
				foreach( int i in seg )
				{
					if( !translation.ContainsKey(i))
					{
						translation[i] = vertices.Count;
						vertices.Add(verts[i]);
						uvs.Add(uvss[i]);
						uvs2.Add(uvss2[i]);
					}
					segments.Add( translation[i] );
				}
				// x becomes the fraction across the profile: with x from -2 to 2, a vertex at 1
				// maps to 0.75; y keeps mesh units.
				float x = vertices[0].x;
				float mx = x;
				for ( int j = 0; j < vertices.Count; j++) {
					x = Mathf.Min( x, vertices[j].x );
					mx = Mathf.Max( mx, vertices[j].x );
				}
				for (int j = 0; j < vertices.Count; j++)
				{
					Vector3 v = vertices[j];
					v.x = (vertices[j].x - x)/(mx-x);
					vertices[j] = v;
				}
			}
			public void AddSection(float initialUVOffset, float lengthFromSegmentStart, Vector3 leftPos, Vector3 rightPos, Vector3 up, List<Vector3> outVertices, List<Vector2> outUvs, List<Vector2> outUv2, List<int> outTriangles, bool invertWinding = false)
			{
			// Taken before appending, offset is where the previous section's vertices start; it is
			// negative until an earlier section exists, so the first section adds no triangles.
			int offset = outVertices.Count - vertices.Count;
			for ( int i = 0; i < vertices.Count; i++)
				{
					// V grows with lengthFromSegmentStart times vTile plus initialUVOffset; the
					// second set gets no offset.
					Vector2 v = new Vector2(uvs[i].x, initialUVOffset + lengthFromSegmentStart * vTile);
					outUvs.Add(v);
					Vector2 v2 = new Vector2(uvs2[i].x, lengthFromSegmentStart * vTile2);
					outUv2.Add(v2);
				// Normalized x places the vertex between leftPos and rightPos, and y lifts it
				// along up.
				Vector3 vertex = Vector3.Lerp(leftPos, rightPos, vertices[i].x) + up * vertices[i].y;
					outVertices.Add(vertex);
				}
				if (outTriangles != null && offset >= 0 )
				{
					// Each edge (a,b) joins previous and current sections in two triangles: with 4
					// profile vertices and offset 0, (a, b, a+4) and (a+4, b, b+4); invertWinding
					// reverses each.
					for ( int i = 0; i < segments.Count; i += 2 )
					{
						if( invertWinding )
						{
							outTriangles.Add(segments[i + 1] + offset);
							outTriangles.Add(segments[i] + offset);
							outTriangles.Add(segments[i] + offset + vertices.Count);
							outTriangles.Add(segments[i + 1] + offset);
							outTriangles.Add(segments[i] + offset + vertices.Count);
							outTriangles.Add(segments[i + 1] + offset + vertices.Count);
						}
						else
						{
							outTriangles.Add(segments[i] + offset);
							outTriangles.Add(segments[i + 1] + offset);
							outTriangles.Add(segments[i] + offset + vertices.Count);
							outTriangles.Add(segments[i] + offset + vertices.Count);
							outTriangles.Add(segments[i + 1] + offset);
							outTriangles.Add(segments[i + 1] + offset + vertices.Count);
						}
					}
				}
			}
		}

		public List<Part> parts = new List<Part>();
		public float srcZ;
		public float scaleInLightmap = 2;

		public Profile(){}
		public Profile(float z){srcZ = z;}



		public void Refresh()
		{
			foreach( var it in parts )
				it.scaleInLightmap = scaleInLightmap;
		}
	}

	public MeshRenderer[] tracks;
	public MeshRenderer[] borders;
	public List<Profile> trackProfiles;
	public List<Profile> borderProfiles;

	/// <summary>
	/// Rebuilds both lists from scratch, one profile per renderer.
	/// </summary>
	public void Init()
	{
		trackProfiles = new List<Profile>();
		borderProfiles = new List<Profile>();
		foreach( var it in tracks )
			trackProfiles.Add( Parse(it));
		foreach( var it in borders )
			borderProfiles.Add( Parse(it));		
	}

	Profile Parse( MeshRenderer preset )
	{
		var mesh = preset.GetComponent<MeshFilter>().sharedMesh;
		var vertices = mesh.vertices;
		var uvs = mesh.uv;
		var uvs2 = mesh.uv2;
		Profile p = new Profile();
		// One Part per material slot, built from that submesh's triangles.
		for( int sub = 0; sub < preset.sharedMaterials.Length; sub++ )
		{
			var t = mesh.GetTriangles( sub );
			List<int> segments = new List<int>();
			// The tile factors start at 0 and are worked out from the first recorded edge.
			float vv = 0;
			float vv2 = 0;
			for( int i = 0; i < t.Length; i+=3 )
			{
				float zzLast = vertices[t[i]].z;
				float zz = vertices[t[i+1]].z;
				float zzNext = vertices[t[i+2]].z;
				// Each branch finds the two vertices sharing a z and keeps that edge, in triangle
				// order, only when the third lies at larger z. Example: V rising 0 to 2 as z goes
				// 0 to 4 gives vv = 0.5; a zero result is recomputed from a later edge.
				if( zzLast == zz )
				{
					if( zzLast < zzNext )
					{
						segments.Add(t[i]);
						segments.Add(t[i+1]);
						if( vv == 0)
							vv = (uvs[t[i+2]].y - uvs[t[i]].y) / ( zzNext - zzLast);
						if( vv2 == 0)
							vv2 = (uvs2[t[i+2]].y - uvs2[t[i]].y) / ( zzNext - zzLast);
					}
				}
				else if( zz == zzNext )
				{
					if( zz < zzLast )
					{
						segments.Add(t[i+1]);
						segments.Add(t[i+2]);
						if( vv == 0)
							vv = (uvs[t[i]].y - uvs[t[i+1]].y) / ( zzLast - zz);
						if( vv2 == 0)
							vv2 = (uvs2[t[i]].y - uvs2[t[i+1]].y) / ( zzLast - zz);
					}
				}
				else if( zzNext == zzLast )
				{
					if( zzNext < zz )
					{
						segments.Add(t[i+2]);
						segments.Add(t[i]);
						if( vv == 0)
							vv = (uvs[t[i+1]].y - uvs[t[i+2]].y) / ( zz - zzNext );
						if( vv2 == 0)
							vv2 = (uvs2[t[i+1]].y - uvs2[t[i+2]].y) / ( zz - zzNext );
					}
				}
				else 
					Debug.LogError("face not aligned with Z axis...");
			}
			var part = new Profile.Part( preset.sharedMaterials[sub], segments, mesh, vv, vv2 );
			p.parts.Add( part );
		}
		return p;
	}

	/// <summary>
	/// Pushes each profile's lightmap scale into its parts.
	/// </summary>
	public void Refresh()
	{
		foreach( var it in trackProfiles )
			it.Refresh();
		foreach( var it in borderProfiles )
			it.Refresh();
	}
}
