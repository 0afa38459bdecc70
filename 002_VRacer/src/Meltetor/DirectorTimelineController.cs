/*
 * Drives the replay timeline UI: a main progress slider over the whole replay, an optional zoomed
 * slider over a sub-range set by two limit sliders, a speed picker and a clock. Slider values are
 * normalized 0..1 fractions of _replayManager.Length. Each frame, Update either writes the
 * scrubbed position into _replayManager.Time or reads the current race time back into the sliders.
 * Speed is held as an index into _replaySpeed through _speed, whose listener pushes the real
 * multiplier to the manager, so pause, scrub and play all go through that index. Selection events
 * from the film controller pause playback and jump the replay to the chosen keyframe.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace Meltetor
{
    public class DirectorTimelineController : JMonoBehaviour
    {
        public TextMeshProUGUI timer;
        public Slider progressSlider;
        public Slider zoomProgressSlider;
        public Slider leftLimitSlider;
        public Slider rightLimitSlider;
        public RectTransform leftLimit;
        public RectTransform rightLimit;
        public ComboSliderController replaySpeed;
        public Image playButton;
        public Sprite play;
        public Sprite pause;
        [SerializeField] private float _zoomMultiplier = 1.5f;
        private IRaceReplayManager _replayManager;
        private bool _timelinePressed;
        private int _storedSpeed;
        private IFilmController _film;

        /// <summary>
        /// Index into _replaySpeed, not a multiplier; the default 3 means 1x.
        /// </summary>
        private PropertyController<int> _speed = new PropertyController<int>(3);
        /// <summary>
        /// Entries line up with _replaySpeedLabels; index 0 is pause.
        /// </summary>
        private float[] _replaySpeed = {0f, 0.1f, 0.5f, 1f, 2f};
        private string[] _replaySpeedLabels = {"0", "0.1", "0.5", "1", "2"};
        /// <summary>
        /// Zoom factor for the limit window, which spans 1/zoom of the replay, so 1 shows all of
        /// it.
        /// </summary>
        private float zoom = 1;
        private bool _zoomTimelinePressed;
        [SerializeField] private bool _playOnEnable;

        private void Start()
        {
            _replayManager = JServices.Get<IRaceReplayManager>();
            replaySpeed.Bind(_speed, new Vector2Int(0, _replaySpeedLabels.Length - 1), _replaySpeedLabels);
            _speed.OnValueChanged += x =>
            {
                float speed = _replaySpeed[x];
                // The button shows the play icon while paused and the pause icon while running.
                playButton.sprite = speed == 0 ? play : pause;
                _replayManager.Speed = speed;
            };
            if (leftLimitSlider)
            {
                leftLimitSlider.onValueChanged.AddListener((float x) =>
                {
                    // The left mask widens with the left limit: with an 800-wide parent and x =
                    // 0.25 it is 200 wide, covering the excluded start.
                    leftLimit.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                        x * leftLimit.transform.parent.GetComponent<RectTransform>().rect.width);
                    _replayManager.ReplayRange = new Vector2(x, rightLimitSlider.value);
                });
                rightLimitSlider.onValueChanged.AddListener((float x) =>
                {
                    // The right mask covers the part after the right limit, hence 1 - x.
                    rightLimit.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                        (1 - x) * rightLimit.transform.parent.GetComponent<RectTransform>().rect.width);
                    _replayManager.ReplayRange = new Vector2(leftLimitSlider.value, x);
                });
            }
        }

        private void OnEnable()
        {
            _film = JServices.Get<IFilmController>();
            _film.OnSelectionChanged += OnFilmSelectionChanged;
            if (_playOnEnable)
            {
                // On first enable OnEnable runs before Start, where _replayManager is fetched, so
                // the start is routed through Globals.Instance.Wait rather than called here.
                Globals.Instance.Wait(0f, () => { PlayFromStart(); });
            }
        }

        private void Update()
        {
            if (timer)
            {
                timer.text = Timer.Display(TimeManager.Instance.CurrentRaceTime);
            }

            if (_timelinePressed)
            {
                // when timelinePressed, update timeline scrolling as per cursor position
                if (_zoomTimelinePressed)
                {
                    // Scrubbing the zoomed slider maps its value into the limit range: with range
                    // (0.2, 0.6) and value 0.5 the time is 0.4 of Length, and the main slider then
                    // follows.
                    float time = _replayManager.Length *
                                 Mathf.Lerp(_replayManager.ReplayRange.x, _replayManager.ReplayRange.y,
                                     zoomProgressSlider.value);
                    _replayManager.Time = time;
                    progressSlider.value = TimeManager.Instance.CurrentRaceTime / _replayManager.Length;
                }
                else
                {
                    _replayManager.Time = _replayManager.Length * progressSlider.value;
                    if (zoomProgressSlider != null)
                    {
                        // Position of the current time inside the limit range, clamped to 0..1:
                        // with range (0.2, 0.6) and time at 0.3 of Length, the zoom slider sits at
                        // 0.25.
                        zoomProgressSlider.value = Mathf.Clamp01(
                            (TimeManager.Instance.CurrentRaceTime / _replayManager.Length -
                             _replayManager.ReplayRange.x) /
                            (_replayManager.ReplayRange.y - _replayManager.ReplayRange.x));
                    }
                }
            }
            else
            {
                // otherwise update the timeline cursor position as per current time
                progressSlider.value = TimeManager.Instance.CurrentRaceTime / _replayManager.Length;
                if (zoomProgressSlider != null)
                {
                    zoomProgressSlider.value = Mathf.Clamp01(
                        (TimeManager.Instance.CurrentRaceTime / _replayManager.Length -
                         _replayManager.ReplayRange.x) /
                        (_replayManager.ReplayRange.y - _replayManager.ReplayRange.x));
                }
            }
        }

        private void OnDisable()
        {
            if (_film != null)
            {
                _film.OnSelectionChanged -= OnFilmSelectionChanged;
            }

            if (leftLimitSlider != null)
            {
                // Setting the sliders back to 0 and 1 fires their listeners when the values
                // change, which returns ReplayRange to the full replay.
                zoom = 1;
                leftLimitSlider.value = 0;
                rightLimitSlider.value = 1;
            }
        }

        private void OnFilmSelectionChanged()
        {
            // Pausing first keeps playback from moving off the selected keyframe.
            if (_replayManager.Speed > 0)
            {
                TogglePause();
            }

            // Keyframe frames count at 90 per second, matching FilmController.fps, so frame 180
            // becomes time 2.
            _replayManager.Time = _film.SelectedKeyFrame.frame * 1f / 90;
        }

        public void PlayFromStart()
        {
            if (_replayManager.Speed > 0)
            {
                TogglePause();
            }

            // By this point playback is paused, so the TogglePause below resumes at index 3 (1x)
            // from time 0.
            _replayManager.Time = 0;
            _speed.Value = 0;
            TogglePause();
        }

        public void TogglePause()
        {
            float speed = _replayManager.Speed;
            // Toggles only between pause (index 0) and 1x (index 3), not back to any other speed
            // picked earlier.
            _speed.Value = speed > 0 ? 0 : 3;
        }

        public void OnZoomTimelinePressed()
        {
            _zoomTimelinePressed = true;
            OnTimelinePressed();
        }

        public void OnZoomTimeLineReleased()
        {
            _zoomTimelinePressed = false;
            OnTimelineReleased();
        }

        public void OnTimelinePressed()
        {
            _timelinePressed = true;
            // Playback is halted while the cursor is dragged, and the index saved here is restored
            // on release.
            _storedSpeed = _speed.Value;
            _speed.Value = 0;
        }

        public void OnTimelineReleased()
        {
            _timelinePressed = false;
            _speed.Value = _storedSpeed;
        }

        public void ZoomIn()
        {
            // Zooming in stops once the visible span, Length / zoom, is 2 or less in Length's
            // units; RefreshZoom still runs and recentres the window.
            if (_replayManager.Length / zoom > 2)
            {
                zoom *= _zoomMultiplier;
            }

            RefreshZoom();
        }

        public void ZoomOut()
        {
            if (zoom > 1)
            {
                zoom /= _zoomMultiplier;
                // Clamping at 1 keeps the window from growing past the whole replay.
                zoom = Mathf.Max(zoom, 1);
                RefreshZoom();
            }
        }

        private void RefreshZoom()
        {
            var T = TimeManager.Instance.CurrentRaceTime / _replayManager.Length;
            // new bounds of zoom for z = zoom at current time t(0..1), expressed in normalized time
            // xl = t - 0.5 / z
            // xr = t + 0.5 / z
            // if xl < 0 : xl -= xl; xr -= xl;
            // else if xr > 1 : xr += 1 - xr; xl += 1 - xr;
            var xr = new Vector2(T - 0.5f / zoom, T + 0.5f / zoom);
            // Trace: T = 0.1 and zoom = 2.25 give (-0.122, 0.322); shifting right by 0.122 yields
            // (0, 0.444), keeping the same width inside 0..1.
            if (xr.x < 0)
            {
                xr -= xr.x * Vector2.one;
            }
            else if (xr.y > 1)
            {
                xr += (1 - xr.y) * Vector2.one;
            }

            // Writing the sliders fires their listeners, which resize the masks and update
            // ReplayRange.
            leftLimitSlider.value = xr.x;
            rightLimitSlider.value = xr.y;
        }
    }
}
