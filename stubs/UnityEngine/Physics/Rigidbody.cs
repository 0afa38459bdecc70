// Stand-in for UnityEngine.Rigidbody (Unity engine), written for this project: a body moved by the
// physics step - gravity, drag and velocities for a non-kinematic body, pending MovePosition /
// MoveRotation / Move applied at the next step. Bodies do not push each other.
namespace UnityEngine
{
    public enum RigidbodyInterpolation
    {
        None,
        Interpolate
    }

    public class Rigidbody : Component
    {
        [SerializeField] private float m_Drag;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private RigidbodyInterpolation m_Interpolate = RigidbodyInterpolation.None;
        private bool m_DetectCollisions = true;
        private Vector3 m_Velocity;
        private Vector3 m_AngularVelocity;
        private bool m_HasTargetPosition;
        private Vector3 m_TargetPosition;
        private Vector3 m_PositionWhenMoved;
        private bool m_HasTargetRotation;
        private Quaternion m_TargetRotation;
        private Quaternion m_RotationWhenMoved;

        public Rigidbody()
        {
            Physics.Register(this);
        }

        public bool useGravity
        {
            get { return m_UseGravity; }
            set { m_UseGravity = value; }
        }

        public bool isKinematic
        {
            get { return m_IsKinematic; }
            set { m_IsKinematic = value; }
        }

        public RigidbodyInterpolation interpolation
        {
            get { return m_Interpolate; }
            set { m_Interpolate = value; }
        }

        /// <summary>When false, the body's colliders raise no trigger messages.</summary>
        public bool detectCollisions
        {
            get { return m_DetectCollisions; }
            set { m_DetectCollisions = value; }
        }

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public Vector3 angularVelocity
        {
            get { return m_AngularVelocity; }
            set { m_AngularVelocity = value; }
        }

        /// <summary>The body's position: its Transform's, which is kept in step with it.</summary>
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>Moves the body to position at the next physics step, unless its Transform is moved before then (the later teleport wins).</summary>
        public void MovePosition(Vector3 position)
        {
            m_HasTargetPosition = true;
            m_TargetPosition = position;
            m_PositionWhenMoved = transform.position;
        }

        /// <summary>Turns the body to rot at the next physics step, unless its Transform is turned before then.</summary>
        public void MoveRotation(Quaternion rot)
        {
            m_HasTargetRotation = true;
            m_TargetRotation = rot.normalized;
            m_RotationWhenMoved = transform.rotation;
        }

        /// <summary>MovePosition and MoveRotation together.</summary>
        public void Move(Vector3 position, Quaternion rotation)
        {
            MovePosition(position);
            MoveRotation(rotation);
        }

        /// <summary>Enabled-like state for the step: not destroyed, on an active object in a scene.</summary>
        internal bool IsLive
        {
            get { return !m_Destroyed && m_GameObject != null && !m_GameObject.m_IsAsset && m_GameObject.activeInHierarchy; }
        }

        /// <summary>One physics step: pending moves, then gravity, drag and velocities.</summary>
        internal void Step(float dt, Vector3 gravity)
        {
            Transform t = transform;
            if (m_HasTargetPosition && t.position != m_PositionWhenMoved)
            {
                m_HasTargetPosition = false;
            }
            if (m_HasTargetPosition)
            {
                if (m_IsKinematic && dt > 0f) m_Velocity = (m_TargetPosition - t.position) / dt;
                t.position = m_TargetPosition;
                m_HasTargetPosition = false;
            }
            else if (m_IsKinematic)
            {
                m_Velocity = Vector3.zero;
            }
            if (m_HasTargetRotation && t.rotation != m_RotationWhenMoved)
            {
                m_HasTargetRotation = false;
            }
            if (m_HasTargetRotation)
            {
                t.rotation = m_TargetRotation;
                m_HasTargetRotation = false;
            }
            if (m_IsKinematic)
            {
                return;
            }
            Vector3 a = Vector3.zero;
            if (m_UseGravity) a += gravity;
            m_Velocity += a * dt;
            m_Velocity *= 1f / (1f + dt * m_Drag);
            m_AngularVelocity *= 1f / (1f + dt * m_AngularDrag);
            if (m_Velocity != Vector3.zero) t.position += m_Velocity * dt;
            float speed = m_AngularVelocity.magnitude;
            if (speed > 1e-9f)
            {
                Quaternion turn = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, m_AngularVelocity / speed);
                t.rotation = turn * t.rotation;
            }
        }
    }
}
