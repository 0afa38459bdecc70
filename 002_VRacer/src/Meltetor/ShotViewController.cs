/*
 * Edits the camera mode and target of the film's selected shot. The mode comes from two shot
 * fields: target < 0 means Free, otherwise attached < 0 means Track, else Follow. Modify pauses
 * playback, copies the shot's settings into two property controllers and shows the edit panel.
 * While the session is open, changes preview live on the free camera through Refresh.
 * QuitModify(true) records undo on FilmViewController and writes the choice back;
 * QuitModify(false) only closes the panel. A replay time change or a positive Timer.animationSpeed
 * ends the session without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Meltetor.UI;

namespace Meltetor
{
    public class ShotViewController : JMonoBehaviour
    {
        enum Type
        {
            Follow,
            Track,
            Free
        }

        Type ViewType
        {
            get
            {
                if (_controller.SelectedShot.target < 0)
                    return Type.Free;
                else if (_controller.SelectedShot.attached < 0)
                    return Type.Track;
                else
                    return Type.Follow;
            }
        }

        /// <summary>
        /// Camera type values are 0 Follow, 1 Track and 2 Free, in the same order as Type and
        /// viewNames.
        /// </summary>
        PropertyController<int> _cameraTypeProp = new PropertyController<int>(0);
        PropertyController<int> _targetProp = new PropertyController<int>(0);

        /// <summary>
        /// Cleared while Modify copies shot values in, so loading them does not trigger Refresh.
        /// </summary>
        bool _sendPropEvents = true;

        [SerializeField]
        GameObject _mainContainer, _editContainer;
        [SerializeField]
        TextMeshProUGUI _cameraTypeLabel, _targetLabel, _actualTargetLabel;
        [SerializeField]
        ComboSliderController _cameraType, _targetTemplate;
        [SerializeField]
        DirectorTimelineController _timeline;
        ComboSliderController _target;

        [SerializeField]
        FilmViewController _filmViewController;

        IFilmController _controller;
        IRaceReplayManager _replayManager;

        List<string> _players = new List<string>();

        bool _modifying;
        public bool Modifying => _modifying;

        void OnEnable()
        {
            // Labels are looked up again on each enable, in Type order, so the enum can index
            // them.
            viewNames = new string[]{
                LocalizationManager.Instance.Get("menu.followcam"),
                LocalizationManager.Instance.Get("menu.trackercam"),
                LocalizationManager.Instance.Get("menu.freecam")
            };

            _modifying = false;
            _sendPropEvents = true;
            _mainContainer.SetActive(true);
            _editContainer.SetActive(false);

            _replayManager = JServices.Get<IRaceReplayManager>();
            _controller = JServices.Get<IFilmController>();

            _players.Clear();
            foreach (var opp in _replayManager.ReplayOpponents)
                _players.Add(opp.name);

            // The template stays hidden. A fresh copy is built beside it on each enable with the
            // current opponent list, and OnDisable destroys it.
            _targetTemplate.gameObject.SetActive(false);

            _target = Instantiate<ComboSliderController>(_targetTemplate, _targetTemplate.transform.parent);
            _target.transform.SetSiblingIndex(_targetTemplate.transform.GetSiblingIndex() + 1);
            _target.gameObject.SetActive(true);
            _target.Bind(_targetProp, new Vector2Int(0, _replayManager.ReplayOpponents.Count), _players.ToArray());
        }

        void OnDisable()
        {
            _modifying = false;
            _replayManager.OnTimeChanged -= OnTimeChanged;
            Destroy(_target.gameObject);
        }

        private void Start()
        {
            _targetProp.OnValueChanged += x => {
                if (!_sendPropEvents)
                    return;
                Refresh();
            };

            _cameraTypeProp.OnValueChanged += x => {
                if (!_sendPropEvents)
                    return;
                Refresh();
            };

            // Bound in Start, after both change handlers are attached.
            _cameraType.Bind(_cameraTypeProp, new Vector2Int(0, 3), viewNames);
        }

        string[] viewNames;

        private void Update()
        {
            // Labels follow the selected shot every frame, whether or not an edit session is open.
            _cameraTypeLabel.text = viewNames[(int)ViewType];

            _targetLabel.gameObject.SetActive(ViewType != Type.Free);
            _actualTargetLabel.gameObject.SetActive(ViewType != Type.Free);
            // target indexes _players directly, so it must be below the opponent count.
            if (ViewType != Type.Free)
                _actualTargetLabel.text = _players[_controller.SelectedShot.target];

            // The target slider is hidden when the Free mode (2) is picked.
            _target.gameObject.SetActive(_cameraTypeProp.Value != 2);

            if (_modifying)
            {
                // Playback resuming ends the edit session without saving.
                if (Timer.animationSpeed > 0)
                {
                    QuitModify(false);
                }
            }
        }

        /// <summary>
        /// Looked up lazily and cached after the first successful find.
        /// </summary>
        BikeRigFreeCam _freeCam;
        BikeRigFreeCam FreeCam
        {
            get
            {
                if (_freeCam == null)
                    _freeCam = FindObjectOfType<BikeRigFreeCam>();
                return _freeCam;
            }
        }

        /// <summary>
        /// Previews the pending choice on the free camera. Follow attaches to the player and
        /// targets it, Track only targets it, and Free sets both to -1.
        /// </summary>
        void Refresh()
        {
            switch (_cameraTypeProp.Value)
            {
                case 0:
                    FreeCam.SetAttached(_targetProp.Value);
                    FreeCam.SetTarget(_targetProp.Value);
                    break;
                case 1:
                    FreeCam.SetAttached(-1);
                    FreeCam.SetTarget(_targetProp.Value);
                    break;
                case 2:
                    FreeCam.SetAttached(-1);
                    FreeCam.SetTarget(-1);
                    break;
            }
        }

        public void Modify()
        {
            // Playback is paused so the session starts at a fixed time. Any later time change
            // calls QuitModify(false).
            if (_replayManager.Speed > 0)
                _timeline.TogglePause();

            _replayManager.OnTimeChanged += OnTimeChanged;

            _sendPropEvents = false;
            // The reverse of the ViewType rules, written into the camera type property.
            if (_controller.SelectedShot.target == -1)
                _cameraTypeProp.Value = 2;
            else if (_controller.SelectedShot.attached == -1)
                _cameraTypeProp.Value = 1;
            else
                _cameraTypeProp.Value = 0;

            // Free shots have target -1, so the slider falls back to player 0.
            _targetProp.Value = _controller.SelectedShot.target >= 0 ? _controller.SelectedShot.target : 0;
            _sendPropEvents = true;

            _mainContainer.SetActive(false);
            _editContainer.SetActive(true);
            _modifying = true;
        }

        public void QuitModify(bool state)
        {
            // Removing the handler first stops it from running again. Removing a handler that was
            // never added does nothing.
            _replayManager.OnTimeChanged -= OnTimeChanged;

            _modifying = false;

            var prevAttached = _controller.SelectedShot.attached;
            var prevTarget = _controller.SelectedShot.target;

            if (state)
            {
                // _modifying is already false at this point, so RecordUndo snapshots the film
                // instead of cancelling the session.
                _filmViewController.RecordUndo();

                switch (_cameraTypeProp.Value)
                {
                    case 0:
                        _controller.SelectedShot.attached = _targetProp.Value;
                        _controller.SelectedShot.target = _targetProp.Value;
                        break;
                    case 1:
                        _controller.SelectedShot.attached = -1;
                        _controller.SelectedShot.target = _targetProp.Value;
                        break;
                    case 2:
                        _controller.SelectedShot.attached = -1;
                        _controller.SelectedShot.target = -1;
                        break;
                }

                // When the mode or target changed, every keyframe of the shot is overwritten with
                // the same current free-camera view object.
                if (prevAttached != _controller.SelectedShot.attached || prevTarget != _controller.SelectedShot.target)
                {
                    var v = (ViewInfo)FreeCam.CurrentValue;
                    foreach (var k in _controller.SelectedShot.keyframes)
                        k.value = v;
                }
            }

            _mainContainer.SetActive(true);
            _editContainer.SetActive(false);
        }

        void OnTimeChanged()
        {
            QuitModify(false);
        }
    }
}
