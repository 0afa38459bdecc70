/*
 * Detaches the referenced reflection probe to the scene root on `Awake`. It reattaches the probe
 * to its original parent whenever the "ui" state machine enters "main".
 */
using UnityEngine;
using FMODUnity;
using Cinemachine;
using UnityEngine.Rendering.Universal;
using Meltetor.UI;
using Meltetor.StateMachines;

namespace Meltetor 
{
    public class MainReflectionProbe : JMonoBehaviour, IStateListener
    {
        [SerializeField]  private Transform mainReflectionProbe;
        private Transform _parent;

        private void Awake()
        {
            // The parent must be captured before detaching, because afterwards it is null.
            _parent = mainReflectionProbe.parent;
            mainReflectionProbe.parent = null;
        }

        void Start()
        {
            // This subscribes in `Start`, so transitions to "main" before `Start` are not seen.
            StateManager.Instance.GetStateMachine("ui").AddListener(this);
        }

        public void OnEnterState(SingleState state)
        {
            if(state.Id == "main")
            {
                mainReflectionProbe.parent = _parent;
            }
        }
        
    }
}
