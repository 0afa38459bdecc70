/*
 * On/off options the UI exposes by name.
 */
namespace Meltetor.UI.Interface
{
    public enum ToggleName
    {
        /// <summary>
        /// This member is implicitly 0 and no member has value 1; the explicit values run from 2 to
        /// 13.
        /// </summary>
        HideNearbyObjects,
        Focal = 2,
        ImportItems = 3,
        Snap = 4,
        Starify = 5,
        ShowGrid = 6,
        ShowBackground = 7,
        ShowRulers = 8,
        ShowAnnotations = 9,
        ShowCamera = 10,
        ShowRelatedProducts = 11,
        ShowOpeningsLibrary = 12,  
        ShowTurnover = 13  
    }
}
