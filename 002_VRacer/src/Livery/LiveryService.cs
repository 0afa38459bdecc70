/*
 * Keeps the player's own liveries and logos, liveries shared by other players, and a cache of
 * rendered logo textures, all in memory. When the server reports a loaded profile, the profile's
 * JSON entries are unpacked into the user list, and the node server is then asked for granted
 * liveries. Custom liveries get their ids from their position among the entries that match a type
 * and variation, so every lookup rebuilds the filtered list rather than storing ids. Adding,
 * deleting and finishing an edit all rewrite the profile's livery list and save the profile. The
 * player's outgoing livery is built from three selected slots plus every logo those slots
 * reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VRacer.DataModel;
using VRacer.Server;

namespace Livery
{
    public class LiveryService : JMonoBehaviour, IService, ILiveryService
    {
        /// <summary>
        /// Each entry holds a zipped composition with a Decompressed view; custom entries are
        /// stored with id 0 until GetFilteredLiveries assigns position-based ids.
        /// </summary>
        private List<CompressedLivery> _userLiveries = new List<CompressedLivery>();
        /// <summary>
        /// Keyed by composition name; filled by SetSharedLiveries and checked first by
        /// GetLogoComposition.
        /// </summary>
        private Dictionary<string, DecalComposition> _sharedLiveries = new Dictionary<string, DecalComposition>();

        /// <summary>
        /// Rendered logos keyed by logo id; the service creates and destroys these textures through
        /// GetLogo and ClearLogo.
        /// </summary>
        private Dictionary<string, RenderTexture> _logosRendered = new Dictionary<string, RenderTexture>();

        private LiveryLibrary _library;
        public LiveryLibrary Library
        {
            get
            {
                if (_library == null)
                {
                    _library = DecalRendering.Instance.DecalModels.liveryLibrary;
                }
                return _library;
            }
        }

        private void Awake()
        {
            RegisterService();
        }

        private void Start()
        {
            if (ServerManager.Exists)
            {
                // The handler is attached only when a ServerManager exists, so without one the
                // user list stays empty.
                ServerManager.Instance.OnProfileLoaded += profile =>
                {
                    profile.VerifyGranted();
                    // Clearing first means a reload replaces the list instead of appending to it.
                    _userLiveries.Clear();
                    foreach (var livery in profile.userLiveries)
                    {
                        var decalComposition = DecalComposition.FromJSON(livery);
                        // Type 3 marks a logo, so a logo whose name is already held as a shared
                        // composition or an earlier logo entry is loaded only once.
                        if (decalComposition.type == 3 &&
                            GetLogoComposition(decalComposition.name) != null) //Is a logo and it is already known
                        {
                            continue;
                        }
                        // Id 0 is a placeholder; the real id is set by position the next time
                        // GetFilteredLiveries runs.
                        _userLiveries.Add(new CompressedLivery(decalComposition.name, decalComposition.Zipped(), 0));
                    }

                    CheckGrants();
                };
            }
        }

        public void RegisterService()
        {
            JServices.Register<ILiveryService>(this);
        }

        private void OnDestroy()
        {
            JServices.Unregister<ILiveryService>(this);
        }

        public List<CompressedLivery> GetFilteredLiveries(int type, int variation, LiveryType liveryType)
        {
            if (liveryType == LiveryType.Custom)
            {
                // Custom liveries come from the user list; every other LiveryType is answered by
                // the library.
                List<CompressedLivery> list = new List<CompressedLivery>();
                foreach (CompressedLivery livery in _userLiveries)
                {
                    if (livery.Decompressed.Match(type,variation))
                        list.Add(livery);
                }

                for (int i = 0; i < list.Count; i++)
                {
                    // Ids are rewritten on the stored entries by their position in this filtered
                    // list, e.g. the third matching entry gets index 2. Removing an earlier entry
                    // therefore moves every later id down by one.
                    list[i].id = LiveryLibrary.GetLiveryStoreId(liveryType,type,variation,i);
                }
                return list;
            }
            // Non-custom types go through Library, which resolves the backing field on first use.
            return Library.GetFilteredLiveries(type, variation, liveryType);
        }

        public DecalComposition GetLivery(int id)
        {
            LiveryType liveryType;
            int type, baseVar, modifier;
            // The store id encodes the livery type, the bike type and the variation, which are
            // enough to rebuild the list the id was issued from.
            LiveryLibrary.DecodeStoreId(id, out liveryType,out type,out baseVar,out modifier);
            List<CompressedLivery> list = GetFilteredLiveries(type, baseVar, liveryType);
            foreach (CompressedLivery livery in list)
            {
                if (livery.id == id)
                    return livery.Decompressed;
            }
            // When no entry matches, Debug.Break pauses play in the Editor and null is returned;
            // GetDataForSkin skips a null slot.
            JLogError("Livery not found: " + id + ",  was searching in " + liveryType + ", type=" + type +
                      ", variation=" + baseVar);
            Debug.Break();
            return null;
        }

        /// <summary>
        /// Uses the same decode-and-rescan lookup as GetLivery, but without logging or pausing.
        /// </summary>
        public bool Exists(int id)
        {
            LiveryType liveryType;
            int type, baseVar, modifier;
            LiveryLibrary.DecodeStoreId(id, out liveryType, out type, out baseVar, out modifier);
            List<CompressedLivery> list = GetFilteredLiveries(type, baseVar, liveryType);
            foreach (CompressedLivery livery in list)
            {
                if (livery.id == id)
                    return true;
            }
            return false;
        }

        public int AddNewLivery(int type, int variation)
        {
            // The first new livery is named "Livery", later ones "Livery_2", "Livery_3" and so on.
            string path = GetUniqueName("Livery");
            DecalComposition decalComp = new DecalComposition(type,variation,new Color(220,220,220,255));
            decalComp.name = path;
            // The new entry is appended to the end of the user list, so its index is the current
            // match count. That count equals the position GetFilteredLiveries will later give it,
            // provided Match accepts the entry's own type and variation.
            int index = GetFilteredLiveries(type, variation, LiveryType.Custom).Count;
            int id = LiveryLibrary.GetLiveryStoreId(LiveryType.Custom, type, variation, index);
            _userLiveries.Add(new CompressedLivery(path,decalComp.Zipped(),id));
            
            SaveLiveries();
            
            return id;
        }

        public void DeleteLivery(int id)
        {
            LiveryType liveryType;
            int type, baseVar, modifier;
            LiveryLibrary.DecodeStoreId(id, out liveryType, out type, out baseVar, out modifier);
            // Only custom liveries can be deleted, whatever livery type the id decodes to.
            foreach (CompressedLivery livery in GetFilteredLiveries(type, baseVar, LiveryType.Custom))
            {
                if (livery.id == id)
                {
                    // Deleting shifts the ids of later custom liveries with the same type and
                    // variation, so ids held by callers can go stale.
                    _userLiveries.Remove(livery);
                    SaveLiveries();
                    return;
                }
            }
        }

        public void SaveLiveries()
        {
            
            var profile = Globals.Profile;
            // The profile list is rebuilt from scratch in the order of _userLiveries, and the
            // whole profile is saved each time. Logo methods below change only the in-memory list,
            // so their changes are written at the next call here.
            profile.userLiveries.Clear();
            foreach (var compressedLivery in _userLiveries)
            {
                profile.userLiveries.Add(compressedLivery.Decompressed.ToJSON());
            }
            Globals.Profile.Save();
        }

        DecalComposition _edited;
        public void EditComposition(DecalModelRoot root, DecalComposition comp, DecalComposition compWithEdits = null)
        {
            // Keeps the composition being edited so StopEditing can report it once the decal
            // manager finishes.
            _edited = comp;
            DecalManager.Instance.EditComposition(root,comp,compWithEdits);
        }
        
        public void StopEditing()
        {
            // The callback runs when DecalManager finishes stopping, and it recompresses and saves
            // the edited composition.
            DecalManager.Instance.StopEditing(() => { NotifyModification(_edited); });
        }

        public void NotifyModification(DecalComposition comp)
        {
            foreach (var compressedLivery in _userLiveries)
            {
                // Only the entry whose decompressed object is comp is re-zipped, so edits made
                // directly to that object reach the stored data.
                if (compressedLivery.Decompressed == comp)
                {
                    compressedLivery.Recompress();
                }
            }
            SaveLiveries();
        }

        [ContextMenu("CheckGrants")]
        private void CheckGrants()
        {
            if (JServices.Exists<INodeServer>())
            {
                JServices.Get<INodeServer>().CheckGrants(ProcessGranted);
            }
        }

        private void ProcessGranted(List<CompressedLivery> list)
        {
            // An empty reply leaves the profile untouched.
            if (list.Count == 0)
                return;
            JLog("Received granted liveries: "+list.Count);
            bool modified = false;
            foreach (var livery in list)
            {
                JLog(livery.id + " " + livery.name);
                bool found = false;
                // A grant counts as known when its compressed data string equals one already
                // stored, regardless of id.
                foreach (var l in Globals.Profile.cloudGrantedSkins)
                {
                    if (l.data == livery.data)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    int type = livery.Decompressed.type;
                    int variation = livery.Decompressed.variation;
                    // New grants start at index 0 of the Granted range and step up to the first
                    // free id; if the base id and base+1 are taken, the grant gets base+2.
                    livery.id = LiveryLibrary.GetLiveryStoreId(LiveryType.Granted, type, variation, 0);

                    while (Globals.Profile.CloudGrantedExists(livery.id))
                        livery.id += 1;
                    
                    JLog("insert "+livery.id+" "+livery.name);
                    Globals.Profile.cloudGrantedSkins.Add(livery);
                    modified = true;
                    
                }
            }

            // The profile is saved only when a new grant was added.
            if (modified)
                Globals.Profile.Save();
            
        }

        private string GetUniqueName(string name)
        {
            if (!NameAlreadyExists(name))
                return name;
            string n = name+"_*";
            int index = 2;
            // The '*' in "name_*" is a placeholder for the counter, which starts at 2 and rises
            // until the name is free among user liveries.
            while (NameAlreadyExists(n.Replace("*",index.ToString())))
                index++;
            return n.Replace("*",index.ToString());
        }

        private bool NameAlreadyExists(string name)
        {
            foreach (var compressedLivery in _userLiveries)
            {
                if (compressedLivery.name == name)
                    return true;
            }
            return false;
        }

        public string GetPlayerCurrentLiveryCompressed()
        {
            return Zipper.CompressStringToBase64(GetPlayerCurrentLivery().ToJSON());
        }
        public string GetLiveryCompressed(BikeSkin skin, string playerName)
        {
            return Zipper.CompressStringToBase64(GetDataForSkin(skin,playerName).ToJSON());
        }
        public DecalCompositionList GetPlayerCurrentLivery()
        {
            BikeSkin bikeSkin = new BikeSkin();

            // Three slots are read from local settings; an id below 0 means the slot is empty (see
            // GetDataForSkin).
            for (int i = 0; i < 3; i++)
            {
                bikeSkin.selectedLiveries[i] = LocalSettingsManager.Instance.Settings.GetSelectedLivery(i);
                bikeSkin.selectedVariations[i] = LocalSettingsManager.Instance.Settings.GetSelectedVariation(i);
            }

            return GetDataForSkin(bikeSkin, Globals.Profile.name);
        }

        public void SetSharedLiveries(DecalCompositionList list)
        {
            if (list != null)
            {
                // Null or unnamed entries are skipped, and a later entry with the same name
                // replaces an earlier one.
                foreach (var livery in list.list)
                {
                    if (livery != null && !string.IsNullOrEmpty(livery.name))
                        _sharedLiveries[livery.name]=livery;
                }
            }
        }

        private DecalCompositionList GetDataForSkin(BikeSkin skin, string name)
        {
            DecalCompositionList list = new DecalCompositionList();
            // A non-empty SharedLivery list is used as the output itself, so the slot liveries and
            // logos are appended to that same list object.
            if (skin.SharedLivery != null && skin.SharedLivery.list.Count > 0)
                list = skin.SharedLivery;
            for (int i = 0; i < 3; i++)
            {
                var index = skin.selectedLiveries[i];
                if (index >= 0)
                {
                    DecalComposition selected = GetLivery(index);
                    if (selected == null)
                        continue;
                    // Each slot gets a clone carrying the upper-cased player name, so the stored
                    // livery is not changed.
                    DecalComposition comp = selected.Clone();
                    comp.SetPlayerName(name.ToUpper());
                    list.list.Add(comp);
                }
            }

            // Logos go last, so the list carries every logo composition that the slot liveries
            // reference.
            IncludeAllLogoUsed(list);
            
            return list;
        }
        
        
        
        private void IncludeAllLogoUsed(DecalCompositionList compList)
        {
            List<string> allLogoNames = new List<string>();
            foreach (var comp in compList.list)
            {
                foreach (var layer in comp.layers)
                {
                    foreach (var decal in layer.decals)
                    {
                        if (decal.libraryId == DecalData.LOGO)
                        {
                            // For a LOGO decal, data holds the logo's name; each name is collected
                            // once even when several decals use it.
                            if (!allLogoNames.Contains(decal.data))
                                allLogoNames.Add(decal.data);
                        }
                    }
                }
            }

            foreach (var name in allLogoNames)
            {
                DecalComposition logo = GetLogoComposition(name);
                if (logo != null)
                    compList.list.Add(logo.Clone());
            }
        }
        
        
        public DecalComposition GetLogoComposition(string id)
        {
            // Shared compositions take priority over the user's own and are returned without a
            // type check. User entries must also be type 3.
            if (_sharedLiveries.ContainsKey(id))
            {
                return _sharedLiveries[id];
            }
            
            foreach (var livery in _userLiveries)
            {
                if (livery.Decompressed.name == id && livery.Decompressed.type==3)
                {
                    return livery.Decompressed;
                }
            }

            return null;
        }
        
        public List<string> GetMyLogoList()
        {
            List<string> names = new List<string>();
            foreach (var livery in _userLiveries)
            {
                if (livery.Decompressed.type == 3)
                    names.Add(livery.Decompressed.name);
            }
            return names;
        }

        public bool IsLogoUsed(string id)
        {
            foreach (var livery in _userLiveries)
            {
                foreach (var layer in livery.Decompressed.layers)
                {
                    foreach (var decal in layer.decals)
                    {
                        if (decal.libraryId == DecalData.LOGO && decal.data == id)
                            return true;
                    }
                }
            }

            return false;
        }

        public void DuplicateLogo(string id)
        {
            // The copy gets a fresh random name and id 0, and is not saved until SaveLiveries
            // runs.
            DecalComposition logo = GetLogoComposition(id).Clone();
            logo.name = GetNewLogoName();
            _userLiveries.Add(new CompressedLivery(logo.name,logo.Zipped(),0));
        }
        
        public void AddLogo()
        {
            // A new logo is composition type 3 with variation 0 and a white base.
            DecalComposition logo = new DecalComposition(3,0,Color.white);
            logo.name = GetNewLogoName();
            _userLiveries.Add(new CompressedLivery(logo.name,logo.Zipped(),0));
        }

        private string GetNewLogoName()
        {
            string name = null;
            bool contains;
            do
            {
                // The name is the profile name plus a random number from 0 to 99999. A new number
                // is drawn until no user logo has that name.
                name = Globals.Profile.name+"_"+UnityEngine.Random.Range(0,100000);
                contains = false;
                foreach (var livery in _userLiveries)
                {
                    if (livery.Decompressed.type == 3 && livery.Decompressed.name == name)
                        contains = true;
                }
            } while (contains);

            return name;
        }

        public void DeleteLogo(string id)
        {
            DecalComposition logo = GetLogoComposition(id);
            // Only the first user entry holding the same composition object is removed. A logo
            // found among the shared compositions leaves the list unchanged, but its cached
            // texture is still cleared.
            for (int i = 0; i < _userLiveries.Count; i++)
            {
                if (_userLiveries[i].Decompressed == logo)
                {
                    _userLiveries.RemoveAt(i);
                    break;
                }
            }
            
            ClearLogo(id);
        }

        public RenderTexture GetLogo(string id)
        {
            if (_logosRendered.ContainsKey(id))
                return _logosRendered[id];
            // These two fixed ids always return null and are never rendered or cached.
            if (id == "RiderOne_96661" || id == "RiderTwo_78676")
                return null;
            DecalComposition logoComp = GetLogoComposition(id);
            if (logoComp == null)
            {
                Debug.LogWarning("Couldn't find logo composition for id= "+id);
                return null;
            }
                
            // A 512x512 ARGB32 target with 2x anti-aliasing is rendered once per id and then
            // served from the cache until ClearLogo destroys it.
            RenderTexture rt = new RenderTexture(512,512,0,RenderTextureFormat.ARGB32);
            rt.antiAliasing = 2;
            rt.Create();
            rt.name = "Livery_Logo";
            DecalRendering.Instance.RenderLivery(logoComp,rt);
            rt.wrapMode = TextureWrapMode.Clamp;
            _logosRendered[id] = rt;
            return rt;
        }

        public void ClearLogo(string id)
        {
            // Destroying the texture and dropping the key means the next GetLogo call renders the
            // logo again.
            if (_logosRendered.ContainsKey(id))
            {
                Destroy(_logosRendered[id]);
                _logosRendered.Remove(id);
            }
        }
    }
}
