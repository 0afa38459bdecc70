/*
 * Turns the enabled child meshes of a furniture stretch into duplicate entries placed along a span
 * of track. Draw compares the span with the root furniture's center length to get a repeat count.
 * It then builds one entry per mesh, or several when repeated, whose lengthOnTrack depends on the
 * stretch type. Meshes under a FurnitureRepeater also gather track-space transforms for the
 * repeater's extra objects, once per repeater. Those transforms are attached to the last entry
 * added. AddCachedPosition maps mesh-local points onto the track through the static track sequence
 * shared by all DuplicateObjects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.TrackEditor.Furniture
{
public class FurnitureStretch : StretchBase
{
    /// <summary>
    /// Appends entries to list; lengthOnTrack gives the span's start (x) and end (y) along the
    /// track.
    /// </summary>
    public void Draw ( Vector2 lengthOnTrack, List<IDuplicateObject> list, SideDeformation deformation, Vector3 offsetAndRoll, Vector2 scale, bool includeColliders = true, bool rightSide = true, TrackHeightMode heightMode = TrackHeightMode.FollowTrack, float absoluteHeight = 0 )
    {
        OnValidate ();

        float length = lengthOnTrack.y - lengthOnTrack.x;
        Vector2 fullRange = Root.center.zRange;
        float fullLength = Root.center.Length;
        // The count is rounded and kept at least 1. Example: a span of 95 with a center of 30
        // gives 3.17, which rounds to 3; a span of 10 gives 0.33, which rounds to 0 and is raised
        // to 1.
        int repeatCount = Mathf.Max(1, Mathf.RoundToInt (length / fullLength));

        Dictionary<Transform, ObjectToDuplicate> meshableDuplicables = new Dictionary<Transform, ObjectToDuplicate> ();
        List<FurnitureRepeater> processedRepeaters = new List<FurnitureRepeater>();
        foreach (var renderer in GetComponentsInChildren<MeshRenderer> ())
        {
            if (!renderer.enabled)
            {
                continue;
            }

            // meshRange is the mesh's world-space z extent, measured in the same space as the root
            // center's zRange.
            var meshRange = new Vector2 (renderer.bounds.min.z, renderer.bounds.max.z);
            var meshCenter = renderer.transform.position.z;
            var meshLength = meshRange.y - meshRange.x;

            var localEvenLengthDistance = length / repeatCount;

            // The world-space mesh is scaled in x and y only, rolled by offsetAndRoll.z, and
            // shifted sideways and up by offsetAndRoll.x and .y. Its minimum z then moves to 0, so
            // its vertices start at the entry's origin.
            var matrix = Matrix4x4.TRS (-meshRange.x * Vector3.forward + offsetAndRoll.x * Vector3.right + offsetAndRoll.y * Vector3.up,
                                       Quaternion.Euler(0,0,offsetAndRoll.z),
                                        new Vector3(scale.x,scale.y,1)) * renderer.transform.localToWorldMatrix;

            // Renderers whose name ends in "_collider", in any case, are collider meshes. They get
            // a per-layer collider material and are skipped when includeColliders is false.
            bool collider = renderer.name.ToLower().EndsWith("_collider");
            if (!collider || includeColliders)
            {
                DuplicateObject dup = new DuplicateObject () {mesh = renderer.GetComponent<MeshFilter>().sharedMesh, 
                                                              material = collider ? ColliderMaterial(renderer.gameObject.layer) : renderer.sharedMaterial, 
                                                              localToWorldMatrix = matrix, 
                                                              objectLength = meshLength,
                                                              rightSide = rightSide,
                                                              sideDeformation = deformation,
                                                              collider = collider,
                                                              heightMode = heightMode,
                                                              absoluteHeight = absoluteHeight };

                switch (type)
                {
                    case Type.Start:
                        // Start keeps the mesh's offset from the center's start. Example: a span
                        // starting at 100, fullRange.x 0 and meshRange 2..5 give 102..105.
                        dup.lengthOnTrack = new Vector2 (lengthOnTrack.x + meshRange.x - fullRange.x, lengthOnTrack.x + meshRange.y - fullRange.x);
                        list.Add (dup);
                        break;
                    case Type.End:
                        // End keeps the mesh's offset from the center's end, measured back from
                        // the span end.
                        dup.lengthOnTrack = new Vector2 (lengthOnTrack.y + meshRange.x - fullRange.y, lengthOnTrack.y + meshRange.y - fullRange.y);
                        list.Add (dup);
                        break;
                    case Type.CenterOnce:
                        // CenterOnce scales the mesh's offsets by span/center length. Example: a
                        // span of 100..160 with a center of 0..30 and a mesh of 0..30 gives
                        // 100..160.
                        dup.lengthOnTrack = new Vector2 (lengthOnTrack.x + length * (meshRange.x - fullRange.x) / fullLength, lengthOnTrack.y  + length * (meshRange.y - fullRange.y) / fullLength);
                        list.Add (dup);
                        break;
                    case Type.CenterRepeat: {
                        // The search includes inactive parents.
                        FurnitureRepeater repeater = renderer.GetComponentInParent<FurnitureRepeater>(true);
                        if (repeater != null)
                        {
                            var positions = repeater.GetPositions (repeatCount);
                            for(int i=0;i<positions.Count;++i)
                            {
                                var position = positions [i];

                                // The repeater position is shifted by the mesh's extent around its
                                // own pivot z.
                                Vector2 range = new Vector2(position.z + (meshRange.x - meshCenter), position.z + (meshRange.y - meshCenter));

                                // Slots are scaled by length/(repeatCount*fullLength). Example: a
                                // span of 90 split three times over a center of 30 gives a scale
                                // of 1.
                                dup.lengthOnTrack = new Vector2 (lengthOnTrack.x + length * (range.x - fullRange.x) / (repeatCount * fullLength), lengthOnTrack.x + length * (range.y - fullRange.x) / (repeatCount * fullLength));

                                // dup is reused for every position, so each entry gets its own
                                // clone holding the current range.
                                var copy = dup.Clone ();
                                list.Add (copy);

                                // Extra objects are gathered only by the first renderer that uses
                                // a repeater, one transform per position. The repeater is marked
                                // processed after the position loop.
                                if (!processedRepeaters.Contains (repeater))
                                {
                                    foreach (var duplicable in repeater.duplicate)
                                    {
                                        ObjectToDuplicate info;
                                        if (!meshableDuplicables.TryGetValue (duplicable, out info))
                                        {
                                            info = new ObjectToDuplicate ();
                                            info.template = duplicable;
                                            meshableDuplicables [duplicable] = info;
                                        }

                                        // The object's origin and its three scaled axis tips are
                                        // mapped onto the track, and their differences give the
                                        // bent axes.
                                        var pos = AddCachedPosition (dup, renderer.transform.InverseTransformPoint (duplicable.position));
                                        var forward = AddCachedPosition (dup, renderer.transform.InverseTransformPoint (duplicable.position + duplicable.forward * duplicable.lossyScale.z)) - pos;
                                        var up = AddCachedPosition (dup, renderer.transform.InverseTransformPoint (duplicable.position + duplicable.up * duplicable.lossyScale.y)) - pos;
                                        var right = AddCachedPosition (dup, renderer.transform.InverseTransformPoint (duplicable.position + duplicable.right * duplicable.lossyScale.x)) - pos;

                                        // The rotation comes from the bent forward and up axes,
                                        // and the scale from the axis lengths.
                                        Quaternion rot = Quaternion.LookRotation (forward, up);
                                        meshableDuplicables[duplicable].positions.Add (Matrix4x4.TRS (pos, rot, new Vector3 (right.magnitude, up.magnitude, forward.magnitude)));
                                    }
                                }
                            }

                            processedRepeaters.Add (repeater);
                        }
                        else
                        {
                            // No repeater, fill 1/count.
                            for(int i = 0;i<repeatCount;++i)
                            {
                                // Without a repeater the span is cut into repeatCount equal slots.
                                // Example: a span of 90 with 3 repeats gives a slot of 30, and i=1
                                // starts 30 after the span start plus the mesh's scaled offset.
                                dup.lengthOnTrack = new Vector2 (lengthOnTrack.x + localEvenLengthDistance * i + localEvenLengthDistance * (meshRange.x - fullRange.x) / fullLength, lengthOnTrack.x + localEvenLengthDistance * (i + 1) + localEvenLengthDistance * (meshRange.y  - fullRange.y) / fullLength);
                                list.Add (dup.Clone());
                            }
                        }
                    }
                    break;
                }
            }
        }

        // Entries here exist only after copies were added, so the last list entry is the final
        // DuplicateObject from this call.
        if (meshableDuplicables.Count > 0)
        {
            // Now that all meshes are in the list we can add the duplicables that follow the last one.
            IDuplicateObject lastIndex = list [list.Count - 1];
            foreach (var info in meshableDuplicables.Values)
            {
                (lastIndex as DuplicateObject).duplicateObjects.Add (info);
            }
        }
    }

    /// <summary>
    /// The static trackSequence is set from the first parent FurnitureRoot on first use. Every
    /// DuplicateObject then shares it.
    /// </summary>
    private Vector3 AddCachedPosition ( DuplicateObject d, Vector3 pos )
    {
        if (DuplicateObject.trackSequence == null)
        {
            DuplicateObject.trackSequence = GetComponentInParent<FurnitureRoot> ().TS;
        }

        Vector3 localPosition, worldUp;
        float lengthOnTrack, side;
        // d.Transform turns the point into a track length, a side, a local offset and a world-up
        // vector.
        d.Transform (pos, out localPosition, out worldUp, out lengthOnTrack, out side);

        // FollowTrack puts the point on the track surface; the other modes pass world-up and the
        // absolute-height setting.
        if (d.HeightMode == TrackHeightMode.FollowTrack)
        {
            return DuplicateObject.trackSequence.WorldPosition (lengthOnTrack, localPosition, side);
        }
        else
        {
            return DuplicateObject.trackSequence.WorldPosition (lengthOnTrack, localPosition, worldUp, d.HeightMode == TrackHeightMode.AbsoluteHeight, d.AbsoluteHeight, side);
        }
    }
}
}
