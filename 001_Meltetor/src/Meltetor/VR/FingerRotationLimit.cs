using UnityEngine;

namespace Meltetor.VR
{
    /// <summary>
    /// Keeps a finger bone's local rotation within a range of Euler angles around its rest
    /// rotation; x, y and z are the (min, max) degrees about each local axis. The clamp runs in
    /// LateUpdate, after animation and IK have posed the bone.
    /// </summary>
    public class FingerRotationLimit : MonoBehaviour
    {
        public Quaternion defaultLocalRotation = Quaternion.identity;
        public Vector2 x;
        public Vector2 y;
        public Vector2 z;

        void LateUpdate()
        {
            transform.localRotation = LimitRotation(transform.localRotation);
        }

        /// <summary>
        /// The given local rotation with its offset from defaultLocalRotation clamped per axis.
        /// A rotation has two Euler forms, (x, y, z) and (180 - x, y + 180, z + 180); the one
        /// needing the smaller correction is clamped.
        /// </summary>
        public Quaternion LimitRotation(Quaternion localRotation)
        {
            Vector3 euler = (Quaternion.Inverse(defaultLocalRotation) * localRotation).eulerAngles;
            Vector3 other = new Vector3(180f - euler.x, euler.y + 180f, euler.z + 180f);
            Vector3 clamped = Clamp(euler);
            Vector3 otherClamped = Clamp(other);
            if (Correction(other, otherClamped) < Correction(euler, clamped))
            {
                clamped = otherClamped;
            }
            return defaultLocalRotation * Quaternion.Euler(clamped);
        }

        Vector3 Clamp(Vector3 euler)
        {
            return new Vector3(Clamp(euler.x, x), Clamp(euler.y, y), Clamp(euler.z, z));
        }

        static float Correction(Vector3 euler, Vector3 clamped)
        {
            return Mathf.Abs(Mathf.DeltaAngle(euler.x, clamped.x)) + Mathf.Abs(Mathf.DeltaAngle(euler.y, clamped.y)) + Mathf.Abs(Mathf.DeltaAngle(euler.z, clamped.z));
        }

        /// <summary>
        /// Angles are compared as -180..180, so a range such as (-10, 90) works.
        /// </summary>
        static float Clamp(float angle, Vector2 range)
        {
            angle = Mathf.DeltaAngle(0f, angle);
            return Mathf.Clamp(angle, Mathf.Min(range.x, range.y), Mathf.Max(range.x, range.y));
        }
    }
}
