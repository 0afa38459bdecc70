/*
 * Edits a TMP input field through the VR keyboard. The field's text goes into a new
 * PropertyController whose changes are written back to the field. When the keyboard is validated
 * or cancelled, the field gets one onEndEdit call.
 */
using UnityEngine;
using Meltetor.UI;
using TMPro;

namespace Meltetor.VR
{
    public class VRKeyBoardManager : MonoBehaviour
    {
        public VRKeyboardController keyboard;
        TMP_InputField _currentInput;
        PropertyController prop = new PropertyController();

        public void OnInputFieldSelected(TMP_InputField input, string title)
        {
            // Ends any field still being edited first, so that field gets its own end-edit event.
            OnHideKeyboard();

            _currentInput = input;
            prop = new PropertyController();
            prop.Value = input.text;
            prop.OnValueChanged += x => input.text = x as string;
            keyboard.gameObject.SetActive(true);
            keyboard.Init(prop, title, true, OnHideKeyboard, OnHideKeyboard);
        }

        void OnHideKeyboard()
        {
            if (_currentInput != null)
            {
                _currentInput.onEndEdit.Invoke(_currentInput.text);
                Debug.Log("Sending validation event for InputField: " + _currentInput.name);
                _currentInput = null;
            }
        }
    }
}
