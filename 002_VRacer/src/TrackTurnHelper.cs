using UnityEngine;

/// <summary>
/// Turn helper shown to the rider (an option of the settings): it stands on the race line of the
/// next tight turn ahead of the main bike (the first of the next lookAheadSegments track points
/// whose race line radius is under maxRadius), facing along the track and mirrored for left
/// turns. Its children are hidden while no such turn is ahead.
/// </summary>
public class TrackTurnHelper : MonoBehaviour
{
    public int lookAheadSegments = 40;
    public float maxRadius = 150f;
    public float height = 1f;

    private void LateUpdate()
    {
        BikeEngine bike = Globals.MainBike;
        Track track = Globals.Track;
        TrackInfo info = track != null ? track.TrackInfo : null;
        if (bike == null || bike.progress == null || info == null || info.Count == 0)
        {
            ShowChildren(false);
            return;
        }
        int start = Mathf.Max(0, Mathf.FloorToInt(bike.progress.ProgressOnLapInSegments));
        for (int i = 1; i <= lookAheadSegments; i++)
        {
            AiData point = info.AiDataInfo(start + i);
            if (point.radiusOnRaceLine < maxRadius)
            {
                transform.SetPositionAndRotation(point.RaceLinePosition + height * point.up, Quaternion.LookRotation(point.forward, point.up));
                Vector3 scale = transform.localScale;
                scale.x = Mathf.Abs(scale.x) * (point.turnLeft ? -1f : 1f);
                transform.localScale = scale;
                ShowChildren(true);
                return;
            }
        }
        ShowChildren(false);
    }

    private void ShowChildren(bool state)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeSelf != state)
            {
                child.gameObject.SetActive(state);
            }
        }
    }
}
