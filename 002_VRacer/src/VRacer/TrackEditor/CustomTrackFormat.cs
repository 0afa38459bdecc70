/*
 * Stores a custom track as save data (segment records, furniture groups, props) and converts it to
 * live scene objects and back. PostLoad builds segment components from the save records and
 * appends an end connector, and RefreshSegments links those segments and places each one after the
 * segment before it. GenerateFurniture instantiates range prefabs along the track and batches
 * their duplicated objects per material into scheduled jobs. PrepareSave copies live segment state
 * back into the save lists, and ToJSON, Serialize and Clone each call it first. Serialize and
 * Deserialize pair JSON with Base64 compression.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using Meltetor.VR;
using CallaVia.TrackEditor;
using Object = UnityEngine.Object;

namespace VRacer.TrackEditor
{
    [Serializable]
    public class CustomTrackFormat
    {
        public string id = "0";
        public string author;
        public int skin;
        public string name;
        public bool published;
        /// <summary>
        /// JSON ignores this property, so only the save records in segments are written; the live
        /// list stays empty until PostLoad runs.
        /// </summary>
        [JsonIgnore]
        public List<CustomSegmentBase> Segments
        {
            get { return _segments; }
        }
        /// <summary>
        /// These save records are what JSON writes; they lag behind the live segments until
        /// PrepareSave copies them back.
        /// </summary>
        public List<CustomSegmentBase.SaveSegment> segments = new List<CustomSegmentBase.SaveSegment>();
        public List<SegmentFurniture> furniture = new List<SegmentFurniture>();
        public List<CustomTrackProp> props = new List<CustomTrackProp>();

        /// <summary>
        /// Each range prefab's Refresh fills this list during CreateRange, and GenerateFurniture
        /// empties it as it batches the entries into duplicate jobs.
        /// </summary>
        private List<DuplicateObject> _objectsToDuplicate = new List<DuplicateObject>();
        /// <summary>
        /// This object owns the root of all generated furniture, and ClearFurniture destroys it.
        /// </summary>
        private Transform furnitureRoot;

        private List<CustomSegmentBase> _segments = new List<CustomSegmentBase>();

        /// <summary>
        /// Rebuilds live segment components under root from the save records, then registers them
        /// with the manager and lets each furniture group bind to them.
        /// </summary>
        public void PostLoad(Transform root)
        {
            _segments.Clear();
            foreach (var segment in segments)
            {
                // Any other type id loads as a straight, so a record with type 7 still yields a
                // Straight.
                var type = segment.type == 1 || segment.type == 2 ? segment.type : 0;
                CustomSegmentBase s = Create(root, type, _segments.Count);
                s.Load(segment);
                _segments.Add(s);
            }

            //Fix dummy track
            if (_segments.Count == 0)
            {
                // An empty track gets one straight with default values, because the end connector
                // below needs at least one segment.
                CustomSegmentBase s = Create(root, 0, _segments.Count);
                s.data.FixDefaultValues();
                _segments.Add(s);
            }

            // Appends the end connector (type -1) and passes the last real segment so the
            // connector takes its profile index.
            _segments.Add(Create(root, -1, _segments.Count, _segments[_segments.Count - 1]));
            CustomTrackManager.Instance.SetSegments(_segments);

            foreach (var furnitureGroup in furniture)
            {
                furnitureGroup.PostLoad(_segments);
            }
        }

        public void RefreshSegments()
        {
            // The first segment is refreshed on its own because it anchors the chain and the
            // placement loop below starts at index 1.
            _segments[0].Refresh();

            for (int i = 0; i < _segments.Count; i++)
            {
                // The links wrap around: with 3 segments, segment 0's previous is (0 - 1 + 3) % 3
                // = 2 and segment 2's next is 0.
                _segments[i].next = _segments[(i + 1) % _segments.Count];
                _segments[i].previous = _segments[(i - 1 + _segments.Count) % _segments.Count];
            }

            //reorganize
            for (int i = 1; i < _segments.Count; i++)
            {
                // Segments must run in ascending order, because each takes its roll, height and
                // pose from a predecessor that has already been refreshed.
                var segment = _segments[i];
                segment.inRoll = segment.previous.data.outRoll;

                segment.heightController.SmoothIn(segment.previous.heightController);

                // Puts the segment at the point that its predecessor's WorldPosition returns for
                // heightPos 1 and forward 0.5.
                segment.transform.position =
                    segment.previous.WorldPosition(heightPos : 1, forward: 0.5f);

                // Scaling by (1, 0, 1) drops the vertical part of the predecessor's forward
                // direction, so the segment turns only about the up axis.
                segment.transform.LookAt(segment.transform.position +
                                         Vector3.Scale(new Vector3(1, 0, 1),
                                             segment.previous.WorldForward(heightPos: 1, 0.5f)), Vector3.up);

                segment.Refresh();
            }
        }

        /// <summary>
        /// Furniture groups save first, using the current live segments.
        /// </summary>
        public void PrepareSave()
        {
            foreach (var furnitureGroup in furniture)
            {
                furnitureGroup.PrepareSave(_segments);
            }
    
            // With no live segments, the existing save records stay as they are, so a track that
            // was never loaded still keeps its data.
            if (_segments.Count == 0) return;

            segments.Clear();

            foreach (var segment in _segments)
            {
                // The end connector is skipped because PostLoad rebuilds it on every load.
                if (segment.Type == -1) continue;
                segment.CleanPickups();
                segments.Add(segment.Save());
            }
        }

        /// <summary>
        /// Adds a segment component to a new GameObject named by type and count (type 1 with count
        /// 3 gives "L_3"). It then parents the object to root, gives it root's layer and resets its
        /// local transform.
        /// </summary>
        public CustomSegmentBase Create(Transform root, int type, int count, CustomSegmentBase previous = null)
        {
            CustomSegmentBase segment = null;

            switch (type)
            {
                // Type -1 is the end connector, which stores the first segment's transform, so
                // _segments must already hold at least one entry.
                case -1:
                    segment = new GameObject($"C_{count}").AddComponent<EndConnector>();
                    (segment as EndConnector).startSegment = _segments[0].transform;
                    if (previous != null)
                    {
                        segment.ProfileIndex = previous.ProfileIndex;
                    }
                    break;
                case 0:
                    segment = new GameObject($"S_{count}").AddComponent<Straight>();
                    break;
                case 1:
                    segment = new GameObject($"L_{count}").AddComponent<Loop>();
                    break;
                case 2:
                    segment = new GameObject($"J_{count}").AddComponent<Jump>();
                    break;
            }
            segment.Init();
            segment.transform.SetParent(root);
            segment.gameObject.layer = root.gameObject.layer;
            segment.transform.localPosition = Vector3.zero;
            segment.transform.localRotation = Quaternion.identity;
            segment.transform.localScale = Vector3.one;
            return segment;
        }

        /// <summary>
        /// Clears the composite parts and destroys the meshes of all mesh filters, inactive ones
        /// included, before destroying the root; a mesh is a separate object that is not freed
        /// along with its GameObject.
        /// </summary>
        public void ClearFurniture()
        {
            if (furnitureRoot)
            {
                var parts = furnitureRoot.GetComponentsInChildren<CompositePart>();
                foreach (CompositePart part in parts)
                {
                    part.Clear();
                }

                var meshFilters = furnitureRoot.GetComponentsInChildren<MeshFilter>(true);
                foreach (var meshFilter in meshFilters)
                {
                    Object.Destroy(meshFilter.sharedMesh);
                }
                Object.Destroy(furnitureRoot.gameObject);
                furnitureRoot = null;
            }
        }

        /// <summary>
        /// Registers the live segments, drops invalid furniture groups and, if none remain, creates
        /// one empty group per segment except the last, then refreshes the last group.
        /// </summary>
        public void VerifyFurniture()
        {
            CustomTrackManager.Instance.SetSegments(_segments);
            for (int i = 0; i < furniture.Count - 1; i++)
            {
                if (!furniture[i].IsValid)
                {
                    furniture.RemoveAt(i);
                    // Stepping i back after RemoveAt makes the next pass re-check the entry that
                    // shifted into slot i.
                    i--;
                }
            }

            if (furniture.Count == 0)
            {
                // Stops before the last segment, which after PostLoad is the end connector; each
                // new group stores its segment index in i.
                for (int i = 0; i < Segments.Count - 1; i++)
                {
                    SegmentFurniture empty = new SegmentFurniture(Segments[i]);
                    empty.i = i;
                    furniture.Add(empty);
                }
            }

            //ultimo
            furniture[furniture.Count - 1].RefreshSegment();
        }

        /// <summary>
        /// Rebuilds all furniture under a fresh FurnitureRoot: range prefabs for each side, then
        /// one duplicate job per material, then the optional wall collider. It reads furniture[0],
        /// so at least one furniture group must exist.
        /// </summary>
        public Transform GenerateFurniture(Transform root, bool generateWallCollider = true, Material overrideMaterial = null)
        {
            ClearFurniture();

            furnitureRoot = new GameObject("FurnitureRoot").transform;
            furnitureRoot.SetParent(root);
            furnitureRoot.gameObject.layer = root.gameObject.layer;
            furnitureRoot.localPosition = Vector3.zero;
            furnitureRoot.localRotation = Quaternion.identity;
            furnitureRoot.localScale = Vector3.one;

            WallCollider wallCollider = null;
            if (generateWallCollider)
            {
                wallCollider = new WallCollider();
            }
            // There are three sides: side 1 uses the center library, and sides 0 and 2 use the
            // side library, with side 0 mirrored.
            for (var side = 0; side < 3; side++)
            {
                float startRange = 0;
                float endRange = startRange;
                var firstIndex = furniture[0].data[side];
                // Consecutive groups with the same library index on this side merge into one range
                // that ends at the last group's EndLengthOnTrack. For example, indices 2, 2, 5
                // with ends 10, 20, 30 give index 2 over 0–20 and index 5 over 20–30.
                for (var i = 0; i < furniture.Count; i++)
                {
                    var saveData = furniture[i];
                    var newIndex = saveData.data[side];
                    if (newIndex == firstIndex) // mismo grupo
                    {
                        endRange = saveData.EndLengthOnTrack();
                        // A run that reaches the last group is emitted here, which also covers a
                        // track with only one group.
                        if (i >= furniture.Count - 1)
                        {
                            CreateRange(wallCollider, firstIndex, startRange, endRange, furnitureRoot, side);
                            break;
                        }
                    }
                    else
                    {
                        // The index changed, so the previous run is emitted and a new run starts
                        // where it ended.
                        CreateRange(wallCollider, firstIndex, startRange, endRange, furnitureRoot, side);
                        startRange = endRange;
                        endRange = saveData.EndLengthOnTrack();
                        firstIndex = newIndex;
                        if (i == furniture.Count - 1)
                        {
                            CreateRange(wallCollider, firstIndex, startRange, endRange, furnitureRoot, side);
                        }
                    }
                }
            }

            // Sorting by material instance id, then by length on track, brings all entries of one
            // material together at the front of the list, and the RemoveRange below depends on
            // that.
            _objectsToDuplicate.Sort((x, y) =>
            {
                if (x.material == y.material)
                {
                    return x.lengthOnTrack.CompareTo(y.lengthOnTrack);
                }

                return x.material.GetInstanceID().CompareTo(y.material.GetInstanceID());
            });

            while (_objectsToDuplicate.Count > 0)
            {
                Material mat = _objectsToDuplicate[0].material;
                List<DuplicateObject> list = new List<DuplicateObject>();
                for (var j = 0; j < _objectsToDuplicate.Count; j++)
                {
                    if (_objectsToDuplicate[j].material == mat)
                    {
                        list.Add(_objectsToDuplicate[j]);
                    }
                }
                // Removing the first list.Count entries takes exactly this batch, because after
                // the sort its entries form the leading block.
                _objectsToDuplicate.RemoveRange(0, list.Count);
                // Each material's objects go into one DuplicateJob, along with overrideMaterial.
                JobManager.Schedule(new DuplicateJob(list, furnitureRoot, overrideMaterial));
            }
            if (wallCollider != null)
            {
                // The collider is built only after every range has added to it, using
                // CompositeRoot's default material and track border layer.
                wallCollider.Build(furnitureRoot, CompositeRoot.DefaultMaterial, CompositeRoot.trackBorderLayer);
            }

            wallCollider = null;
            return furnitureRoot;
        }

        /// <summary>
        /// Instantiates the range prefab for one library index on one side and lets it fill the
        /// wall collider and the duplicate list over the span from startRange to endRange.
        /// </summary>
        private void CreateRange(WallCollider wall, int index, float startRange, float endRange,
            Transform furnitureRoot, int side)
        {
            // Index 0 on the center side produces no prefab.
            if (index == 0 && side == 1) return;

            var list = side == 1
                ? CustomTrackManager.Instance.centerRangeLibrary
                : CustomTrackManager.Instance.sideRangeLibrary;

            // An index past the end of the library gives null, and the range is skipped.
            var prefab = list.ElementAtOrDefault(index);
            if (prefab == null) return;

            var global = Object.Instantiate(prefab, furnitureRoot);
            if (side == 0)
            {
                global.Mirror();
            }
            
            global.transform.localPosition = Vector3.zero;
            global.transform.localRotation = Quaternion.identity;
            global.transform.localScale = Vector3.one;
            // The limits hold the track span, for example (20, 30) for the second run in the
            // example above.
            global.limits = new Vector2(startRange, endRange);
            global.Refresh(wall, _objectsToDuplicate);
        }

        /// <summary>
        /// Frees the generated furniture, destroys the live segment objects and disposes each
        /// prop's instance.
        /// </summary>
        public void Dispose()
        {
            ClearFurniture();
            
            if (_segments != null )
            {
                foreach (var segment in _segments)
                {
                    Object.Destroy(segment.gameObject);
                }
            }

            for (int i = 0; i < props.Count; i++)
            {
                props[i].Dispose();
            }
        }

        public void InitId()
        {
            // Unity's integer Random.Range leaves out its max, so ids run from 100000 to
            // Int32.MaxValue - 2 and are stored as text.
            id = UnityEngine.Random.Range(100000, Int32.MaxValue - 1).ToString();
        }

        /// <summary>
        /// Reverses Serialize by decompressing the Base64 text to JSON and parsing it; in the
        /// editor the JSON is also logged.
        /// </summary>
        public static CustomTrackFormat Deserialize(string s)
        {
            if (Application.isEditor)
                Debug.Log("track data= " + Zipper.DecompressStringFromBase64(s));
            return FromJSON(Zipper.DecompressStringFromBase64(s));
        }

        /// <summary>
        /// If parsing throws, it logs an error and returns null, so callers must check the result.
        /// </summary>
        public static CustomTrackFormat FromJSON(string s)
        {
            CustomTrackFormat resp = null;
            try
            {
                resp = JsonConvert.DeserializeObject<CustomTrackFormat>(s);
            }
            catch (Exception)
            {
                Debug.LogError("Error trying to read custom track");
            }

            return resp;
        }

        /// <summary>
        /// Produces the compressed Base64 JSON that Deserialize reads.
        /// </summary>
        public string Serialize()
        {
            return Zipper.CompressStringToBase64(ToJSON());
        }

        /// <summary>
        /// Saves live state first, then writes the public fields as indented JSON; Segments is
        /// marked ignored, and Json.NET skips private fields by default.
        /// </summary>
        public string ToJSON()
        {
            PrepareSave();
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Formatting = Formatting.Indented;
            return JsonConvert.SerializeObject(this, settings);
        }

        /// <summary>
        /// Copies save data only, passing each record, prop and furniture group through its own
        /// Clone; the copy has no live segments or furniture until PostLoad and GenerateFurniture
        /// run on it.
        /// </summary>
        public CustomTrackFormat Clone()
        {
            PrepareSave();
            CustomTrackFormat res = new CustomTrackFormat();
            res.id = id;
            res.author = author;
            res.skin = skin;
            res.name = name;
            res.published = published;
            res.segments = new List<CustomSegmentBase.SaveSegment>();
            foreach (var save in segments)
            {
                res.segments.Add(save.Clone());
            }

            foreach (var prop in props)
            {
                res.props.Add(prop.Clone());
            }

            foreach (var furnitureData in furniture)
            {
                res.furniture.Add(furnitureData.Clone());
            }

            return res;
        }
    }
}
