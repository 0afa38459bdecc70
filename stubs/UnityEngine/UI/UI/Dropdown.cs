// Stand-in for UnityEngine.UI.Dropdown (Unity UI package), written for this project: the options
// and the chosen index (kept within the options). The option list is not shown.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        internal class OptionData
        {
            [SerializeField] private string m_Text;

            internal string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();

        internal List<OptionData> options
        {
            get { return m_Options; }
        }

        public int value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        private void Set(int input)
        {
            if (input == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, options.Count - 1);
        }
    }
}
