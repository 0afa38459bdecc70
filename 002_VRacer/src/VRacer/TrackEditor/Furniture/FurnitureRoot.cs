/*
 * Drives a furniture build. `DrawNow` collects duplicate objects from every range below it and
 * builds them under a new "FurnitureBuild" child. `Build` sorts by material and runs one
 * DuplicateJob for each material group, synchronously.
 */
using UnityEngine;
using System.Collections.Generic;


namespace VRacer.TrackEditor.Furniture
{
    public class FurnitureRoot : JMonoBehaviour
    {
        /// <summary>
        /// Kept as MonoBehaviour so its enabled and active state can be checked.
        /// </summary>
        MonoBehaviour _ts;
        public ITrackSequence TS
        {
            get{
                // A disabled or inactive sequence is dropped. The first ITrackSequence found under
                // the parent then replaces it, so a parent is required.
                if(_ts != null) { if (!_ts.enabled || !_ts.gameObject.activeInHierarchy) _ts = null; }
                if(_ts == null)foreach (MonoBehaviour _mono in transform.parent.GetComponentsInChildren<MonoBehaviour>() )
                {
                    if(_mono is ITrackSequence) {
                        _ts = _mono;
                        break;
                    }
                } 
                return _ts as ITrackSequence;
            }
        }

        [SerializeField]
        Transform _root;

        //-----------------------------------------------------
        public Transform DrawNow(bool merge = true)
        //-----------------------------------------------------
        {
            // The static sequence is only assigned when it is not already set.
            if(DuplicateObject.trackSequence == null)
            {
                DuplicateObject.trackSequence = TS;
                if(DuplicateObject.trackSequence == null) { Debug.LogError("Can't find track sequence"); return null; }
            }
            // Static setting that applies to every job this build creates.
            DuplicateJob.merge = merge;
            List<IDuplicateObject> list = new List<IDuplicateObject>();
            foreach (FurnitureRangeBase _range in GetComponentsInChildren<FurnitureRangeBase>())
            {
                _range.Draw(list);
            }

            Transform _build = new GameObject("FurnitureBuild").transform;
            Build(list, _build, TS);
            _build.parent = transform;

            return _build;
        }


        //-----------------------------------------------------
        public static void Build(List<IDuplicateObject> list, Transform root, ITrackSequence ts)
        //-----------------------------------------------------
        {
            // Orders by material instance ID, then by SortCriteria, so each material's objects are
            // contiguous and in track order.
            list.Sort((x, y) => { return x.Material == y.Material ? x.SortCriteria.CompareTo(y.SortCriteria) : (x.Material.GetInstanceID().CompareTo(y.Material.GetInstanceID())); });

            while(list.Count > 0)
            {
                Material material = list[0].Material;
                List<IDuplicateObject> _sublist = new List<IDuplicateObject>();
                for(int i=0; i<list.Count; i++)
                {
                    if(list[i].Material == material) _sublist.Add(list[i]);
                }

                // After sorting, the matching items are exactly the first `_sublist.Count`
                // entries.
                list.RemoveRange(0, _sublist.Count);
                DuplicateJob job = new DuplicateJob(_sublist, root, ts, null);
                job.Run();
                job.Complete();

            }
        }


    }
}
