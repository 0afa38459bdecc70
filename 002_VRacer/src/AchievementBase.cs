/*
 * Tracks a tiered achievement, where each entry of neededValue is a tier threshold and the credits
 * entry at the same index is that tier's reward. A subclass overrides Compute to turn profile
 * stats into a current value. Init finds the first tier that value has not reached, and
 * JustCompleted re-evaluates later. _currentLevel holds the index of the active tier, or -1 once
 * every tier is met. Progress is the value divided by the active tier's threshold, or -1 when all
 * tiers are done.
 */
using UnityEngine;

[System.Serializable]
public class AchievementBase : ScriptableObject
{
	public int[] neededValue = new int[1] { 10 };

	public int[] credits = new int[1] { 10 };

	public string id;

	public bool neededValueIsCredit;

	protected int _currentLevel;

	protected int _currentValue;

	protected float _currentProgress;

	private int _rollBack;

	private bool _forceComplete;

	public int DisplayMultiplier
	{
		get
		{
			if (!neededValueIsCredit)
			{
				return 1;
			}
			return Globals.CreditDisplayMultiplier;
		}
	}

	public int CompletedLevels
	{
		get
		{
			// With all tiers met the count of tiers is returned; otherwise the active tier's index
			// equals the number of tiers already passed.
			if (_currentLevel != -1)
			{
				return _currentLevel;
			}
			return neededValue.Length;
		}
	}

	public virtual int Compute(ProfileStats stats)
	{
		return 0;
	}

	public virtual string CurrentScore
	{
		get
		{
			// The shown value is capped at the last tier's threshold; for example, with a
			// multiplier of 1, value 7 and tier 0 at 10, this gives "7/10".
			return (DisplayMultiplier * Mathf.Min(_currentValue, MaxValue)).ToString("#,0") + "/" + (DisplayMultiplier * neededValue[_currentLevel]).ToString("#,0");
		}
	}

	protected int MaxValue => neededValue[neededValue.Length - 1];

	public float Progress => _currentProgress;

	public bool Completed => _currentLevel == -1;

	public int Reward
	{
		get
		{
			if (_currentLevel < 0)
			{
				return 0;
			}
			return credits[_currentLevel];
		}
	}

	public void Init(ProfileStats stats)
	{
		_currentValue = Compute(stats);
		_currentLevel = -1;
		_currentProgress = -1f;
		// With thresholds {10, 50} and value 20, tier 0 passes and tier 1 becomes active with
		// progress 0.4; at value 60 the level stays -1.
		for (int i = 0; i < neededValue.Length; i++)
		{
			if (_currentValue < neededValue[i])
			{
				_currentLevel = i;
				_currentProgress = (float)_currentValue * 1f / (float)neededValue[_currentLevel];
				break;
			}
		}
	}

	public void RollBack()
	{
		_rollBack = _currentLevel;
		// Steps back one tier, turning the all-done state -1 into the last index; the previous
		// level is kept in _rollBack.
		_currentLevel = ((_currentLevel == -1) ? (neededValue.Length - 1) : (_currentLevel - 1));
	}

	public void RollForward()
	{
		// Inverse of RollBack: moving past the last index returns to -1.
		_currentLevel = ((_currentLevel == neededValue.Length - 1) ? (-1) : (_currentLevel + 1));
	}

	public int JustCompleted(ProfileStats stats)
	{
		if (_currentLevel == -1)
		{
			return -1;
		}
		_currentValue = Compute(stats);
		Debug.Log($"{base.name} Just completed {_currentValue}");
		if (_forceComplete)
		{
			_currentValue = neededValue[_currentLevel] + 1;
		}
		int result = -1;
		// Advances at most one tier per call, even when the value clears several; the returned
		// index is the tier just finished, or -1.
		if (_currentValue >= neededValue[_currentLevel])
		{
			result = _currentLevel;
			_currentLevel++;
			if (_currentLevel == neededValue.Length)
			{
				_currentLevel = -1;
			}
		}
		_currentProgress = ((_currentLevel >= 0) ? ((float)_currentValue * 1f / (float)neededValue[_currentLevel]) : (-1f));
		return result;
	}

	public void ForceCompletedForDebug()
	{
		_forceComplete = true;
	}

	public string Title => PrepareString("ach.$.title".Replace("$", id));

	public string Desc => PrepareString("ach.$.desc".Replace("$", id));

	public string Level => Meltetor.UI.LocalizationManager.Instance.Get("ach.level") + " " + (_currentLevel + 1) + "/" + neededValue.Length;

	protected virtual string PrepareString(string tmp)
	{
		if (!Meltetor.UI.LocalizationManager.Exists)
		{
			return tmp;
		}
		tmp = Meltetor.UI.LocalizationManager.Instance.Get(tmp);
		// "#" in the localized text becomes the active tier's threshold, scaled by
		// DisplayMultiplier.
		tmp = tmp.Replace("#", (DisplayMultiplier * neededValue[_currentLevel]).ToString("#,0"));
		return tmp;
	}
}
