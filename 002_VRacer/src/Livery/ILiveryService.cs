/*
 * Declares the livery service contract. It covers a library of liveries filtered by type,
 * variation and LiveryType, lookup by integer id, and creating and deleting liveries. It also
 * covers an editing session over decal compositions and string-keyed logos returned as render
 * textures. Finally, it turns player liveries into compressed strings and handles shared lists.
 */
using System.Collections.Generic;
using UnityEngine;
using VRacer.DataModel;
using UnityEngine.UI;
using VRacer.Server;
using static Livery.DecalComposition;

namespace Livery
{
    public interface ILiveryService
    {
        LiveryLibrary Library { get; }

        List<CompressedLivery> GetFilteredLiveries(int type, int variation, LiveryType liveryType);

        bool Exists(int id);
        DecalComposition GetLivery(int id);
        int AddNewLivery(int type, int variation);
        /// <summary>
        /// Removes a custom livery; the later ones of its type and variation take the ids one down.
        /// </summary>
        void DeleteLivery(int id);
        /// <summary>
        /// The third argument is optional and defaults to null, so callers may pass only the root
        /// and the composition.
        /// </summary>
        void EditComposition(DecalModelRoot root, DecalComposition comp, DecalComposition compWithEdits = null);
        void StopEditing();
        void NotifyModification(DecalComposition comp);

        DecalComposition GetLogoComposition(string id);

        List<string> GetMyLogoList();
        bool IsLogoUsed(string id);
        void AddLogo();
        void DuplicateLogo(string id);
        void DeleteLogo(string id);
        RenderTexture GetLogo(string id);
        void ClearLogo(string id);

        string GetLiveryCompressed(BikeSkin skin, string playerName);
        string GetPlayerCurrentLiveryCompressed();
        DecalCompositionList GetPlayerCurrentLivery();
        void SetSharedLiveries(DecalCompositionList list);
    }
}
