using System.Collections.Generic;
using UnityEngine;
using VRacer.DataModel;

namespace VRacerStart
{
    /// <summary>
    /// The track scenes (TrackDesc.scene) are art that is not in the commit: one builder serves
    /// every track scene the data names with a blank placeholder holding what the game finds in a
    /// track scene: the Track with its start position, its curve mesh (a closed ring road, on the
    /// track layer with its collider, between borders, inside a track limit) and its speed data (the
    /// rows of pickups), the reverse Track on the same road, and the switch to the neon look.
    /// </summary>
    public static partial class Scenes
    {
        private const float RingRadius = 150f;
        private const float RoadHalfWidth = 8f;
        private const float LimitHalfWidth = 40f;
        private const float BorderEdge = 60f;
        private const int RingPoints = 120;

        private static void RegisterTracks()
        {
            foreach (TrackDesc desc in Load<TrackDescData>("Settings/Tracks").tracks)
            {
                EngineHost.RegisterScene(desc.scene, BuildTrack);
            }
        }

        private static void BuildTrack()
        {
            GameObject root = New("Track");
            Mesh road = RingStrip(-RoadHalfWidth, RoadHalfWidth);

            GameObject curve = New("TrackCurve", root.transform);
            curve.layer = LayerMask.NameToLayer("Track");
            Add<MeshFilter>(curve, f => f.sharedMesh = road);
            Add<MeshRenderer>(curve);
            Add<MeshCollider>(curve, c => c.sharedMesh = road);

            // the road that stays on when the curve is hidden: the same ring, with its collider
            GameObject ground = New("Road", root.transform);
            ground.layer = LayerMask.NameToLayer("Track");
            Add<MeshFilter>(ground, f => f.sharedMesh = road);
            Material asphalt = new Material(Shader.Find("Unlit/Color")) { name = "Road" };
            Add<MeshRenderer>(ground, r => r.sharedMaterial = asphalt);
            Add<MeshCollider>(ground, c => c.sharedMesh = road);
            // the neon look (mine attack, eliminator): the road's material and the sky swapped
            Add<TrackMaterialSwitch>(root, m =>
            {
                m.pairs.Add(new Meltetor.MaterialList.NormalNeonPair { normal = asphalt, neon = new Material(Shader.Find("Unlit/Color")) { name = "RoadNeon" } });
                m.data = ScriptableObject.CreateInstance<TrackMaterialSwitchData>();
                m.data.skybox = new Material(Shader.Find("Skybox/Procedural")) { name = "NeonSky" };
            });

            // the borders each side of the road (they slow the bikes down), reaching past the track
            // limit: a bike on a border beyond the limit is put back on the road
            foreach (float side in new[] { -1f, 1f })
            {
                GameObject border = New("Border", root.transform);
                border.layer = LayerMask.NameToLayer("TrackBorder");
                Add<MeshCollider>(border, c => c.sharedMesh = side < 0 ? RingStrip(-BorderEdge, -RoadHalfWidth) : RingStrip(RoadHalfWidth, BorderEdge));
            }
            GameObject limit = New("TrackLimit", root.transform);
            limit.layer = LayerMask.NameToLayer("TrackLimit");
            Add<MeshCollider>(limit, c => c.sharedMesh = RingStrip(-LimitHalfWidth, LimitHalfWidth));

            // the start line, on the ring where the road begins, facing the way the road runs
            Transform start = New("StartPosition", root.transform).transform;
            start.position = new Vector3(RingRadius, 0f, 0f);
            start.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);

            BuildTrackViews(root.transform);

            TrackSpeedData speed = ScriptableObject.CreateInstance<TrackSpeedData>();
            foreach (int segment in new[] { 20, 60, 100 })
            {
                PickupNodeData row = new PickupNodeData { count = 3, pickupType = new List<Pickup> { Pickup.RandomWeapon, Pickup.Turbo, Pickup.RandomWeapon } };
                speed.nodes.Add(new SpeedNode { type = SpeedNode.Type.Pickup, nearestTrackSegment = segment, position = RingPoint(segment, 0f), data = row });
            }
            Add<Track>(root, t =>
            {
                t.startPosition = start;
                t.trackCurve = curve.GetComponent<MeshFilter>();
                t.speedData = speed;
            });
            BuildAds(root);

            // the reverse layout (the tracks the data marks reverse): the same road ridden the
            // other way, from the same line
            GameObject reverse = New("TrackReverse");
            Transform reverseStart = New("StartPosition", reverse.transform).transform;
            reverseStart.position = start.position;
            reverseStart.rotation = Quaternion.LookRotation(-Vector3.forward, Vector3.up);
            Add<Track>(reverse, t =>
            {
                t.reverse = true;
                t.startPosition = reverseStart;
                t.trackCurve = curve.GetComponent<MeshFilter>();
                t.speedData = speed;
            });
        }

        /// <summary>A ring strip of quads from left to right metres off the centre line (outward positive), u across it (0 left, 1 right), v along it, run counter-clockwise seen from above.</summary>
        private static Mesh RingStrip(float left, float right)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> triangles = new List<int>();
            for (int i = 0; i <= RingPoints; i++)
            {
                vertices.Add(RingPoint(i, left));
                vertices.Add(RingPoint(i, right));
                uvs.Add(new Vector2(0f, (float)i / RingPoints));
                uvs.Add(new Vector2(1f, (float)i / RingPoints));
                if (i > 0)
                {
                    int a = 2 * i - 2;
                    triangles.AddRange(new[] { a, a + 2, a + 1, a + 1, a + 2, a + 3 });
                }
            }
            Mesh mesh = new Mesh();
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>A point of the ring at a point index, side metres to the right of the centre line (outward).</summary>
        private static Vector3 RingPoint(int index, float side)
        {
            float a = index % RingPoints * Mathf.PI * 2f / RingPoints;
            return new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * (RingRadius + side);
        }
    }
}
