using UnityEngine;

namespace Meltetor.UI.Interface
{ 
    /// <summary>
    /// Implemented by classes that can manage the mouse cursor during visualization it is in use
    /// </summary>
    public interface IMouseCursor
    {
        /// <summary>
        /// Gets the actual position of the mouse relative to the 3D scene
        /// </summary>
        Vector3 MousePosition { get; }

        /// <summary>
        /// Gets a vector of the delta position of the mouse since the last frame
        /// </summary>
        Vector3 MouseDeltaPosition { get; }

        /// <summary>
        /// Gets the actual position of the mouse relative to the UI
        /// </summary>
        Vector3 MouseUIPosition { get; }

        /// <summary>
        /// offset following the cursor
        /// </summary>
        Vector3 CursorPixelOffset { get; set; }

        /// <summary>
        /// call it to set a new cursor, names are trimmed.
        /// </summary>
        void SetCursor(string cursorName);

        /// <summary>
        /// call it to set a new cursor, names are trimmed.
        /// </summary>
        void SetUICursor(string cursorName);

        /// <summary>
        /// set it to show/hide the cursor.
        /// </summary>
        bool IsVisible { get; set; }
    }
}
