using UnityEngine;

namespace Meltetor.VR
{
    public class VRViewRotateWithControllers : MonoBehaviour
    {
        public delegate Vector3 GetNormalDelegate(RaycastHit hit);

        public GetNormalDelegate GetNormal;

        public float rotationAngle = 45f;
        public float rotateSpeed = 30f;
        public float rotateSpeedMultiplier = 1.01f;
        public float moveSpeed = 1f;
        public float moveSpeedMultiplier = 1.01f;
        public Vector2 heightRange = new Vector2(0.15f, 11.65f);
        public float heightStep = 0.25f;
        public float floorRayMaxDistance = 3f;
        public float photoCameraMaxDistance = 1f;
        public Transform photoCamera;

        public LayerMask collisionMask;

        public VRInput.Button[] leftButton;

        public VRInput.Button[] rightButton;

        public VRInput.Button[] upButton;

        public VRInput.Button[] downButton;

        public VRInput.Button moveForward;
        public VRInput.Button moveRight;
        public VRInput.Button moveUp;
        public VRInput.Button rotate;

        private Transform _tmpParent;

        private VRTrigger _moveForwardTrigger;
        private VRTrigger _moveRightTrigger;
        private VRTrigger _moveUpTrigger;
        private VRTrigger _rotateTrigger;

        private TeleportController _teleportController;

        private Vector3 _safePosition;

        public static bool captureVersionOnQuestPC = false;

        void Start()
        {
            _teleportController = GetComponent<TeleportController>();
            var teleport = GetComponent<TeleportArc>();
            teleport.OnWillTeleport += OnWillMove;
            teleport.OnDidTeleport += OnDidMove;

            _moveForwardTrigger = VRInput.GetTrigger(moveForward);
            _moveRightTrigger = VRInput.GetTrigger(moveRight);
            _moveUpTrigger = VRInput.GetTrigger(moveUp);
            _rotateTrigger = VRInput.GetTrigger(rotate);
        }

        void OnEnable()
        {
            if (captureVersionOnQuestPC)
                return;

            heightRange.y = 15f;
            foreach (var b in leftButton)
            {
                VRInput.GetTrigger(b).OnPress += RotateLeft;
            }

            foreach (var b in rightButton)
            {
                VRInput.GetTrigger(b).OnPress += RotateRight;
            }
        }

        void OnDisable()
        {
            foreach (var b in leftButton)
            {
                VRInput.GetTrigger(b).OnPress -= RotateLeft;
            }

            foreach (var b in rightButton)
            {
                VRInput.GetTrigger(b).OnPress -= RotateRight;
            }
        }

        void Update()
        {
            if (!VRInput.isVR)
            {
                _moveForwardTrigger.Value = (Input.GetKey(KeyCode.DownArrow) ? -1 : (Input.GetKey(KeyCode.UpArrow) ? 1 : 0));
                _moveRightTrigger.Value = (Input.GetKey(KeyCode.LeftArrow) ? -1 : (Input.GetKey(KeyCode.RightArrow) ? 1 : 0));
                _rotateTrigger.Value = (Input.GetKey(KeyCode.L) ? -1 : (Input.GetKey(KeyCode.M) ? 1 : 0));
            }

            if (captureVersionOnQuestPC)
            {
                if (Input.GetKey(KeyCode.PageUp))
                    moveSpeed *= moveSpeedMultiplier;
                if (Input.GetKey(KeyCode.PageDown))
                    moveSpeed /= moveSpeedMultiplier;

                if (Input.GetKey(KeyCode.Home))
                    rotateSpeed *= rotateSpeedMultiplier;

                if (Input.GetKey(KeyCode.End))
                    rotateSpeed /= rotateSpeedMultiplier;

                if (_rotateTrigger != null && Mathf.Abs(_rotateTrigger.Value) > 0.2f)
                {
                    OnWillMove();

                    var t = VRMainCamera.Rig;
                    t.RotateAround(VRMainCamera.Main.transform.position, t.up,
                        _rotateTrigger.Value * rotateSpeed * Time.unscaledDeltaTime);
                    OnDidMove();
                }
            }

            if (_moveForwardTrigger != null && Mathf.Abs(_moveForwardTrigger.Value) > 0.1f)
            {
                _safePosition = VRMainCamera.Rig.position;


                var pos = VRMainCamera.Main.transform.forward;
                pos.y = 0;
                pos = pos.normalized;

                var move = moveSpeed * _moveForwardTrigger.Value * Time.unscaledDeltaTime * pos;
                if (PerformRaycast())
                {
                    VRMainCamera.Rig.Translate(move, Space.World);
                    RaycastFloor(_hit.distance);
                    CheckPhotoCameraClose();
                }
            }

            if (_moveRightTrigger != null && Mathf.Abs(_moveRightTrigger.Value) > 0.1f)
            {
                _safePosition = VRMainCamera.Rig.position;
                var pos = VRMainCamera.Main.transform.right;
                pos.y = 0;
                pos = pos.normalized;
                var move = moveSpeed * _moveRightTrigger.Value * Time.unscaledDeltaTime * pos;
                if (PerformRaycast())
                {
                    VRMainCamera.Rig.Translate(move, Space.World);
                    RaycastFloor(_hit.distance);
                    CheckPhotoCameraClose();
                }
            }

            if (_moveUpTrigger != null && Mathf.Abs(_moveUpTrigger.Value) > 0.2f)
            {
                var height = Mathf.Clamp(_teleportController.viewHeight + moveSpeed * _moveUpTrigger.Value * Time.unscaledDeltaTime, heightRange.x, heightRange.y);
                VRMainCamera.Rig.Translate((height - _teleportController.viewHeight) * Vector3.up, Space.Self);
                _teleportController.viewHeight = height;
                CheckPhotoCameraClose();
            }
        }

