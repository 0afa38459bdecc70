using System;

/// <summary>
/// Records and plays back rides, frame by frame of the race timer. Bikes hold its two handlers:
/// Recorder (their ExternalRecorder) stores the bike's sample of the current frame into the
/// opponent's RecordAnim; Replay (their ExternalController) drives a ghost or replay bike from
/// the opponent's Replay animation at the current, possibly fractional, frame.
/// </summary>
public class BikeRecorder : JMonoSingleton<BikeRecorder>
{
    public Action<Opponent> Replay => PlayBack;

    public Action<Opponent, BikeData> Recorder => Record;

    private static void PlayBack(Opponent opponent)
    {
        if (opponent == null || opponent.bike == null || opponent.Replay == null)
        {
            return;
        }
        float frame = TimeManager.Exists ? TimeManager.Instance.CurrentRaceFrame : 0;
        BikeData data = opponent.Replay.Evaluate(frame);
        if (data != null)
        {
            opponent.bike.RecordedData = data;
        }
    }

    private static void Record(Opponent opponent, BikeData data)
    {
        if (opponent == null || opponent.RecordAnim == null || data == null)
        {
            return;
        }
        int frame = TimeManager.Exists ? TimeManager.Instance.CurrentRaceFrameInt : 0;
        opponent.RecordAnim.Record(frame, data);
    }
}
