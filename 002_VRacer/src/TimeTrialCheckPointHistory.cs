/*
 * Stores checkpoint timestamps for one challenge and tells whether a new run improved on them.
 */
using VRacer.DataModel;
using System.Collections.Generic;
using System;

[Serializable]
public class TimeTrialCheckPointHistory
{
    public string challengeId;

    public List<float> checkpoints = new List<float>(); // timestamps

    public TimeTrialCheckPointHistory(string challengeId, List<float> checkpoints)
    {
        this.challengeId = challengeId;
        this.checkpoints = checkpoints;
    }

    public bool Improved(List<float> values)
    {
        // A different checkpoint count always counts as improved. With equal counts only the last
        // timestamp is compared: a stored 61.2 against a new 60.8 is an improvement.
        return checkpoints.Count != values.Count || (checkpoints.Count == values.Count && checkpoints[checkpoints.Count - 1] > values[checkpoints.Count - 1]);
    }
}
