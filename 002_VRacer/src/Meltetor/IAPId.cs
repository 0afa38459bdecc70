namespace Meltetor {
	/// <summary>
	/// If these values are stored, add new ones at the end to keep the old ordinals.
	/// </summary>
	public enum IAPId {
		FreeVersion,
		FullGame,
		StarLeague,
		KovasLeague,
		ZakharLeague,
		SpaceLeague,
		GPLeague,
		Skins1,
		Skins2,
		Credits1,
		Credits2,
	}
}
