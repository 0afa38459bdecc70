namespace Livery
{
    /// <summary>
    /// The kinds of composition the renderer treats apart, as the int values stored in
    /// DecalComposition.type: a helmet has no base texture, and the suit is drawn through its
    /// colour mask.
    /// </summary>
    public static class DecalType
    {
        public const int Botsuit1 = (int)DecalComposition.Type.Suit;
        public const int Helmet = (int)DecalComposition.Type.Helmet;
    }
}
