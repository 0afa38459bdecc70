using System;

/// <summary>
/// A combo score of the Mine Attack mode: each hit scores pointsPerHit times the multiplier, and
/// every hitsPerStep hits in a row raise the multiplier by one, up to maxMultiplier. A miss
/// (Decrement) lowers it by one, Reset takes it back to 1; the score is kept. The settings asset
/// holds one as a template: Clone gives a fresh one for a race.
/// </summary>
[Serializable]
public class SettingsComboMultiplier
{
    public int pointsPerHit = 100;
    public int hitsPerStep = 1;
    public int maxMultiplier = 10;

    /// <summary>
    /// Points just scored by a hit.
    /// </summary>
    public event Action<int> OnAdditionalScore;

    /// <summary>
    /// The new multiplier.
    /// </summary>
    public event Action<int> OnComboChanged;

    [NonSerialized]
    private int _score;
    [NonSerialized]
    private int _multiplier = 1;
    [NonSerialized]
    private int _hits;

    public int Score => _score;

    public SettingsComboMultiplier Clone()
    {
        SettingsComboMultiplier clone = new SettingsComboMultiplier();
        clone.pointsPerHit = pointsPerHit;
        clone.hitsPerStep = hitsPerStep;
        clone.maxMultiplier = maxMultiplier;
        return clone;
    }

    public void Increment()
    {
        int points = pointsPerHit * Math.Max(1, _multiplier);
        _score += points;
        OnAdditionalScore?.Invoke(points);
        _hits++;
        if (_hits >= Math.Max(1, hitsPerStep) && _multiplier < maxMultiplier)
        {
            _hits = 0;
            SetMultiplier(_multiplier + 1);
        }
    }

    public void Decrement()
    {
        _hits = 0;
        SetMultiplier(Math.Max(1, _multiplier - 1));
    }

    public void Reset()
    {
        _hits = 0;
        SetMultiplier(1);
    }

    private void SetMultiplier(int value)
    {
        if (value == _multiplier)
        {
            return;
        }
        _multiplier = value;
        OnComboChanged?.Invoke(_multiplier);
    }
}
