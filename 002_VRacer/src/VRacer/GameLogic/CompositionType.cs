namespace VRacer.GameLogic
{
    /// <summary>
    /// The composition kinds the game logic tells apart, as the int values stored in
    /// DecalComposition.type: a logo is edited and left apart from the bike liveries.
    /// </summary>
    public static class CompositionType
    {
        public const int Logos = (int)Livery.DecalComposition.Type.Logo;
    }
}
