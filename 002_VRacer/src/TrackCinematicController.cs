/*
 * Drives a timeline by hand and turns its time into track distance for cinematic bikes. The
 * player's distance is startOffset plus director time times meterPerDirectorSeconds; opponents add
 * their own meterOffset. In play mode, Update handles the pause, rewind and fast-forward keys and
 * advances time from speed in km/h. It then places the player and raises OnUpdatePosition so that
 * subscribed opponents follow. In edit mode it re-runs Awake and places every other bike directly.
 */
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Manages bike cinematic controllers based in the current time of the timeline.
/// </summary>
[ExecuteInEditMode]
public class TrackCinematicController : CinematicManagerBase
{
    PlayableDirector _director;
    public PlayableDirector Director
    {
        get
        {
            if (_director == null)
                _director = GetComponentInParent<PlayableDirector>();
            return _director;
        }
    }   

    public event System.Action OnUpdatePosition = null;

    public float speed;
    public float meterPerDirectorSeconds = 100;
    public bool updateInPlayMode = true;
    public KeyCode pauseKey = KeyCode.P;
    public KeyCode rewindKey = KeyCode.I;
    public KeyCode fastForwardKey = KeyCode.O;
    public float fastForwardDistance = 500;
    public BikeCinematicController player;

   
    public double realTime = 0;
    public float startOffset = 0;
    
    protected override void Awake()
    {  
        realTime = 0;

        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

        // Manual mode means the director's time moves only when this class changes it.
        Director.timeUpdateMode = DirectorUpdateMode.Manual;
        realTime = 0;
        Director.time = (double) 0;
        Director.Evaluate();
        UpdatePosition();
    }

    void Update()
    {
        if (Application.isPlaying)
        {
            Director.timeUpdateMode = DirectorUpdateMode.Manual;

            if (Input.GetKeyDown(pauseKey))
                updateInPlayMode = !updateInPlayMode;


            if (Input.GetKeyDown(fastForwardKey))
                Director.time += (fastForwardDistance * 1) / meterPerDirectorSeconds;

            if (Input.GetKeyDown(rewindKey))
                Director.time = System.Math.Max(0, Director.time - (fastForwardDistance * 1) / meterPerDirectorSeconds);

            if (updateInPlayMode)
            {
                realTime += Time.deltaTime;
                UpdateProgress(Time.deltaTime);

            }
        }

        if (!Application.isPlaying)
            Awake();
        UpdatePosition();


        if (OnUpdatePosition != null) OnUpdatePosition();

        if (!Application.isPlaying)
        {
            // Opponents subscribe only in play mode, so in the editor each bike other than the
            // player is placed here.
            var bikes = FindObjectsOfType<BikeCinematicController>();
            foreach (var bike in bikes)
            {
                if (bike != player)
                    UpdateOpponentPosition(bike);
            }
        }
    }

    public void UpdatePosition()
    {
        var progressInMeter = startOffset + (float)(Director.time * meterPerDirectorSeconds);

        player.SetPosition(_trackInfo, progressInMeter, speed);
    }

    public void UpdateOpponentPosition(BikeCinematicController opponent)
    {
        var progressInMeter = startOffset + (float)(Director.time * meterPerDirectorSeconds) + opponent.meterOffset;
        opponent.SetPosition(_trackInfo, progressInMeter, speed);
    }

    public void UpdateProgress(float dt)
    {
        // speed is in km/h. For example, 180 km/h is 50 m/s, so a 0.02 s step moves 1 m, or 0.01 s
        // of director time at 100 m per second.
        Director.time += speed / 3.6f * dt / meterPerDirectorSeconds;
        Director.Evaluate();
    }
}
