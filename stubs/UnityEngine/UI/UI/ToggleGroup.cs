// Stand-in for UnityEngine.UI.ToggleGroup (Unity UI package), written for this project: the toggles
// registered while enabled; at most one of them is on, and, unless allowSwitchOff, one always is.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;

        private List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        protected override void Start()
        {
            EnsureValidState();
            base.Start();
        }

        protected override void OnEnable()
        {
            EnsureValidState();
            base.OnEnable();
        }

        private void ValidateToggleIsInGroup(Toggle toggle)
        {
            if (toggle == null || !m_Toggles.Contains(toggle))
                throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", new object[] { toggle, this }));
        }

        /// <summary>Turns the other toggles off, firing their events if sendCallback.</summary>
        internal void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            ValidateToggleIsInGroup(toggle);
            foreach (Toggle t in m_Toggles.ToList())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        /// <summary>Turns the first toggle on if none is and switching off is not allowed; leaves only the first of several on.</summary>
        internal void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0]);
            }
            List<Toggle> active = ActiveToggles().ToList();
            if (active.Count > 1)
            {
                Toggle first = GetFirstActiveToggle();
                foreach (Toggle t in active)
                {
                    if (t == first) continue;
                    t.isOn = false;
                }
            }
        }

        internal bool AnyTogglesOn() { return m_Toggles.Find(x => x.isOn) != null; }

        private IEnumerable<Toggle> ActiveToggles() { return m_Toggles.Where(x => x.isOn); }

        private Toggle GetFirstActiveToggle() { return ActiveToggles().FirstOrDefault(); }
    }
}
