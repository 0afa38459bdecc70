using System;
using Meltetor.StateMachines;
using UnityEngine;

namespace Deprecated
{
    /// <summary>
    /// Legacy in-game UI hook: follows the "ui" state machine, where state "none" means the race
    /// is shown and any other state means the menus are, and raises onUiVisible each time the menus
    /// come up. Also holds the replay manager template used by the replay displays.
    /// </summary>
    public class UIMainController : MonoBehaviour, IStateListener
    {
        public const string HiddenState = "none";

        public IReplayManager replayManagerTemplate;

        private StateMachine _ui;
        private bool _visible;

        public event Action onUiVisible;

        public bool CurrentlyVisible
        {
            get { return _visible; }
        }

        /// <summary>
        /// Starts following the "ui" state machine; raises onUiVisible at once if the menus are
        /// shown.
        /// </summary>
        public void Init()
        {
            if (_ui == null && StateManager.Exists)
            {
                _ui = StateManager.Instance.GetStateMachine("ui");
                if (_ui != null)
                {
                    _ui.AddListener(this);
                }
            }
            _visible = false;
            if (_ui != null && _ui.CurrentState != null)
            {
                OnEnterState(_ui.CurrentState);
            }
        }

        public void OnEnterState(SingleState state)
        {
            bool visible = state.Id != HiddenState;
            if (visible && !_visible)
            {
                _visible = true;
                onUiVisible?.Invoke();
            }
            _visible = visible;
        }

        private void OnDestroy()
        {
            if (_ui != null)
            {
                _ui.RemoveListener(this);
            }
        }
    }
}
