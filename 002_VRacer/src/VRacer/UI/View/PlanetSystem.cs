/*
 * Coordinates the PlanetOrbit children, holds their shared speed and scale, and moves one selected
 * planet into the enlargedPlanet slot. SelectPlanet starts a DeSelect coroutine for the previous
 * planet and a Select coroutine for the new one, and the two run concurrently. Select unlocks the
 * planet from its orbit root and blends its position, rotation and scale toward enlargedPlanet;
 * DeSelect blends it back and relocks it. After selection, Update keeps the enlarged planet's
 * rotation equal to enlargedPlanet's.
 */
using System;
using System.Collections;
using UnityEngine;

namespace VRacer.UI.View
{
    public class PlanetSystem : MonoBehaviour 
    {
        public float globalSpeed = 1.0f;
        public float globalPlanetScale = 10;
        public float selectTime = 1;
        public float deselectTime = 0.5f;

        public Transform enlargedPlanet;

        PlanetOrbit _selected;
        PlanetOrbit[] _list;
        Transform _enlarged;
        PlanetRotate _rotate;

        bool _inProgress;

        /// <summary>
        /// The index last passed to SelectPlanet; -1 means nothing is selected.
        /// </summary>
        private int _selectedIndex = -1;

        // control from scene
        public int selectedPlanetIndex = -1;

        /// <summary>
        /// True only while a Select blend runs; deselecting does not set it.
        /// </summary>
        public bool InProgress => _inProgress;


        void Awake()
        {
            _rotate = GetComponent<PlanetRotate>();
            // SelectPlanet indexes follow the hierarchy order that GetComponentsInChildren
            // returns.
            _list = GetComponentsInChildren<PlanetOrbit>();
        }

        private void Update()
        {
            if (_enlarged)
                _enlarged.rotation = enlargedPlanet.rotation;
        }

        /// <summary>
        /// Calling again with the current index does nothing, and finished is then never invoked. A
        /// negative index only deselects.
        /// </summary>
        public void SelectPlanet(int index, Action finished = null)
        {
            if (index != _selectedIndex)
            {                
                _selectedIndex = index;
                if (_selected != null)
                    StartCoroutine(DeSelect(_selected));

                _selected = index < 0 ? null : _list[index];
                if (_selected != null)
                    StartCoroutine(Select(_selected, finished));
            }
        }


        IEnumerator Select(PlanetOrbit p, Action finished)
        {
            _inProgress = true;
            p.lockPlanet = false;

            float t = 0;

            while (t < 1)
            {
                // t rises by frame time over selectTime and reaches 1 after selectTime seconds.
                // Lerping from Root each frame follows the orbit root while it keeps moving.
                t = Mathf.Clamp01(t + Time.deltaTime / selectTime);
                p.planet.position =  Vector3.Lerp(p.Root.position, enlargedPlanet.position, t);
                p.planet.rotation =  Quaternion.Slerp(p.Root.rotation, enlargedPlanet.rotation, t);
                // The target scale is enlargedScaleMultiplier times enlargedPlanet's scale.
                p.planet.localScale = Vector3.Lerp(p.Root.localScale, p.enlargedScaleMultiplier * enlargedPlanet.localScale, t);
                yield return Globals.waitForEndOfFrame;
            }

            // Only from this point does Update copy the rotation onto this planet.
            _enlarged = p.planet;
            _inProgress = false;
            finished?.Invoke();
        }

        IEnumerator DeSelect(PlanetOrbit p)
        {
            // Clearing _enlarged stops Update from overwriting the planet's rotation while it
            // blends back.
            _rotate.Reset();
            _enlarged = null;

            float t = 1;
            // Captured once, so the rotation blend starts from the pose at deselection, whatever
            // enlargedPlanet does afterwards.
            Quaternion startRotation = enlargedPlanet.rotation;
            while (t > 0)
            {                
                t = Mathf.Clamp01(t - Time.deltaTime / deselectTime);
                p.planet.position = Vector3.Lerp(p.Root.position, enlargedPlanet.position, t);
                p.planet.rotation = Quaternion.Slerp(p.Root.rotation, startRotation, t);
                p.planet.localScale = Vector3.Lerp(p.Root.localScale, p.enlargedScaleMultiplier * enlargedPlanet.localScale, t);
                yield return Globals.waitForEndOfFrame;
            }

            // Relocked only once the blend has finished; PlanetOrbit's FixedUpdate then drives the
            // planet again.
            p.lockPlanet = true;
        }

    }
}
