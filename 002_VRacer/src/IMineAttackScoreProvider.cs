/*
 * Reports mine attack bonus time, bonus score and combo changes as int events, plus a running
 * total.
 */
using System;

public interface IMineAttackScoreProvider {
	event Action<int> OnAdditionalTime;
	event Action<int> OnAdditionalScore;
	event Action<int> OnGateComboChanged;
	event Action<int> OnMineComboChanged;

	int TotalScore {
		get;
	}
}
