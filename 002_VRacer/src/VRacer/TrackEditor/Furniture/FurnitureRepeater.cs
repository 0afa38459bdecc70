/*
 * Computes z positions for repeated copies along consecutive stretch lengths. Positions start at
 * this object's position with z set to the stretch's start, and advance by
 * `Length/(surfaceSplits-1)` per split point. Neighbouring stretches share their boundary point,
 * so the global index is `i*(surfaceSplits-1)+j` and duplicates are dropped. `pattern` picks which
 * split points get a copy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VRacer.TrackEditor.Furniture
{
    //--------------------------------------------------------------
    public class FurnitureRepeater : MonoBehaviour
    //--------------------------------------------------------------
    {
        public int surfaceSplits = 3; // Points defining surface bits to use
        public string pattern;  // e.g. "101"
        StretchBase Root => GetComponentInParent<StretchBase>(true);
        
        public List<Transform> duplicate;
        
        //-----------------------------------------------------
        public List<Vector3> GetPositions(int stretchCount)
        //-----------------------------------------------------
        {
            List<Vector3> list = new List<Vector3>();
            Vector3 perPosition = transform.position;
            perPosition.z = Root.zRange.x;

            // Below 1 only when `pattern` is empty and `surfaceSplits` < 1. That case gives one
            // copy per stretch start.
            if(ActualCount(surfaceSplits) < 1) {
                for(int _i = 0; _i < stretchCount; _i++) {
                    list.Add(perPosition + _i * Root.Length * Vector3.forward);
                }
                return list;                
            }

            List<int> indices = new List<int>();
            // A pattern as long as the splits applies the same mask to every stretch. Example:
            // splits 3, "101", 2 stretches give indices 0, 2 and 4.
            if(!string.IsNullOrEmpty(pattern) &&  pattern.Length == surfaceSplits) 
            {
                for(int _i = 0; _i < stretchCount; _i++) {
                    for(int _j = 0; _j < surfaceSplits; _j++) {
                        int _index = _i * (surfaceSplits - 1) + _j;
                        if(pattern[_j] == '1' && !indices.Contains(_index)) indices.Add(_index);
                    }
                }
            }
            else {
                for(int _i = 0; _i < stretchCount; _i++) {
                    for(int _j = 0; _j < surfaceSplits; _j++) {
                        int _index = _i * (surfaceSplits - 1) + _j;
                        // Otherwise the pattern is read cyclically over the global index, and an
                        // empty pattern selects every point.
                        if(string.IsNullOrEmpty(pattern) || pattern[_index % pattern.Length] == '1' ) {
                            if(!indices.Contains(_index)) indices.Add(_index);
                        }
                    }
                }
            }
            
            foreach(int _i in indices) {
                // Mathf.Max prevents division by zero when `surfaceSplits` is 1.
                list.Add(perPosition + _i * Root.Length / Mathf.Max(1, surfaceSplits - 1) * Vector3.forward);
            }
            
            return list;
        }

        //-----------------------------------------------------
        int ActualCount(int count)
        //-----------------------------------------------------
        {
            if(string.IsNullOrEmpty(pattern)) return count;
            // Counts the '1' characters, and is never below 1.
            return Mathf.Max(1, pattern.Count(t => t == '1'));
        }
        
    }
}
