// Stand-in for UnityEngine.Renderer (Unity engine), written for this project: plain, holds its
// materials and settings. Reading .material gives the renderer its own copy of the shared material
// (once), as the engine does; bounds are the world box of what it draws.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [SerializeField] private bool m_ReceiveShadows = true;
        [SerializeField] private int m_LightmapIndex = -1;
        [SerializeField] private Vector4 m_LightmapScaleOffset = new Vector4(1f, 1f, 0f, 0f);
        [SerializeField] private LightProbeUsage m_LightProbeUsage = LightProbeUsage.BlendProbes;
        /// <summary>The copies this renderer made for .material; a copy made by another renderer is not one of them.</summary>
        private readonly HashSet<Material> m_OwnInstances = new HashSet<Material>();

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        // ---- materials ----

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>This renderer's own copy of the first material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) return null;
                m_Materials[0] = Own(m_Materials[0]);
                return m_Materials[0];
            }
            set
            {
                // an assigned material counts as this renderer's own: reading it back gives it, uncopied
                sharedMaterial = value;
                if (value != null) m_OwnInstances.Add(value);
            }
        }

        private Material Own(Material shared)
        {
            if (shared == null || m_OwnInstances.Contains(shared)) return shared;
            Material copy = new Material(shared);
            copy.name = shared.name + " (Instance)";
            m_OwnInstances.Add(copy);
            return copy;
        }

        // ---- settings ----

        public ShadowCastingMode shadowCastingMode
        {
            get { return m_CastShadows; }
            set { m_CastShadows = value; }
        }

        public bool receiveShadows
        {
            get { return m_ReceiveShadows; }
            set { m_ReceiveShadows = value; }
        }

        public int lightmapIndex
        {
            get { return m_LightmapIndex; }
            set { m_LightmapIndex = value; }
        }

        public Vector4 lightmapScaleOffset
        {
            get { return m_LightmapScaleOffset; }
            set { m_LightmapScaleOffset = value; }
        }

        public LightProbeUsage lightProbeUsage
        {
            get { return m_LightProbeUsage; }
            set { m_LightProbeUsage = value; }
        }

        public Matrix4x4 localToWorldMatrix { get { return transform.localToWorldMatrix; } }

        public Matrix4x4 worldToLocalMatrix { get { return transform.worldToLocalMatrix; } }

        // ---- bounds ----

        /// <summary>The box of what this renderer draws, in its own space; false when it has nothing to draw.</summary>
        internal virtual bool GetLocalBounds(out Bounds local)
        {
            MeshFilter filter = gameObject == null ? null : gameObject.GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                local = filter.sharedMesh.bounds;
                return true;
            }
            local = default(Bounds);
            return false;
        }

        /// <summary>The box in world space, when the points given by GetLocalBounds are already in world space.</summary>
        internal virtual bool LocalBoundsAreWorld { get { return false; } }

        /// <summary>The axis-aligned world box around the transformed local box.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local;
                if (!GetLocalBounds(out local)) return new Bounds(transform.position, Vector3.zero);
                if (LocalBoundsAreWorld) return local;
                return TransformBounds(transform.localToWorldMatrix, local);
            }
        }

        internal static Bounds TransformBounds(Matrix4x4 m, Bounds local)
        {
            Vector3 c = m.MultiplyPoint3x4(local.center);
            Vector3 e = local.extents;
            Vector3 x = m.MultiplyVector(new Vector3(e.x, 0f, 0f));
            Vector3 y = m.MultiplyVector(new Vector3(0f, e.y, 0f));
            Vector3 z = m.MultiplyVector(new Vector3(0f, 0f, e.z));
            Vector3 size = new Vector3(
                Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
                Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
            return new Bounds(c, size * 2f);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }
}