        private void CheckPhotoCameraClose()
        {
            var camDistance = photoCamera.transform.position - VRMainCamera.Main.transform.position;
            if (camDistance.magnitude > photoCameraMaxDistance)
            {
                photoCamera.transform.position = VRMainCamera.Main.transform.position +
                                                 camDistance.normalized *
                                                 Mathf.Lerp(camDistance.magnitude, photoCameraMaxDistance, 0.3f);
            }
        }


        private void RotateLeft()
        {
            OnWillMove();

            var t = VRMainCamera.Rig;
            t.RotateAround(VRMainCamera.Main.transform.position, t.up, -rotationAngle);
            OnDidMove();
        }

        private void RotateRight()
        {
            OnWillMove();

            var t = VRMainCamera.Rig;
            t.RotateAround(VRMainCamera.Main.transform.position, t.up, rotationAngle);
            OnDidMove();
        }

        private void MoveUp()
        {
            OnWillMove();
            var height = Mathf.Clamp(_teleportController.viewHeight + heightStep, heightRange.x, heightRange.y);
            VRMainCamera.Rig.Translate((height - _teleportController.viewHeight) * Vector3.up, Space.Self);
            _teleportController.viewHeight = height;
            OnDidMove();
        }

        private void MoveDown()
        {
            OnWillMove();
            var height = Mathf.Clamp(_teleportController.viewHeight - heightStep, heightRange.x, heightRange.y);
            VRMainCamera.Rig.Translate((height - _teleportController.viewHeight) * Vector3.up, Space.Self);
            _teleportController.viewHeight = height;
            OnDidMove();
        }

        private void OnWillMove()
        {
            var rig = VRMainCamera.Rig;
            _tmpParent = photoCamera.parent;
            photoCamera.SetParent(rig);
        }

        private void OnDidMove()
        {
            photoCamera.SetParent(_tmpParent);
        }

        private Vector3 _rayPoint;
        private Vector3 _rayNormal;
        private RaycastHit _hit;

        bool PerformRaycast()
        {
            var rig = VRMainCamera.Rig;
            _rayPoint = rig.position + VRMainCamera.Main.transform.localPosition.y * rig.up;
            _rayNormal = -rig.up;
            return Physics.Raycast(_rayPoint, _rayNormal, out _hit, floorRayMaxDistance,
                collisionMask);
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(_rayPoint, _rayPoint + floorRayMaxDistance * _rayNormal);
        }

        private bool RaycastFloor(float viewDistanceToFloor)
        {
            var rig = VRMainCamera.Rig;
            if (PerformRaycast())
            {
                rig.position = _hit.point + (viewDistanceToFloor - VRMainCamera.Main.transform.localPosition.y) * rig.up;

                var normal = GetNormal != null ? GetNormal(_hit) : _hit.normal;
#if UNITY_EDITOR
                Debug.DrawRay(_rayPoint, normal, Color.magenta, 2);
#endif
                rig.LookAt(rig.position + Vector3.Cross(rig.right, normal), normal);
                return true;
            }
            else
            {
                rig.position = _safePosition;
                return false;
            }
        }

    }
}
