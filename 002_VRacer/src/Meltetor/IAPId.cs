/*
 * Identifies purchasable products, from full game and leagues to skins and credits; NONE marks no
 * product.
 */
namespace Meltetor {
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
		Collectable_10,
		Collectable_50,
		Credits_1000,
		Credits_10000,
		NONE,
	}
}
