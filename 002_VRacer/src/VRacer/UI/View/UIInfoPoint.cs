/*
 * Builds a marker from a runtime sphere and cylinder primitive, tints their vertex colours, and
 * scales the whole object in with DOTween when it is enabled. Each LateUpdate sizes the cylinder
 * to stand length tall and puts the info panel at its top. The panel's forward axis points away
 * from the UI camera in the horizontal plane.
 */
using DG.Tweening;
using UnityEngine;

namespace VRacer.UI.View
{
    public class UIInfoPoint : MonoBehaviour
    {
        public float    sphereRadius   = 1.0f;
        public float    cylinderRadius = 0.1f;
        public float    length         = 1.0f;

        public Transform infoPanel;

        public bool alignWithView = true;

        public float scaleTime = 0.5f;

        public Color    color;
        public Material material;

        GameObject      _cylinder;
        GameObject      _sphere;
        Camera _view;

        /// <summary>
        /// Set by Init. Before that, OnEnable's scale-in is skipped, because the first OnEnable
        /// runs before Start.
        /// </summary>
        bool _ready;

        /// <summary>
        /// Reading MeshFilter.mesh gives the primitive its own mesh instance, so the vertex colours
        /// do not change the shared primitive mesh.
        /// </summary>
        void PrepareMesh(GameObject t)
        {
            t.GetComponent<MeshRenderer>().sharedMaterial = material;
            Mesh        m = t.GetComponent<MeshFilter>().mesh;
            Color[]     c = new Color[m.vertexCount];

            for (int i = 0; i < c.Length; i++) 
                c[i] = color;

            m.colors                    =  c;
            t.transform.SetParent(transform);
            t.transform.localPosition   = Vector3.zero;
            t.transform.localRotation   = Quaternion.identity;
            DestroyImmediate(t.GetComponent<Collider>());
        }

        void Start()
        {
            Init();
        }

        /// <summary>
        /// Runs on every enable; the first one is a no-op, and Start's Init performs the first
        /// scale-in.
        /// </summary>
        void OnEnable()
        {
            // set up scaling transform hierarchy to avoid disturbing child's (transform.localScale)
   
            ScaleIn();
        }

        void ScaleIn()
        {
            if (_ready)
            {
                // SetParent keeps world scale. Detaching, setting scale one and reattaching
                // therefore leaves the localScale that yields world scale 1, e.g. 0.5 under a
                // parent of scale 2. That value becomes the tween target.
                Transform parent            = transform.parent;
                transform.SetParent(null);
                transform.localScale        = Vector3.one;
                transform.SetParent(parent);
                Vector3 scale               = transform.localScale;
                transform.localScale        = 0.00001f * Vector3.one;
                transform.DOScale(scale, scaleTime);
            }
        }
        void Init()
        {
            _ready = true;

            // create UI elements once
            if( _cylinder == null)
            { 

            _sphere                     = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // The sphere is scaled before PrepareMesh parents it, and parenting keeps world scale.
            // Unity's unit sphere has diameter 1, so this value becomes its world diameter.
            _sphere.transform.localScale = sphereRadius * Vector3.one;
            _cylinder                   = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            }
            Refresh();

            ScaleIn();
        }

        /// <summary>
        /// Reapplies the material and colour to both primitives; it can also be run from the
        /// component's context menu.
        /// </summary>
        [ContextMenu ("RefreshColor")]
        void Refresh()
        {
            PrepareMesh(_sphere);
            PrepareMesh(_cylinder);
        }

        void LateUpdate()
        {
            if (_view == null)
                _view = Globals.UICamera;

            if (_cylinder)
            {
                // Unity's cylinder primitive is 2 units tall and centred on its origin. A y scale
                // of length/2 placed at height length/2 therefore spans 0 to length; for length 1
                // that is scale 0.5 at height 0.5.
                _cylinder.transform.localPosition   = length * 0.5f * Vector3.up;
                _cylinder.transform.localScale      = new Vector3(cylinderRadius, length/2, cylinderRadius);
            }

            if (alignWithView && infoPanel)
            {
                infoPanel.localPosition             = length * Vector3.up;
                var dir                             = infoPanel.position - _view.transform.position;
                // Zeroing y keeps the panel upright, so it turns only about the vertical axis.
                dir.y                               = 0;
                infoPanel.LookAt(infoPanel.position + dir, Vector3.up);
            }
        }
    }
}
