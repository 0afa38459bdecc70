/*
 * Each time the object is enabled, shows the photo-mode help when the "ui" state machine is
 * currently in "photomode" and the create-mode help otherwise, never both.
 */
using Meltetor;
using Meltetor.StateMachines;
using UnityEngine;

namespace Meltetor
{
    public class PhotoHelp : JMonoBehaviour
    {
        [SerializeField] private GameObject _createModeHelp;

        [SerializeField] private GameObject _photoModeHelp;

        private void OnEnable()
        {
            var photoMode = Manager<StateManager>.Instance.GetStateMachine("ui").CurrentStateId == "photomode";
            _photoModeHelp.SetActive(photoMode);
            _createModeHelp.SetActive(!photoMode);
        }
    }
}
