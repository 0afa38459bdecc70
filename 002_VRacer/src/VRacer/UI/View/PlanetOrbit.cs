/*
 * Moves a planet along a circular orbit around this object and draws that orbit as a line. Awake
 * creates a _root transform under the parent PlanetSystem and reparents the planet there as well.
 * FixedUpdate advances the angle, spins and scales _root, and while lockPlanet is set copies
 * _root's pose onto the planet. PlanetSystem clears lockPlanet to animate the planet elsewhere and
 * reads Root as the pose to blend from.
 */
using UnityEngine;

namespace VRacer.UI.View
{
    public class PlanetOrbit : MonoBehaviour
    {
        public float orbitCenterOffset = 0.5f;
        public float angularSpeed = 90;
        public float selfOrbitSpeed = 180;
        public bool  lockPlanet = true;
        public Color orbitColor;
        public float enlargedScaleMultiplier = 1.0f;

        public Transform Root => _root;

        public Transform  planet;
        public Quaternion planetOrientation;

        /// <summary>
        /// Awake uses the serialized value for the first root scale and then overwrites it with the
        /// planet's own x scale.
        /// </summary>
        [SerializeField] float _planetScale;

        Transform   _root;
        /// <summary>
        /// Accumulated orbit angle in degrees; it is never wrapped, and sin and cos absorb the
        /// growth.
        /// </summary>
        float       _angle;
        PlanetSystem _system;

        void Awake()
        {
            _system = GetComponentInParent<PlanetSystem>();

            _root = new GameObject("_root").transform;
            _root.SetParent(_system.transform);
            _root.localRotation = planetOrientation;
            _root.localScale = _system.globalPlanetScale * _planetScale * Vector3.one;

            // Without a planet it logs, pauses the editor through Debug.Break and skips the
            // reparenting; _root has already been created.
            if (planet == null)
            {
                Debug.LogError("Please assign GameObject to 'planet' field of " + name);
                Debug.Break();
                return;
            }

            // child planet under system root
            planet.SetParent(_system.transform);
            // From here on the root scale is globalPlanetScale times the planet's x scale, e.g. 10
            // × 0.2 = 2.
            _planetScale = planet.localScale.x;
        }

        void Start()
        {
            // Samples the orbit once per whole degree, giving 360 points in local space.
            int               resolution = 1;
            var               list       = new System.Collections.Generic.List<Vector3>();

            for (int i = 0; i < 360 / resolution; i++)
                list.Add(GetLocalOrbitPosition(i * resolution));

            // draw line
            LineTools.Render(gameObject, list, null, orbitColor, true, 1);
        }

        void FixedUpdate()
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step. With globalSpeed 1 and
            // angularSpeed 90, one orbit takes 4 seconds.
            _angle += _system.globalSpeed * angularSpeed * Time.deltaTime;

            // parent Transform
            _root.position = GetOrbitPosition(_angle);
            _root.Rotate(Vector3.up, _system.globalSpeed * selfOrbitSpeed * Time.deltaTime);
            _root.localScale = _system.globalPlanetScale * _planetScale * Vector3.one;

            if (lockPlanet)
            {
                // lock planet transform in root
                planet.position   = _root.position;
                planet.rotation   = _root.rotation;
                planet.localScale = _root.localScale;
            }
        }

        Vector3 GetOrbitPosition(float angle)
        {
            return transform.TransformPoint(GetLocalOrbitPosition(angle));
        }

        /// <summary>
        /// A unit circle in the XZ plane, shifted by orbitCenterOffset along z: with offset 0.5,
        /// angle 0 gives (0,0,1.5) and angle 180 gives (0,0,-0.5).
        /// </summary>
        Vector3 GetLocalOrbitPosition(float angle)
        {
            return new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad), 0f, (orbitCenterOffset + Mathf.Cos(angle * Mathf.Deg2Rad)));
        }

        /// <summary>
        /// Meshes are assets and are not destroyed with their GameObject, so the shared mesh is
        /// destroyed explicitly.
        /// </summary>
        void OnDestroy()
        {        
            var mf = GetComponent<MeshFilter>();
            if (mf != null)
                Destroy(mf.sharedMesh);
        }
    }
}
