/*
 * An asset holding HDR emission colour lists for bikes and bikers. GetColor picks a colour by
 * player index and part type, wrapping the index around the list length.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NeonMaterialColors", menuName = "VRacer/NeonMaterialColors", order = 1)]
public class NeonMaterialColors : ScriptableObject
{
    public enum Type
    {
        Bike,
        Biker,
        Helmet
    }

    [ColorUsage(true, true)]
    public Color[] bike;
    [ColorUsage(true, true)]
    public Color[] biker;

    public bool useOnlyBikeColors = true;

    public Color GetColor(int index, Type type)
    {
        // When this flag is set, the type is ignored. An index of 5 with 3 colours returns the
        // entry at position 2.
        if (useOnlyBikeColors)
        {
            return bike[index % bike.Length];
        }else
        switch (type)
        {
            case Type.Bike:
                return bike[index % bike.Length];
            // Biker, Helmet and any other value all read from the biker list.
            case Type.Biker:
                return biker[index % biker.Length];
            case Type.Helmet:
                return biker[index % biker.Length];
            default:
                return biker[index % biker.Length];
        }

    }
}
