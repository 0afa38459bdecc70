/*
 * Drives a PlayableDirector through a staged sequence. Playback starts a few frames after
 * enabling, freezes at pauseTime together with the child particle systems, and can loop a time
 * window. On Continue it resumes after a frame delay and deactivates once the director's time is
 * 0. Continue also switches the wrap mode to None, which OnDisable restores. Release hands back
 * the pooled bikes of child SmallBike components before switching the object off.
 */
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PlayableDirector))]
public class PlayableAnimation : MonoBehaviour
{
    public int playFrameDelay = 2;
    public int resumeFrameDelay = 2;
    public float pauseTime = 1f;
    public Vector2 loopTime = Vector2.zero;

    /// <summary>
    /// _playIn counts frames until Play is called; _resumeIn stays -1 until Continue arms it.
    /// </summary>
    private int _playIn = 2;
    private int _resumeIn = -1;

    private PlayableDirector _playableDirector;
    private bool _paused;
    private bool _continue;

    private ParticleSystem[] _particles;
    private DirectorWrapMode _wrapMode;

    private void Awake()
    {
        _particles = GetComponentsInChildren<ParticleSystem>(true);
        _playableDirector = GetComponent<PlayableDirector>();

        // A pause coming from the director itself also marks the sequence as paused, which lets
        // the resume countdown run.
        _playableDirector.paused += (x) => { _paused = true; };

        _wrapMode = _playableDirector.extrapolationMode;
    }

    private void OnEnable()
    {
        _playIn = playFrameDelay;
        _resumeIn = -1;
        _continue = false;
        _paused = false;
    }

    private void OnDisable()
    {
        _playableDirector.extrapolationMode = _wrapMode;

        // True only when this component alone was disabled while its object stays active.
        if (gameObject.activeInHierarchy)
        {
            Release();
        }
    }

    private void Update()
    {
        if (_playIn > 0)
        {
            _playIn--;
            if (_playIn == 0)
            {
                _playableDirector.Play();
            }
        }

        // Pauses on the frame whose step would cross pauseTime, then snaps time to exactly
        // pauseTime and evaluates so the frozen pose matches it.
        if (pauseTime > 0 && _playIn == 0 && !_paused
            && _playableDirector.time + Time.deltaTime > pauseTime)
        {
            _playableDirector.Pause();
            foreach (var p in _particles)
            {
                if (p != null)
                    p.Pause();
            }

            _playableDirector.time = pauseTime;
            _playableDirector.Evaluate();
            _paused = true;
        }

        if (loopTime.y > 0 && !_continue
            && _playableDirector.time + Time.deltaTime > loopTime.y)
        {
            // Wraps by the overshoot: with loopTime (2,5) and time 5.3, the director jumps to 2.3.
            // Once Continue is called the loop is skipped, so playback can run past the window.
            _playableDirector.time = loopTime.x + (_playableDirector.time - loopTime.y);
            _playableDirector.Evaluate();
        }

        // While not paused, the countdown stops at 1 and waits; Continue sets _paused, so normally
        // it runs straight down to 0 and playback resumes.
        if (_resumeIn > 0)
        {
            if (_paused)
                _resumeIn--;
            else if (_resumeIn > 1)
                _resumeIn--;

            if (_resumeIn == 0)
            {
                _playableDirector.Play();
                foreach (var p in _particles)
                {
                    if (p != null)
                        p.Play();
                }
            }
        }

        // After resuming, a director time of exactly 0 is taken as the end of the sequence, and
        // the object is released.
        if (_resumeIn == 0 && _playableDirector.time == 0)
        {
            Release();
        }
    }

    public void Release()
    {
        foreach (var b in GetComponentsInChildren<SmallBike>(true))
        {
            b.Release();
        }

        gameObject.SetActive(false);
    }

    public void Continue()
    {
        if (!_continue)
        {
            _continue = true;
            _paused = true;
            _resumeIn = resumeFrameDelay;
            _playableDirector.extrapolationMode = DirectorWrapMode.None;
        }
    }
}
