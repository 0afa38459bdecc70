/*
 * Flattens a set of decal library assets into one item list and one group list, then serves item
 * lookups and textures for placed decals. Init must run first. It takes each item's group id,
 * colour flag and logo flag from its library, builds the groups by name, and makes item ids
 * positive and unique. GetRender turns a decal's library id into a texture: -1 means rendered
 * text, -2 a plain white texture, -3 a logo, and any other value an item id. Unlock queries reuse
 * a cached list of the ids of groups marked unlockable.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Livery
{
    [CreateAssetMenu(fileName = "DecalLibraryList", menuName = "VRacer/DecalLibraryList", order = 1)]
    public class DecalLibraryList : ScriptableObject
    {
        /// <summary>
        /// Source assets, read in order; this order sets the order of items in list and the ids of
        /// the groups they create.
        /// </summary>
        public List<DecalLibrary> libraries;

        public List<DecalLibraryItem> list;
        public List<DecalLibraryGroup> groupList;

        private Texture2D _plain;

        /// <summary>
        /// Returns the group whose name equals the library's group string and creates it the first
        /// time that name appears. A new group's id is its index at creation, so the first two
        /// distinct names get ids 0 and 1. A name such as "Team Logos" is unlockable because its
        /// lowercase form contains "logo". hiddenInBuild comes from the first library that creates
        /// the group.
        /// </summary>
        private DecalLibraryGroup GetGroup(DecalLibrary lib)
        {
            string key = lib.group;
            foreach (var x in groupList)
            {
                if (x.name == key) return x;
            }

            DecalLibraryGroup group = new DecalLibraryGroup();
            group.name = key;
            group.unlockable = key.ToLower().Contains("logo");
            group.id = groupList.Count;
            group.hiddenInBuild = lib.hiddenInBuild;
            groupList.Add(group);

            return group;
        }

        [ContextMenu("Refresh")]
        public void Init()
        {
            // Both lists are rebuilt from scratch, but the items are the same objects the
            // libraries hold, so the flags and ids set below are written into those library
            // entries.
            list = new List<DecalLibraryItem>();
            groupList = new List<DecalLibraryGroup>();

            foreach (DecalLibrary lib in libraries)
            {
                var g = GetGroup(lib);
                foreach (var item in lib.list)
                {
                    item.color = lib.colorize;
                    item.isTextOrLogo = lib.isLogo;
                    item.groupId = g.id;
                    list.Add(item);
                }
            }

            // Collects ids already used. A positive id is kept if it has not been seen yet. A
            // repeated id, or one of zero or less, is replaced with a random unused id from 1 to
            // int.MaxValue - 1.
            List<int> idList = new List<int>();
            foreach (DecalLibraryItem item in list)
            {
                if (item.id > 0)
                {
                    if (idList.Contains(item.id))
                    {
                        Debug.LogError("Redundant item id, fixing...");
                        int id;
                        do
                        {
                            id = UnityEngine.Random.Range(1, int.MaxValue);
                        } while (idList.Contains(id));

                        item.id = id;
                        idList.Add(id);
                    }
                    else
                    {
                        idList.Add(item.id);
                    }
                }
                else
                {
                    int id;
                    do
                    {
                        id = UnityEngine.Random.Range(1, int.MaxValue);
                    } while (idList.Contains(id));

                    item.id = id;
                    idList.Add(id);
                }
            }

            // Appended after every library group, with a fixed id of 10 and unlockable left false.
            groupList.Add(new DecalLibraryGroup { id = 10, name = "My Logos"});
        }

        /// <summary>
        /// Returns null when an id other than -1, -2 or -3 matches no item in list.
        /// </summary>
        public Texture GetRender(DecalData decal)
        {
            switch (decal.libraryId)
            {
                case -1:
                    return JMonoSingleton<DecalTextManager>.Instance.GetRenderedText(decal.data);
                case -2:
                    return Plain();
                case -3:
                    return JServices.Get<ILiveryService>().GetLogo(decal.data);
                default:
                    DecalLibraryItem item = GetItemById(decal.libraryId);
                    if (item != null) return item.Image;
                    break;
            }

            return null;
        }

        /// <summary>
        /// Builds a 1x1 white texture once and reuses it for every plain decal.
        /// </summary>
        private Texture Plain()
        {
            if (_plain == null)
            {
                _plain = new Texture2D(1, 1);
                _plain.SetPixel(0, 0, Color.white);
                _plain.Apply();
            }

            return _plain;
        }

        public DecalLibraryItem GetItemById(int id)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].id == id) return list[i];
            }

            return null;
        }

        private List<int> _unlockGroups;

        public bool IsUnlockable(DecalLibraryItem item)
        {
            PrepareUnlockableGroups();
            return _unlockGroups.Contains(item.groupId);
        }

        /// <summary>
        /// The cache is rebuilt only when it is missing or empty, so if no group is unlockable the
        /// scan runs again on every call.
        /// </summary>
        private void PrepareUnlockableGroups()
        {
            if (_unlockGroups == null || _unlockGroups.Count == 0)
            {
                _unlockGroups = new List<int>();
                foreach (var g in groupList)
                {
                    if (g.unlockable) _unlockGroups.Add(g.id);
                }
            }
        }

        private int _unlockCount;

        /// <summary>
        /// Returns the item at zero-based position raceIndex among items in unlockable groups,
        /// reading the DecalManager singleton's library list. A raceIndex of 2 gives the third such
        /// item, and null comes back once the index passes the last one.
        /// </summary>
        public DecalLibraryItem GetUnlockable(int raceIndex)
        {
            int index = 0;
            PrepareUnlockableGroups();

            foreach (var item in JMonoSingleton<DecalManager>.Instance.library.list)
            {
                if (_unlockGroups.Contains(item.groupId))
                {
                    if (index == raceIndex) return item;
                    index++;
                }
            }

            return null;
        }
    }
}
