using UnityEngine;

namespace Meltetor.UI.Interface
{
    /// <summary>
    /// Implicit values, with Default as 0, which is also the DisplayPopup default.
    /// </summary>
    public enum PopupSkin
    {
        Default,
        CategoryList,
        InitialLoading,
        LoadDialog,
        SaveDialog,
        MessageDialog
    }

    /// <summary>
    /// This service helps showing popups based on contexts, eg:
    /// User release a model on a floor 
    /// </summary>
    public interface IPopupController
    {
        GameObject DisplayPopup(PopupContext context, PopupSkin skin = PopupSkin.Default);
    }
}
