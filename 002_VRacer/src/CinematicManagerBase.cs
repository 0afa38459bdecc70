/*
 * Holds the track band mesh and the TrackInfo built from it, as a base for cinematic managers.
 * Awake can pause all audio through AudioListener.pause and builds TrackInfo from any band already
 * assigned. In play mode, Start replaces the band with the curve of the track from
 * Track.FindTrack, stores that track in Globals, initialises it and rebuilds TrackInfo. Ready and
 * CheckTrackInfo rebuild TrackInfo on demand when it is missing.
 */
using UnityEngine;


/// <summary>
/// Use to generate a track with uvs constant per lengths of track
/// </summary>
public class CinematicManagerBase :MonoBehaviour
{
    public MeshFilter trackBand;    
    protected TrackInfo _trackInfo;
    
    public bool reverse = false;
    public bool swapUvs;
    public bool disableAudio = true;
    
    protected virtual void Awake()
    {
        if (disableAudio)
            AudioListener.pause = true;

        if (_trackInfo == null)
            RefreshTrackInfo();
    }
       
    protected virtual void Start()
    {
        if (Application.isPlaying)
        {
            var t = Track.FindTrack(reverse);
            trackBand = t.trackCurve;
            Globals.Track = t;
            t.Init();
            RefreshTrackInfo();
        }
    }

    public bool Ready
    {
        get
        {
            if (_trackInfo != null)
                return true;
            if (trackBand != null)
                RefreshTrackInfo();
            return _trackInfo != null;
        }
    }

    protected bool CheckTrackInfo()
    {
        if (trackBand == null)
            return false;
        // A TrackInfo with zero length is treated as not built and is rebuilt.
        if (_trackInfo == null || _trackInfo.Length == 0)
            RefreshTrackInfo();
        return _trackInfo != null;
    }

    [ContextMenu("RefreshTrackInfo")]
    protected void RefreshTrackInfo()
    {
        Debug.Log("Creating track info");

        if (trackBand)
        {
            _trackInfo = new TrackInfo(trackBand, reverse, swapUvs, true);
            var count = _trackInfo.Length;
        }
    }
}
