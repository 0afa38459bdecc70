/*
 * Describes one placed prop: a library id plus a local position and a whole-degree Euler rotation,
 * both serialized as plain arrays. Build instantiates the matching library prefab at that pose.
 * CreateGizmo attaches a drag gizmo, and each drag writes the instance's pose back into the
 * arrays. PrepareSave and Clone sync the arrays from the live instance before they are read.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using System.Collections.Generic;
using Meltetor.VR;

namespace VRacer.TrackEditor
{
    [Serializable]
    public class CustomTrackProp
    {
        /// <summary>
        /// This is the serialized pose; the Vector3 and Quaternion properties below are private,
        /// ignored by JSON, and only convert to and from these arrays.
        /// </summary>
        public float[] position = new float[3];
        public int[] euler = new int[3];
        public int libId;
        [JsonIgnore]
        private Vector3 Position
        {
            get { return new Vector3(position[0], position[1], position[2]); }
            set
            {
                position[0] = value.x;
                position[1] = value.y;
                position[2] = value.z;
            }
        }
        [JsonIgnore]
        private Quaternion Rotation
        {
            get { return Quaternion.Euler(euler[0], euler[1], euler[2]); }
            set
            {
                var val = value.eulerAngles;
                // Rounding keeps only whole degrees, so an angle of 12.6 is saved as 13.
                euler[0] = Mathf.RoundToInt(val.x);
                euler[1] = Mathf.RoundToInt(val.y);
                euler[2] = Mathf.RoundToInt(val.z);
            }
        }

        private int _indexInList;
        private Action<int> _onSelect;
        private Transform _instance;
        private PropGizmo _gizmo;

        public CustomTrackProp()
        {
            
        }

        public CustomTrackProp(int id)
        {
            libId = id;
        }

        /// <summary>
        /// Instantiates the prefab whose id equals libId under root at the stored local pose; it
        /// returns null when no library entry matches and nothing was built before.
        /// </summary>
        public Transform Build(Transform root, List<CustomTrackSkin.Prop> library)
        {
            if (_instance != null)
            {
                Debug.LogError("Prop already built");
            }
            
            foreach (var prop in library)
            {
                if (prop.id == libId)
                {
                    _instance = GameObject.Instantiate(prop.prefab, root);
                
                    _instance.localPosition = Position;
                    _instance.localRotation = Rotation;
                }
            }
            return _instance;
        }

        public void Dispose()
        {
            if (_instance != null)
            {
                RemoveGizmo();
                GameObject.Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        /// <summary>
        /// Does nothing until Build has made an instance, and removes any earlier gizmo first so
        /// that only one drag handler stays subscribed.
        /// </summary>
        public void CreateGizmo(int index, Action<int> onSelect)
        {
            if (_instance == null) return;
            RemoveGizmo();
            _indexInList = index;
            _onSelect = onSelect;
            _gizmo = new PropGizmo(_instance);
            
            _gizmo.OnDrag += OnMoveGizmo;
            
            _gizmo.color = CustomSegmentBase.blue;
            _gizmo.colorHover = CustomSegmentBase.blueHover;

            GizmoManager.Instance.AddGizmo(_gizmo, true);
        }

        public void RemoveGizmo()
        {
            if (_gizmo != null)
            {
                _gizmo.OnDrag -= OnMoveGizmo;
                GizmoManager.Instance.RemoveGizmo(_gizmo);
                _gizmo = null;
            }
        }

        /// <summary>
        /// Reports the prop's list index to the selection callback. Outside VR the dragged point
        /// becomes the local position, and in both cases the instance's pose is written back into
        /// the arrays.
        /// </summary>
        private void OnMoveGizmo(BaseGizmo b, Vector3 p)
        {
            _onSelect?.Invoke(_indexInList);
            if (!VRInput.isVR)
            {
                _instance.localPosition = p;
            }
            Position = _instance.localPosition;
            Rotation = _instance.localRotation;
        }

        /// <summary>
        /// Copies the live instance's pose into the arrays, if an instance exists, so that saving
        /// reflects gizmo moves.
        /// </summary>
        public void PrepareSave()
        {
            if (_instance != null)
            {
                Position = _instance.localPosition;
                Rotation = _instance.localRotation;
            }
        }
        
        public CustomTrackProp Clone()
        {
            PrepareSave();
            CustomTrackProp res = new CustomTrackProp();
            // Copies element by element so the clone owns separate arrays; the clone has no
            // instance or gizmo.
            for (var i = 0; i < 3; i++)
            {
                res.position[i] = position[i];
                res.euler[i] = euler[i];
            }
            res.libId = libId;
            return res;
        }
    }
}
