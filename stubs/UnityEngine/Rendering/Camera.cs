// Stand-in for UnityEngine.Camera (Unity engine), written for this project: the projection is
// computed for real (matrices, world/viewport/screen conversions, rays), from the camera's
// transform and from the screen or target texture size; drawing (Render) does nothing but raise the
// render pipeline's camera event.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1
    }

    [Flags]
    public enum CameraType
    {
        Game = 1,
        VR = 8
    }

    public enum StereoTargetEyeMask
    {
        None = 0,
        Both = 3
    }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_All = new List<Camera>();

        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] private float m_Depth;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private Color m_BackgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private StereoTargetEyeMask m_StereoTargetEye = StereoTargetEyeMask.Both;
        [SerializeField] private CameraType m_CameraType = CameraType.Game;
        [SerializeField] private DepthTextureMode m_DepthTextureMode = DepthTextureMode.None;
        private bool m_AspectSet;
        private float m_Aspect;
        private bool m_ProjectionSet;
        private Matrix4x4 m_Projection;
        private bool m_ViewSet;
        private Matrix4x4 m_View;

        public Camera()
        {
            lock (s_All) s_All.Add(this);
        }

        // ---- the cameras ----

        private static List<Camera> Live()
        {
            List<Camera> result = new List<Camera>();
            lock (s_All)
            {
                s_All.RemoveAll(c => c.m_Destroyed || (c.m_GameObject != null && c.m_GameObject.m_Destroyed));
                foreach (Camera c in s_All)
                {
                    GameObject go = c.m_GameObject;
                    if (c.enabled && go != null && !go.m_IsAsset && go.activeInHierarchy) result.Add(c);
                }
            }
            return result;
        }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Live())
                {
                    if (c.m_GameObject.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        internal static void ResetAll()
        {
            lock (s_All) s_All.RemoveAll(c => c.m_Destroyed || (c.m_GameObject != null && c.m_GameObject.m_Destroyed));
        }

        /// <summary>The cameras the engine would draw this frame, in depth order.</summary>
        internal static List<Camera> RenderOrder()
        {
            List<Camera> live = Live();
            live.Sort((a, b) => a.m_Depth.CompareTo(b.m_Depth));
            return live;
        }

        // ---- settings ----

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = Mathf.Clamp(value, 1e-05f, 179f); }
        }

        public float nearClipPlane
        {
            get { return m_NearClipPlane; }
            set { m_NearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        public bool orthographic
        {
            get { return m_Orthographic; }
            set { m_Orthographic = value; }
        }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        public int cullingMask
        {
            get { return m_CullingMask; }
            set { m_CullingMask = value; }
        }

        public CameraClearFlags clearFlags
        {
            get { return m_ClearFlags; }
            set { m_ClearFlags = value; }
        }

        public Color backgroundColor
        {
            get { return m_BackgroundColor; }
            set { m_BackgroundColor = value; }
        }

        public RenderTexture targetTexture
        {
            get { return m_TargetTexture; }
            set { m_TargetTexture = value; }
        }

        public StereoTargetEyeMask stereoTargetEye
        {
            get { return m_StereoTargetEye; }
            set { m_StereoTargetEye = value; }
        }

        public CameraType cameraType
        {
            get { return m_CameraType; }
            set { m_CameraType = value; }
        }

        public DepthTextureMode depthTextureMode
        {
            get { return m_DepthTextureMode; }
            set { m_DepthTextureMode = value; }
        }

        /// <summary>The viewport, in parts of the target (0..1).</summary>
        public Rect rect
        {
            get { return m_Rect; }
            set { m_Rect = value; }
        }

        // ---- sizes ----

        private void TargetSize(out float w, out float h)
        {
            if (m_TargetTexture != null)
            {
                w = m_TargetTexture.width;
                h = m_TargetTexture.height;
            }
            else
            {
                w = Screen.width;
                h = Screen.height;
            }
        }

        /// <summary>The viewport in pixels of the screen or of the target texture.</summary>
        internal Rect pixelRect
        {
            get
            {
                float w, h;
                TargetSize(out w, out h);
                float x0 = Mathf.Clamp01(m_Rect.xMin), x1 = Mathf.Clamp01(m_Rect.xMax);
                float y0 = Mathf.Clamp01(m_Rect.yMin), y1 = Mathf.Clamp01(m_Rect.yMax);
                return new Rect(x0 * w, y0 * h, Mathf.Max(0f, x1 - x0) * w, Mathf.Max(0f, y1 - y0) * h);
            }
        }

        /// <summary>Width over height of the viewport, unless set.</summary>
        public float aspect
        {
            get
            {
                if (m_AspectSet) return m_Aspect;
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            // Once set, the aspect stays fixed for this camera: the stub has no ResetAspect, which
            // in Unity returns it to the viewport's width over height.
            set
            {
                m_Aspect = value;
                m_AspectSet = true;
            }
        }

        // ---- matrices ----

        /// <summary>World to view space: view space looks down -z, as in the engine.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (m_ViewSet) return m_View;
                Transform t = transform;
                Matrix4x4 world = Matrix4x4.TRS(t.position, t.rotation, Vector3.one);
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * world.inverse;
            }
            // A set view matrix is kept for good: the stub has no ResetWorldToCameraMatrix, which
            // in Unity goes back to following the transform.
            set
            {
                m_View = value;
                m_ViewSet = true;
            }
        }

        internal Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_ProjectionSet) return m_Projection;
                return m_Orthographic
                    ? Ortho(m_OrthographicSize, aspect, m_NearClipPlane, m_FarClipPlane)
                    : Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane);
            }
            // A set projection is kept for good: the stub has no ResetProjectionMatrix, which in
            // Unity goes back to the matrix built from the field of view, aspect and clip planes.
            set
            {
                m_Projection = value;
                m_ProjectionSet = true;
            }
        }

        internal static Matrix4x4 Perspective(float fov, float aspect, float near, float far)
        {
            float f = 1f / Mathf.Tan(fov * Mathf.Deg2Rad * 0.5f);
            Matrix4x4 m = Matrix4x4.zero;
            m.m00 = f / aspect;
            m.m11 = f;
            m.m22 = (far + near) / (near - far);
            m.m23 = 2f * far * near / (near - far);
            m.m32 = -1f;
            return m;
        }

        internal static Matrix4x4 Ortho(float size, float aspect, float near, float far)
        {
            Matrix4x4 m = Matrix4x4.zero;
            m.m00 = 1f / (size * aspect);
            m.m11 = 1f / size;
            m.m22 = -2f / (far - near);
            m.m23 = -(far + near) / (far - near);
            m.m33 = 1f;
            return m;
        }

        // ---- conversions ----

        /// <summary>x and y in 0..1 across the viewport; z is the distance in front of the camera, in world units.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w;
            if (w == 0f) w = 1e-7f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }

        /// <summary>x and y in pixels from the bottom-left of the screen (or target texture); z as in WorldToViewportPoint.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        /// <summary>
        /// ViewportToScreenPoint, ScreenToViewportPoint, ViewportToWorldPoint, pixelRect and
        /// cameraToWorldMatrix are internal in this stub, whereas Unity's Camera makes them public.
        /// </summary>
        internal Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        internal Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width > 0f ? (position.x - r.x) / r.width : 0f, r.height > 0f ? (position.y - r.y) / r.height : 0f, position.z);
        }

        /// <summary>The world point at viewport (x, y), z world units in front of the camera.</summary>
        internal Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Matrix4x4 inverseProjection = projectionMatrix.inverse;
            float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
            Vector3 nearView = inverseProjection.MultiplyPoint(new Vector3(x, y, -1f));
            Vector3 farView = inverseProjection.MultiplyPoint(new Vector3(x, y, 1f));
            float nearDistance = -nearView.z, farDistance = -farView.z;
            float span = farDistance - nearDistance;
            float t = span == 0f ? 0f : (position.z - nearDistance) / span;
            Vector3 view = nearView + (farView - nearView) * t;
            return cameraToWorldMatrix.MultiplyPoint3x4(view);
        }

        /// <summary>The ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 from = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            Vector3 to = ViewportToWorldPoint(new Vector3(position.x, position.y, m_FarClipPlane));
            return new Ray(from, to - from);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        internal Ray ScreenPointToRay(Vector2 position) { return ScreenPointToRay(new Vector3(position.x, position.y, 0f)); }

        // ---- drawing ----

        /// <summary>Draws nothing; raises the render pipeline's event for this camera.</summary>
        public void Render()
        {
            RenderPipelineManager.RenderCamera(this);
        }

        public bool RenderToCubemap(RenderTexture cubemap) { return RenderToCubemap(cubemap, 63); }

        /// <summary>
        /// faceMask is ignored and no face is drawn; the call only raises the camera event and
        /// returns true for any cube texture, while Unity renders the faces the mask selects into
        /// the cubemap.
        /// </summary>
        public bool RenderToCubemap(RenderTexture cubemap, int faceMask)
        {
            if (cubemap == null || cubemap.dimension != TextureDimension.Cube) return false;
            RenderPipelineManager.RenderCamera(this);
            return true;
        }
    }
}
