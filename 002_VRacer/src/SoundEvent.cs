/// <summary>
/// Names the UI sound cues ISoundManager can play, for menus, purchases, ranks and players joining
/// or leaving.
/// </summary>
public enum SoundEvent {
    UI_Hover,
    UI_Click,
    UI_Buy,
    UI_Cash,
    UI_NoMoney,
    UI_NewAchievement,

    UI_NewRank,
    UI_RankUp,
    UI_Win,
    UI_GetXP,

    UI_TrainingValidation,

	UI_IncomingPlayer,
	UI_PlayerLeft

}
