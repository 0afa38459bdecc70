// Stand-in for UnityEngine.Animator (Unity engine), written for this project: plain, no state
// machine runs and no bone moves; the parameters set on it are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();

        private static int StringToHash(string name)
        {
            uint crc = 0xffffffffu;
            foreach (char ch in name ?? "")
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320u ^ (crc >> 1) : crc >> 1;
            }
            return (int)(crc ^ 0xffffffffu);
        }

        // ---- settings ----

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; }
        }

        // ---- parameters ----

        public void SetInteger(string name, int value) { m_Ints[StringToHash(name)] = value; }

        public void SetBool(string name, bool value) { m_Bools[StringToHash(name)] = value; }

        /// <summary>Would advance the state machine by deltaTime: none runs here.</summary>
        public void Update(float deltaTime) { }
    }
}
