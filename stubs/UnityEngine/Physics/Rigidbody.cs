// Stand-in for UnityEngine.Rigidbody (Unity engine), written for this project: a body moved by the
// physics step - gravity, drag and velocities for a non-kinematic body, pending MovePosition /
// MoveRotation / Move applied at the next step. Bodies do not push each other.
namespace UnityEngine
{
    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_Drag;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private RigidbodyInterpolation m_Interpolate = RigidbodyInterpolation.None;
        private bool m_DetectCollisions = true;
        private Vector3 m_Velocity;
        private Vector3 m_AngularVelocity;
        private Vector3 m_Acceleration;
        private bool m_Sleeping;
        private bool m_HasTargetPosition;
        private Vector3 m_TargetPosition;
        private bool m_HasTargetRotation;
        private Quaternion m_TargetRotation;

        public Rigidbody()
        {
            Physics.Register(this);
        }

        public float mass
        {
            get { return m_Mass; }
            set { m_Mass = Mathf.Max(value, 1e-7f); }
        }

        public float drag
        {
            get { return m_Drag; }
            set { m_Drag = Mathf.Max(value, 0f); }
        }

        public float angularDrag
        {
            get { return m_AngularDrag; }
            set { m_AngularDrag = Mathf.Max(value, 0f); }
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
            set
            {
                m_Velocity = value;
                m_Sleeping = false;
            }
        }

        public Vector3 angularVelocity
        {
            get { return m_AngularVelocity; }
            set
            {
                m_AngularVelocity = value;
                m_Sleeping = false;
            }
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

        /// <summary>Moves the body to position at the next physics step.</summary>
        public void MovePosition(Vector3 position)
        {
            m_HasTargetPosition = true;
            m_TargetPosition = position;
            m_Sleeping = false;
        }

        /// <summary>Turns the body to rot at the next physics step.</summary>
        public void MoveRotation(Quaternion rot)
        {
            m_HasTargetRotation = true;
            m_TargetRotation = rot.normalized;
            m_Sleeping = false;
        }

        /// <summary>MovePosition and MoveRotation together.</summary>
        public void Move(Vector3 position, Quaternion rotation)
        {
            MovePosition(position);
            MoveRotation(rotation);
        }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        /// <summary>Force and Acceleration act over the next step; Impulse and VelocityChange at once.</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (m_IsKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: m_Acceleration += force / m_Mass; break;
                case ForceMode.Acceleration: m_Acceleration += force; break;
                case ForceMode.Impulse: m_Velocity += force / m_Mass; break;
                default: m_Velocity += force; break;
            }
            m_Sleeping = false;
        }

        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }

        public void AddForce(float x, float y, float z, ForceMode mode) { AddForce(new Vector3(x, y, z), mode); }

        public void Sleep()
        {
            m_Sleeping = true;
            m_Velocity = Vector3.zero;
            m_AngularVelocity = Vector3.zero;
        }

        public void WakeUp() { m_Sleeping = false; }

        public bool IsSleeping() { return m_Sleeping; }

        /// <summary>Enabled-like state for the step: not destroyed, on an active object in a scene.</summary>
        internal bool IsLive
        {
            get { return !m_Destroyed && m_GameObject != null && !m_GameObject.m_IsAsset && m_GameObject.activeInHierarchy; }
        }

        /// <summary>One physics step: pending moves, then gravity, drag and velocities.</summary>
        internal void Step(float dt, Vector3 gravity)
        {
            Transform t = transform;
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
            if (m_HasTargetRotation)
            {
                t.rotation = m_TargetRotation;
                m_HasTargetRotation = false;
            }
            if (m_IsKinematic || m_Sleeping)
            {
                m_Acceleration = Vector3.zero;
                return;
            }
            Vector3 a = m_Acceleration;
            if (m_UseGravity) a += gravity;
            m_Acceleration = Vector3.zero;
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
