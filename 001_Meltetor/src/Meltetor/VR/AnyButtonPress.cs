/*
 * Merges several joypad buttons into one pressed or released state and, only when that state
 * changes, sets the VR input module's forcePress or forceRelease flag.
 */
using UnityEngine.EventSystems;

namespace Meltetor.VR
{
    public class AnyButtonPress
    {
        private bool _down = false;
        private VRInput.Button[] _buttons;
        private VRInputModule _module;
        
        public AnyButtonPress(VRInputModule module, VRInput.Button[] joypadValidationButtons)
        {
            _buttons = joypadValidationButtons;
            _module = module;
        }

        public void Update()
        {
            bool state = false;
            foreach (var button in _buttons)
            {
                state = state || VRInput.IsDown(button);
            }

            // Only edges act, so holding two buttons and releasing one keeps the state true and
            // forces no release.
            if (_down != state)
            {
                _down = state;
                if (_down)
                    _module.forcePress = true;
                else
                    _module.forceRelease = true;
            }
        }

        /// <summary>
        /// A release is forced if still held, so the module is not left pressed.
        /// </summary>
        public void Dispose()
        {
            if(_down)
                _module.forceRelease = true;
        }
    }
}
