/*
 * Declares photo panel registration, texture saving with a ready event, and a roll browsed by a
 * direction flag, with delete, close, a count and an index given as a string.
 */
using System;
using UnityEngine;

namespace Meltetor
{
    public interface IPhotoPanelManager
    {
        event Action<Texture2D> OnPhotoReady;

        void Register(UIPhotoPanel item);
        void Unregister(UIPhotoPanel item);
        void Save(Texture2D tex);

        Texture2D NextPhotoRoll(bool next);
        void DeleteFromRoll();
        void CloseRoll();
        int RollCount { get; }
        String RollIndex { get; }
    }
}
