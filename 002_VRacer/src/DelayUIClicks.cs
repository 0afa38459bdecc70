/*
 * Each time the "ui" state machine enters a state, this object's CanvasGroup stops blocking
 * raycasts for two frames plus 0.25 seconds, so UI raycasts do not land on it during that time.
 */
using System.Collections;
using UnityEngine;
using Meltetor.StateMachines;

public class DelayUIClicks : MonoBehaviour, IStateListener
{
    private CanvasGroup _group;
    private WaitForSeconds _waiter;
    private WaitForEndOfFrame _waiterFrame;

    public void OnEnterState(SingleState state)
    {
        if (this.enabled)
        {
            // The coroutine runs on the StateManager, so it keeps going even if this object is
            // deactivated meanwhile.
            JMonoSingleton<StateManager>.Instance.StartCoroutine(DelayClick());
        }
    }

    private IEnumerator DelayClick()
    {
        this._group.blocksRaycasts = false;
        yield return this._waiterFrame;
        yield return this._waiterFrame;
        yield return this._waiter;
        this._group.blocksRaycasts = true;
    }

    void Start()
    {
        this._waiter = new WaitForSeconds(0.25f);
        this._group = GetComponent<CanvasGroup>();
        JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").AddListener(this);
    }
}
