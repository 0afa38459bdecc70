/*
 * Declares profile room queries, a SelectNext step and a Texture2D lobby image.
 */
using UnityEngine;

namespace Meltetor
{
    public interface IProfileRoom
    {
        bool MultipleSkins { get; }
        bool IsRoomUpgrade();
        void SelectNext();
        Texture2D NewLobbyImage();
    }
}
