// Stand-in for UnityEngine.Plane (Unity engine), written for this project.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Plane of points p with Dot(normal, p) + distance == 0, normal of unit length.
    /// JSON holds normal and distance.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct Plane : IFormattable
    {
        [SerializeField]
        [JsonProperty("normal")]
        private Vector3 m_Normal;
        [SerializeField]
        [JsonProperty("distance")]
        private float m_Distance;

        /// <summary>Plane through inPoint facing inNormal (normalised).</summary>
        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = Vector3.Normalize(inNormal);
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        /// <summary>
        /// Distance along the ray to the plane. Returns true only for a hit in front of the origin;
        /// enter is 0 when the ray is parallel, and negative when the plane is behind the ray.
        /// </summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, m_Normal);
            float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(vdot, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        /// <summary>"(normal:(..), distance:..)" formatted as F2 unless a format is given.</summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "F2";
            }
            if (formatProvider == null)
            {
                formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            }
            return "(normal:" + m_Normal.ToString(format, formatProvider) + ", distance:" + m_Distance.ToString(format, formatProvider) + ")";
        }
    }
}
