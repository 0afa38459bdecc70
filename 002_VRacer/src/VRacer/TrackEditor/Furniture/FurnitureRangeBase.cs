/*
 * Base for components that add duplicate objects to a shared list through `Draw`, which does
 * nothing here. `Root` and `TS` are looked up lazily and cached, and `TS` comes from the parent
 * FurnitureRoot.
 */
using System.Collections.Generic;
using UnityEngine;

//--------------------------------------------------------------
namespace VRacer.TrackEditor.Furniture
//--------------------------------------------------------------
{
    //--------------------------------------------------------------
    public class FurnitureRangeBase : JMonoBehaviour
    //--------------------------------------------------------------
    {
        private ITrackSequence _ts;

        //-----------------------------------------------------
        public virtual void Draw(List<IDuplicateObject> duplicateObjects) 
        //-----------------------------------------------------
        {}

        private FurnitureRoot _root;
        [SerializeField]
        protected Transform _build;

        //-----------------------------------------------------
        public ITrackSequence TS
        //-----------------------------------------------------
        {
            get
            {
                // `(bool)` uses Unity's object test, so a destroyed root counts as missing. Once
                // found, the sequence stays cached.
                if(_ts == null && (bool)Root) _ts = Root.TS;
                return _ts;
            }
        } 

        //-----------------------------------------------------
        public FurnitureRoot Root
        //-----------------------------------------------------
        {
            get
            {
                // The search includes inactive parents.
                if(_root == null) _root = transform.GetComponentInParent<FurnitureRoot>(true);
                return _root;
            }
        } 
    	
    }
}
