/*
 * Race minimap. It subscribes to race start and stop and to the minimap setting, then hides
 * itself. Show reparents the track's minimap renderer under this object, clones one marker per
 * opponent after entry 0 and hooks Refresh to opponent movement. Refresh poses the track relative
 * to the bike and places the markers in the track curve's local space. Cleanup hides the map,
 * unhooks Refresh and destroys the markers and helper.
 */
using UnityEngine;

public class MiniMap : MonoBehaviour
{
    public Material trackMaterial;
    public Transform center;
    public Transform playerSpot;
    public Transform opponentSpot;
    public float opponentScale = 7f;
    public float spotScale;

    private Renderer _track;
    private Transform _minimapHelper;
    private Transform[] _opponents;
    private bool _inRace;

    void Start()
    {
        JMonoSingleton<GameManager>.Instance.OnPlayerCrossStartLine += OnCrossStartLine;
        JMonoSingleton<GameManager>.Instance.OnPlayerStopRacing += OnStopRacing;

        // Turning the setting on shows the map only during a race; turning it off always cleans
        // up.
        JMonoSingleton<LocalSettingsManager>.Instance.Settings.minimap.OnValueChanged += x =>
        {
            if (x && _inRace) Show();
            else Cleanup();
        };

        // Handlers were added before hiding, so they still reach this object while it is inactive.
        gameObject.SetActive(false);

        
    }

    private void OnCrossStartLine()
    {
        _inRace = true;
        if(JMonoSingleton<LocalSettingsManager>.Instance.Settings.minimap.Value) Show();
    }

    private void OnStopRacing()
    {
        _inRace = false;
        Cleanup();
    }

    private void Show()
    {
        // Cleaning up first means a repeated Show neither stacks markers nor hooks Refresh twice.
        Cleanup();
        if (!JMonoSingleton<LocalSettingsManager>.Instance.Settings.minimap.Value) return;
        gameObject.SetActive(true);
        _track = Globals.Track.TrackForMinimap;
        _track.gameObject.layer = gameObject.layer;
        _track.transform.SetParent(transform);
        _track.transform.localScale = Vector3.one;
        _track.sharedMaterial = trackMaterial;
        _minimapHelper = new GameObject("_minimapHelper").transform;
        // The helper is a child of the bike. Refresh sets its world pose to the track curve and
        // reads its local pose, giving the curve's pose relative to the bike.
        _minimapHelper.SetParent(Globals.MainBike.transform);
        JMonoSingleton<OpponentManager>.Instance.OnPostMove += Refresh;
        playerSpot.localScale = spotScale * Vector3.one;

        // One marker per opponent entry except entry 0; Refresh pairs marker i with entry i+1.
        _opponents = new Transform[JMonoSingleton<OpponentManager>.Instance.RaceOpponents.Count - 1];
        // The template is active while cloning so the clones start active, then it is hidden
        // again.
        opponentSpot.gameObject.SetActive(true);
        for (int i = 0; i < _opponents.Length; i++)
        {
            // Markers are children of the map track, so positions local to the track curve can be
            // written to them directly.
            _opponents[i] = Instantiate(opponentSpot, _track.transform);
            _opponents[i].localScale = opponentScale * Vector3.one;
        }

        opponentSpot.gameObject.SetActive(false);
    }

    private void Cleanup()
    {
        gameObject.SetActive(false);
        JMonoSingleton<OpponentManager>.Instance.OnPostMove -= Refresh;
        if (_opponents != null)
        {
            for (int i = 0; i < _opponents.Length; i++)
            {
                Destroy(_opponents[i].gameObject);
            }

            _opponents = null;
        }
        

        if (_minimapHelper != null)
        {
            Destroy(_minimapHelper.gameObject);
            _minimapHelper = null;
        }
    }

    void Refresh()
    {
        if (_minimapHelper != null)
        {
            _minimapHelper.position = Globals.Track.trackCurve.transform.position;
            _minimapHelper.rotation = Globals.Track.trackCurve.transform.rotation;
            _track.transform.localPosition = _minimapHelper.localPosition;
            _track.transform.localRotation = _minimapHelper.localRotation;

            for (int i = 0; i < _opponents.Length; i++)
            {
                // The count check skips markers whose opponent entry no longer exists.
                if (_opponents[i] != null &&
                    JMonoSingleton<OpponentManager>.Instance.RaceOpponents.Count > i + 1)
                {
                    _opponents[i].localPosition =
                        Globals.Track.trackCurve.transform.InverseTransformPoint(
                                    JMonoSingleton<OpponentManager>.Instance.RaceOpponents[i + 1].bike.transform.position);
                    _opponents[i].localRotation = Quaternion.Inverse(Globals.Track.trackCurve.transform.rotation) *
                                                  JMonoSingleton<OpponentManager>.Instance.RaceOpponents[i + 1].bike
                                                      .transform.rotation;
                    // After matching the bike's rotation, each marker gets an extra 90° turn about
                    // its own x axis.
                    _opponents[i].Rotate(90f, 0f, 0f, Space.Self);
                    _opponents[i].gameObject.SetActive(JMonoSingleton<OpponentManager>.Instance.RaceOpponents[i + 1].bike.Visible);
                }
            }
        }
    }

    void LateUpdate()
    {
        // Publishes the center for shaders; this runs only while the map object is active.
        Shader.SetGlobalVector("_MinimapCenter", center.position);
    }
}
