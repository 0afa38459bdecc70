/// <summary>
/// Lists the visual styles a UI button can take, from plain and toggle buttons to options,
/// livery-editor and replay-ranking items.
/// </summary>
public enum ButtonSkinType {
	Button,
	TrackListItem,
	ColorListItem,
	ToggleButton,
	ToggleButtonInGame,
	AbortButton,
	SplashScreenButton,
	ButtonResult,
	Discard,
	ToggleButtonGrey,
	OptionsToggle,
	OptionsColorToggle,
	OptionsNumberToggle,
	OptionsSlider,
	SocialNetworks,
	OptionsSection,
	LiveryEditorButton,
	LiveryEditorColorButton,
	LiveryEditorToggle,
	ReplayRanking,
}
