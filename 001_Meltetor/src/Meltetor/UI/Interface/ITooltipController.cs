using UnityEngine;

namespace Meltetor.UI.Interface
{
    /// <summary>
    /// Implemented by classes that can maintain and show tooltips for on-screen and 3d scene elements show as the user hovers the mouse cursor. 
    /// </summary>
    public interface ITooltipController
    {
        /// <summary>
        /// Set-only, with a separate slot each for UI, intermediate and scene-object text.
        /// </summary>
        string UITooltip { set; }

        string IntermediateTooltip { set; }

        string SceneObjectTooltip { set; }

        bool EnableScenePickedItemInfoTooltip { get; set; }
    }
}
