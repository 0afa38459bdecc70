// Stand-in for TMPro.TMP_InputField (TextMesh Pro package), written for this project: the text;
// selecting the field focuses it, deselecting it (or a submit, or the return key, while focused)
// ends the edit (onEndEdit); while focused it takes the text typed on the keyboard.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISubmitHandler, IPointerClickHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        private bool m_IsFocused;
        private bool m_AllSelected;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        private void ActivateInputField()
        {
            if (m_IsFocused || !IsActive() || !IsInteractable()) return;
            m_IsFocused = true;
            m_AllSelected = true;
        }

        private void DeactivateInputField()
        {
            if (!m_IsFocused) return;
            m_IsFocused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        private void Update()
        {
            if (!m_IsFocused) return;
            foreach (char c in Input.inputString)
            {
                // focusing selects the whole text: what is typed first replaces it
                if (m_AllSelected && c != '\n' && c != '\r')
                {
                    m_Text = string.Empty;
                }
                m_AllSelected = false;
                if (c == '\b')
                {
                    if (m_Text.Length > 0) m_Text = m_Text.Substring(0, m_Text.Length - 1);
                }
                else if (c == '\n' || c == '\r')
                {
                    DeactivateInputField();
                    return;
                }
                else
                {
                    m_Text += c;
                }
            }
        }

        /// <summary>A click on the field is its own: it selects it rather than what lies under it.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (m_IsFocused)
            {
                DeactivateInputField();
            }
            else
            {
                ActivateInputField();
            }
        }
    }
}
