using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Meltetor.VR
{
    /// <summary>
    /// Samples a ballistic arc by raycasting segment by segment, and fires teleport events when
    /// input is released over a hit.
    /// </summary>
    [RequireComponent(typeof(LineRenderer))]
    public class TeleportArc : MonoBehaviour
    {
        public event Action<Vector3, Vector3> OnTeleport;
        public event Action OnWillTeleport;
        public event Action OnDidTeleport;

        public float dt = 0.25f; //reduce value to get higher quality lines at the cost of more calculation
        public float dtMultiply = 1.05f; //decrease value to get better quality lines at the tip (furthest away)
        public float gravity = 0.005f; //reduce value to create a 'flatter' arc and increase for a more exposed arc

        private List<Vector3> positions = new List<Vector3>();

        [Range(0.0f, 1.0f)]
        public float input = 0f;
        public float expandSpeed = 150.0f;
        public int maxPoints = 100;
        public MeshRenderer destination;
        public float targetScale = 1.0f;
        public LayerMask collisionLayers;

        private LineRenderer lr;
        bool _expand = false;
        float _segmentCount = 0.0f;
        bool _hit;
        RaycastHit hit;
        EventSystem _eventSystem;

        public Color valid;
        public Color invalid;

        int currentCount;
        float currentLength;

        private void Awake()
        {
            lr = GetComponent<LineRenderer>();
            if (!VRInput.isVR)
            {
                destination.gameObject.SetActive(false);
                gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (!_expand && input > 0.5f)
            {
                // start arc
                _expand = true;
                _eventSystem = EventSystem.current;
                // The UI event system is paused while aiming, so the trigger does not click UI.
                _eventSystem.enabled = false;
            }
            // Starts above 0.5 and stops below 0.2; the gap keeps the arc from flickering near the
            // threshold.
            if (_expand && input < 0.2f)
            {
                // stop expanding arc
                _expand = false;
                if (_eventSystem != null)
                {
                    _eventSystem.enabled = true;
                }

                if (_hit)
                {
                    // stop arc
                    _segmentCount = 0;
                    _hit = false;
                    OnWillTeleport?.Invoke();
                    OnTeleport?.Invoke(hit.point, hit.normal);
                    OnDidTeleport?.Invoke();
                }
            }
            Refresh();
        }

        void Refresh()
        {
            //grow and reduce arc
            if (_expand)
            {
                // Growth is unbounded while held; the loop caps it at maxPoints.
                _segmentCount += expandSpeed * Time.unscaledDeltaTime;
            }
            else
            {
                // When shrinking, it is clamped to the previous point count so that retraction
                // starts from the visible length.
                _segmentCount = Mathf.Clamp(_segmentCount - expandSpeed * Time.unscaledDeltaTime, 0.0f, positions.Count);
            }

            var arcPos = transform.position;
            var arcVel = transform.forward;

            // Gravity follows the rig's down, so the arc stays correct on a tilted rig.
            var gravityVel = -VRMainCamera.Rig.up;

            float dgrav = 0.0f;

            int index = 0;
            AddPoint(transform.position, index++);

            //detect collision for each segment of the arc
            _hit = false;

            var deltaTime = dt;

            currentLength = 0.0f;
            // Every step lengthens by dtMultiply: with dt 0.25 and ×1.05, the tenth step is about
            // 0.39.
            for (int i = Mathf.Min(Mathf.FloorToInt(_segmentCount), maxPoints); i > 0; i--)
            {
                if (Physics.Raycast(new Ray(arcPos, arcVel), out hit, arcVel.magnitude * deltaTime, collisionLayers))
                {
                    _hit = true;
                    AddPoint(hit.point, index++);
                    break;
                }
                //move along the arc velocity vector
                arcPos += arcVel * deltaTime;
                currentLength += arcVel.magnitude * deltaTime;
                // grow the time step towards the tip
                deltaTime *= dtMultiply;
                // increase gravity exponentially
                dgrav += gravity * deltaTime;
                // adjust velocity for new arc step
                arcVel += dgrav * gravityVel;
                AddPoint(arcPos, index++);
            }
            // Trims points left from a longer previous arc; index is at least 1, so
            // positions[index-1] below is always valid.
            positions.RemoveRange(index, positions.Count - index);
            //Draw the arc using the Line Renderer
            lr.positionCount = positions.Count;
            lr.SetPositions(positions.ToArray());


            //Update teleport destination
            destination.enabled = _hit;

            lr.material.color = _hit ? valid : invalid;

            destination.transform.position = positions[index-1];
            destination.transform.rotation = Quaternion.identity;
            // The scale uses the Z of the point in camera space (its depth), not the true
            // distance.
            destination.transform.localScale = VRMainCamera.Main.transform.InverseTransformPoint(destination.transform.position).z * targetScale * Vector3.one;

            currentCount = positions.Count;

        }

        private void AddPoint(Vector3 pos,int index)
        {
            while (positions.Count < index + 1)
            {
                positions.Add(Vector3.zero);
            }
            positions[index] = pos;
        }
    }
}
