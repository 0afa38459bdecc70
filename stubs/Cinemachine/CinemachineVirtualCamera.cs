// Stand-in for Cinemachine.CinemachineVirtualCamera (Cinemachine 2), written for this project: each
// frame a live brain asks it for its state: the transform's pose and m_Lens, changed by the pipeline
// components on the hidden "cm" child (Body, then Aim, then Noise) and by extensions beside it; with
// a Follow or LookAt target the computed pose is written back to the transform, as Cinemachine does.
// No damping: every stage snaps.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    [DisallowMultipleComponent]
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        [SerializeField] private Transform m_LookAt;
        [SerializeField] private Transform m_Follow;
        public LensSettings m_Lens = LensSettings.Default;

        private CameraState m_State = CameraState.Default;

        public override Transform LookAt
        {
            get { return m_LookAt; }
            set { m_LookAt = value; }
        }

        public override Transform Follow
        {
            get { return m_Follow; }
            set { m_Follow = value; }
        }

        internal override CameraState State { get { return m_State; } }

        /// <summary>The hidden child holding the pipeline components, or null when there is none.</summary>
        private Transform GetComponentOwner()
        {
            foreach (Transform child in transform)
            {
                if (child.GetComponent<CinemachinePipeline>() != null) return child;
            }
            return null;
        }

        private CinemachineComponentBase[] GetComponentPipeline()
        {
            Transform owner = GetComponentOwner();
            if (owner == null) return new CinemachineComponentBase[0];
            List<CinemachineComponentBase> list = new List<CinemachineComponentBase>(owner.GetComponents<CinemachineComponentBase>());
            list.Sort((a, b) => ((int)a.Stage).CompareTo((int)b.Stage));
            return list.ToArray();
        }

        /// <summary>Adds a pipeline stage on the hidden "cm" child, made on first use.</summary>
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            Transform owner = GetComponentOwner();
            if (owner == null)
            {
                owner = new GameObject("cm").transform;
                owner.SetParent(transform, false);
                owner.gameObject.AddComponent<CinemachinePipeline>();
            }
            return owner.gameObject.AddComponent<T>();
        }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            Transform owner = GetComponentOwner();
            return owner == null ? null : owner.GetComponent<T>();
        }

        internal override void InternalUpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            CameraState state = CameraState.Default;
            state.RawPosition = transform.position;
            state.RawOrientation = transform.rotation;
            state.ReferenceUp = worldUp;
            state.Lens = m_Lens;
            if (LookAt != null)
            {
                state.HasLookAt = true;
                state.ReferenceLookAt = LookAt.position;
            }

            CinemachineComponentBase[] pipeline = GetComponentPipeline();
            CinemachineExtension[] extensions = GetComponents<CinemachineExtension>();
            for (CinemachineCore.Stage stage = CinemachineCore.Stage.Body; stage <= CinemachineCore.Stage.Noise; stage++)
            {
                foreach (CinemachineComponentBase c in pipeline)
                {
                    if (c.Stage == stage && c.enabled && c.IsValid) c.MutateCameraState(ref state, deltaTime);
                }
                foreach (CinemachineExtension e in extensions) e.InvokePostPipelineStageCallback(this, stage, ref state, deltaTime);
            }
            foreach (CinemachineExtension e in extensions) e.InvokePostPipelineStageCallback(this, CinemachineCore.Stage.Finalize, ref state, deltaTime);
            m_State = state;

            if (Follow != null) transform.position = state.RawPosition;
            if (LookAt != null) transform.rotation = state.RawOrientation;
        }
    }
}
