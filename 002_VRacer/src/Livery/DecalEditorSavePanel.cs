/*
 * Exit dialog of the decal editor. TryExit shows it with a title chosen by composition type. Save
 * and Discard set DecalManager.shouldSave and start a coroutine that leaves the editor, while
 * Cancel only hides the dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Meltetor.VR;

namespace Livery
{
    public class DecalEditorSavePanel : MonoBehaviour
    {
        public Transform root;
        public CanvasGroup canvasToFade;
        public GraphicRaycaster _raycaster;
        public RectTransform sizeContainer;
		public Meltetor.UI.LocalizedText title;

        public void TryExit()
        {
			title.key = JMonoSingleton<DecalManager>.Instance.composition.type == VRacer.GameLogic.CompositionType.Logos ? "exit logo editor" : "exit livery editor";
			title.Process();
			Show(true);
            // The root's height is matched to sizeContainer after Show activates it.
            root.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sizeContainer.rect.size.y);
        }

        public void Save()
        {
            JMonoSingleton<DecalManager>.Instance.shouldSave = true;
            QuitLiveryEditor();
        }

        public void Discard()
        {
            JMonoSingleton<DecalManager>.Instance.shouldSave = false;
            QuitLiveryEditor();
        }

        public void Cancel()
        {
            Show(false);
        }

        void QuitLiveryEditor()
        {
            StartCoroutine(DoQuit());
        }

        IEnumerator DoQuit()
        {
            // Logo editing quits through GarageState and returns at once. Otherwise the hand
            // controllers are disabled for 0.5 s around popping the ui state machine, and the same
            // hands found here are re-enabled afterward.
            if (JMonoSingleton<DecalManager>.Instance.composition.type == VRacer.GameLogic.CompositionType.Logos)
            {
                FindObjectOfType<VRacer.GameLogic.GarageState>().QuitLogoEditing();
                Show(false);
                yield break;
            }
            else
            {
                var hands = FindObjectsOfType<HandStateController>();
                foreach (HandStateController hand in hands)
                {
                    hand.enabled = false;
                }
                yield return new WaitForSeconds(0.5f);
                JMonoSingleton<Meltetor.StateMachines.StateManager>.Instance.GetStateMachine("ui").PopState();
                foreach (HandStateController hand in hands)
                {
                    hand.enabled = true;
                }
                Show(false);
            }
        }

        void Show(bool state)
        {
            root.gameObject.SetActive(state);
            // While the dialog shows, the canvas behind it fades to 0.05 alpha. Outside VR, that
            // canvas's raycaster is also turned off so it cannot be clicked.
            canvasToFade.alpha = state ? .05f : 1; ;
            if (!VRInput.isVR)
            {
                canvasToFade.GetComponent<GraphicRaycaster>().enabled = !state;
            }
        }
    }
}
