/*
 * Debug helper that only works in the editor. It turns its object into an invisible button. A
 * click forces the medal medalIndex through ForceMedalOnEventForDebug, pops the current "ui" state
 * and pushes the same state id again after half a second, so the screen rebuilds with the forced
 * result.
 */
using System.Collections;
using Meltetor;
using Meltetor.StateMachines;
using UnityEngine;
using UnityEngine.UI;
using VRacer.DataModel;

namespace VRacer.UI.View
{
	public class UIDebugCareerMode : MonoBehaviour
	{
		public int medalIndex = 0;
        
		private void Start()
        {
            if (Application.isEditor)
            {
                var b = gameObject.AddComponent<Button>();
                b.transition = Selectable.Transition.None;
                // A transparent Image is added only when no Graphic exists, giving the button
                // something to receive clicks without drawing anything.
                if (gameObject.GetComponent<Graphic>() == null)
                {
                    var g = gameObject.AddComponent<Image>();
                    g.color = new Color(0, 0, 0, 0);
                }
                b.onClick.AddListener(() => {
                    // Runs on the Globals singleton instead of this component, so the coroutine
                    // does not depend on this object staying active while its state is popped.
                    JMonoSingleton<Globals>.Instance.StartCoroutine(Wait());
                });
            }
        }

		private IEnumerator Wait()
		{
			JMonoSingleton<UICoreController>.Instance.CurrentCareer.ForceMedalOnEventForDebug(medalIndex);
			var sm = JMonoSingleton<StateManager>.Instance.GetStateMachine("ui");
			string tmp = sm.CurrentStateId;
			sm.PopState();
			yield return new WaitForSeconds(0.5f);
			sm.PushState(tmp);

		}
	}
}
