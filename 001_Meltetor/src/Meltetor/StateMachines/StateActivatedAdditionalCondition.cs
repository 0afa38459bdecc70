using UnityEngine;

namespace Meltetor.StateMachines
{
    /// <summary>
    /// A component that allows to make an additional check after a certain state has appeared.
    /// </summary>
    [RequireComponent(typeof(StateActivated))]
    public class StateActivatedAdditionalCondition : JMonoBehaviour
    {
        void OnValidate()
        {
            // Wires itself into the sibling StateActivated so its OnEnable can consult this check.
            GetComponent<StateActivated>().condition = this;
        }

        public virtual bool AdditionalCondition()
        {
            return true;
        }
    }

}
