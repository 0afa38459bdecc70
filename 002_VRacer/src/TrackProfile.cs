/*
 * Slices a preset mesh into cross-section profiles that a track mesh is extruded from. Init reads
 * each material's submesh of the preset renderer. It keeps each triangle edge lying at one z whose
 * third vertex sits further along z, and groups those edges by that z; each group becomes a Part
 * of the Profile at that z. Profiles are then sorted by z and their parts by width, and Refresh
 * pushes the lightmap scale down to every part. AddSection later lays one copy of a Part at a
 * given frame and stitches it to the copy laid just before it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TrackProfile", menuName = "VRacer/TrackProfile", order = 1)]
public class TrackProfile : ScriptableObject
{
	[System.Serializable]
	public class Profile
	{
		[System.Serializable]
		public class Part
		{
			/// <summary>
			/// A part holds its vertices re-indexed from zero, with segments listing them in pairs;
			/// vTile and vTile2 are V units per unit of length, taken from the preset mesh's UV
			/// gradient along z.
			/// </summary>
			public Material material;
			public List<Vector3> vertices = new List<Vector3>();
			public List<Vector2> uvs = new List<Vector2>();
			public List<Vector2> uvs2 = new List<Vector2>();
			public List<int> segments = new List<int>();
			public float vTile;
			public float vTile2;
			public float scaleInLightmap = 2;

			public float Width
			{
				get
				{
					// Needs at least one vertex, since vertices[0] seeds the range; the result is
					// the x extent of the cross-section.
					var minx = vertices[0].x;
					var maxx = minx;
					for (int i=0; i<vertices.Count; ++i)
					{
						minx = Mathf.Min(minx, vertices[i].x);
						maxx = Mathf.Max(maxx, vertices[i].x);
					}
					return maxx - minx;
				}
			}

			float UnwrappedWidth
			{
				get
				{
					// Sums the lengths of all segment edges, each pair of segment indices being
					// one edge.
					float ret = 0;
					for(int i=0; i<segments.Count; i+=2)
						ret += (vertices[segments[i]] - vertices[segments[i+1]]).magnitude;
					return ret;
				}
			}

			public bool isTrackPart = false;

			public Part(Material mat, List<int> seg, Mesh mesh, float tile, float tile2)
			{
				vTile = tile;
				vTile2 = tile2;
				material = mat;
				Vector3[] verticesSrc = mesh.vertices;
				Vector2[] uvsSrc = mesh.uv;
				Vector2[] uvs2Src = mesh.uv2;

				if(uvsSrc.Length != uvs2Src.Length)
					Debug.Log("not same uv on mesh "+mesh.name+" "+uvsSrc.Length+" "+uvs2Src.Length);

				// seg holds pairs of source mesh indices. Each source vertex is copied once and
				// its new index reused, so seg [4,7,7,9] gives vertices [v4,v7,v9] and segments
				// [0,1,1,2].
				Dictionary<int, int> indexUpdate = new Dictionary<int, int>();
				foreach(int i in seg)
				{
					if(!indexUpdate.ContainsKey(i))
					{
						indexUpdate[i] = vertices.Count;
						vertices.Add(verticesSrc[i]);
						uvs.Add(uvsSrc[i]);
						uvs2.Add(uvs2Src[i]);
					}
					segments.Add(indexUpdate[i]);
				}
				
				// Marks the part as track surface when any segment touches or crosses x = 0; the
				// loop stops at the first such segment, so the flag stays true.
				for(int l=0; l<segments.Count/2; l++)
				{
					float xpos1 = vertices[segments[l*2]].x;
					float xpos2 = vertices[segments[l*2+1]].x;
					isTrackPart = (xpos1<=xpos2 && xpos1<=0 && xpos2>=0) ||
									(xpos2<=xpos1 && xpos2<=0 && xpos1>=0);
					if(isTrackPart)
						break;
				}
			}

			public void AddSection(float segmentLength, float initialUVOffset, float lengthFromSegmentStart, int segmentIndex, int segmentCount,
				Vector3 pos, Vector3 up, Vector3 right, List<Vector3> outVertices, List<Vector2> outUvs, List<Vector2> outUv2, List<int> outTriangles)
			{
				// shift is where the copy laid by the previous call starts, which holds only if
				// that call added this same part right before. On the first section it is negative
				// and no triangles are made.
				var shift = outVertices.Count - vertices.Count;

				for(int l=0; l<vertices.Count; l++)
				{
					// Only the V coordinate follows the distance along the track; UV2 V leaves out
					// initialUVOffset.
					outUvs.Add(new Vector2(uvs[l].x, initialUVOffset + lengthFromSegmentStart * vTile));
					outUv2.Add(new Vector2(uvs2[l].x, lengthFromSegmentStart * vTile2));
					// The profile's x and y map onto the right and up axes around pos, and its z
					// is dropped.
					var vertUp = up * vertices[l].y;
					var vertRight = right * vertices[l].x;
					Vector3 v = pos + vertRight + vertUp;
					outVertices.Add(v);
				}
				
				if(outTriangles != null)
				{
					if(shift >= 0)
					{
						for (int seg=0; seg < segments.Count; seg+=2)
						{
							// Each segment edge becomes a quad of two triangles between the
							// previous copy and this one. With 3 vertices and 3 already in the
							// output, shift is 0 and edge (0,1) gives (0,1,3) and (3,1,4).
							outTriangles.Add(segments[seg] + shift);
							outTriangles.Add(segments[seg + 1] + shift);
							outTriangles.Add(segments[seg] + shift + vertices.Count);
							outTriangles.Add(segments[seg] + shift + vertices.Count);
							outTriangles.Add(segments[seg + 1] + shift);
							outTriangles.Add(segments[seg + 1] + shift + vertices.Count);
						}
					}
				}
			}
		}

		/// <summary>
		/// The z plane in the preset mesh this profile was cut from.
		/// </summary>
		public float srcZ;
		public List<Part> parts = new List<Part>();
		public float scaleInLightmap = 2f;

		/// <summary>
		/// Both default to 1. Init overwrites trackWidth from a track part, but only raises
		/// borderWidth, so it never drops below 1.
		/// </summary>
		public float trackWidth = 1f;
		public float borderWidth = 1f;

		public Profile()
		{
		}

		public Profile(float z)
		{
			srcZ = z;
		}

		public void Refresh()
		{
			foreach(var part in parts)
			{
				part.scaleInLightmap = scaleInLightmap;
			}
		}
	}

	public MeshRenderer preset;

	public List<Profile> profiles;

	public void Init()
	{
		profiles = new List<Profile>();
		Dictionary<float, Profile> profilesSrc = new Dictionary<float, Profile>();
		
		// The preset must carry a MeshFilter; material index mindex is read as submesh mindex.
		Mesh presetMesh = preset.GetComponent<MeshFilter>().sharedMesh;
		Vector3[] meshVerts = presetMesh.vertices;
		Vector2[] meshUvs = presetMesh.uv;
		Vector2[] meshUv2s = presetMesh.uv2;
		
		for(int mindex=0; mindex<preset.sharedMaterials.Length; ++mindex)
		{
			List<int> segments = new List<int>();
			var m_Triangles = presetMesh.GetTriangles(mindex);
			Dictionary<float, List<int>> cutSegments = new Dictionary<float, List<int>>();
			Dictionary<float, float> driftUV = new Dictionary<float, float>();
			Dictionary<float, float> driftUV2 = new Dictionary<float, float>();
			
			for (int i = 0; i < m_Triangles.Length; i += 3)
			{
				float z1 = meshVerts[m_Triangles[i]].z;
				float z2 = meshVerts[m_Triangles[i + 1]].z;
				float z3 = meshVerts[m_Triangles[i + 2]].z;
				
				// Z values are compared exactly, so cut edges must share the same z. A triangle
				// with all three z equal matches here but fails z1 < z3, so it is skipped.
				if(z1 == z2)
				{
					// avoid input triangle to short segment...
					if(z1 < z3)
					{
						// build segments
						if(!cutSegments.ContainsKey(z1))
							cutSegments[z1] = new List<int>();
						// Only the edge at the lower z is kept, so each strip between two cuts
						// adds one edge to the near cut and none to the far one.
						cutSegments[z1].Add(m_Triangles[i]);
						cutSegments[z1].Add(m_Triangles[i+1]);

						// UV & UV2 drift
						if(!driftUV.ContainsKey(z1))
							driftUV[z1] = (meshUvs[m_Triangles[i+2]].y - meshUvs[m_Triangles[i]].y)/(z3-z1);
						if(!driftUV2.ContainsKey(z1))
							driftUV2[z1] = (meshUv2s[m_Triangles[i+2]].y - meshUv2s[m_Triangles[i]].y)/(z3-z1);
					}
				}
				else if(z2 == z3)
				{
					if(z2 < z1)
					{
						// build segments
						if(!cutSegments.ContainsKey(z2))
							cutSegments[z2] = new List<int>();
						cutSegments[z2].Add(m_Triangles[i+1]);
						cutSegments[z2].Add(m_Triangles[i+2]);
						
						// UV & UV2 drift
						if(!driftUV.ContainsKey(z2))
							driftUV[z2] = (meshUvs[m_Triangles[i]].y - meshUvs[m_Triangles[i+1]].y)/(z1-z2);
						if(!driftUV2.ContainsKey(z2))
							driftUV2[z2] = (meshUv2s[m_Triangles[i]].y - meshUv2s[m_Triangles[i+1]].y)/(z1-z2);
					}
				}
				else if(z3 == z1)
				{
					if(z3 < z2)
					{
						// build segments
						if(!cutSegments.ContainsKey(z3))
							cutSegments[z3] = new List<int>();
						cutSegments[z3].Add(m_Triangles[i+2]);
						cutSegments[z3].Add(m_Triangles[i]);
						
						// UV & UV2 drift
						if(!driftUV.ContainsKey(z3))
							driftUV[z3] = (meshUvs[m_Triangles[i+1]].y - meshUvs[m_Triangles[i+2]].y)/(z2-z3);
						if(!driftUV2.ContainsKey(z3))
							driftUV2[z3] = (meshUv2s[m_Triangles[i+1]].y - meshUv2s[m_Triangles[i+2]].y)/(z2-z3);
					}
				}
				else
				{
					// Triangles with no edge at a single z are logged and add nothing.
					Debug.LogError("face not aligned with Z axis...");
				}
			}
			
			foreach(var pair in cutSegments)
			{
				// Parts from every material that share a z are merged into one Profile.
				if(!profilesSrc.ContainsKey(pair.Key))
					profilesSrc[pair.Key] = new Profile(pair.Key);
				Profile.Part part = new Profile.Part (preset.sharedMaterials [mindex], pair.Value, presetMesh, driftUV[pair.Key], driftUV2[pair.Key]);
				profilesSrc[pair.Key].parts.Add(part);
				if(part.isTrackPart)
				{
					// With several track parts at one z, the last one's width wins.
					profilesSrc[pair.Key].trackWidth = part.Width;
				}
				else
				{
					profilesSrc[pair.Key].borderWidth = Mathf.Max(profilesSrc[pair.Key].borderWidth, part.Width);
				}
			}
		}
		
		foreach(var pair in profilesSrc)
		{
			profiles.Add(pair.Value);
		}

		// Dictionary order is not defined, so profiles are sorted by z to put them in mesh order.
		profiles.Sort( delegate(Profile x, Profile y) { return x.srcZ.CompareTo(y.srcZ); });
		foreach(var profile in profiles)
		{
			// Parts end up narrowest first.
			profile.parts.Sort( delegate(Profile.Part x, Profile.Part y) { return x.Width.CompareTo(y.Width); });
		}

		Refresh();
	}

	public void Refresh()
	{
		foreach(var profile in profiles)
			profile.Refresh();
	}
}
