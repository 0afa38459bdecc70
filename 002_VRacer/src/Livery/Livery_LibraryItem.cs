/*
 * Defines a decal library asset, the group record and the library item. Editor context actions
 * import dropped textures and SVG assets into the item list and reorder the list from pasted file
 * names. An item's texture is its raster image when one is set; otherwise an SVG is rendered on
 * first request and kept. A helper copies a render texture back into a new Texture2D.
 */
using System;
using VRacer;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Livery
{
    [CreateAssetMenu(fileName = "DecalLibrary", menuName = "VRacer/DecalLibrary", order = 1)]
    public class DecalLibrary : ScriptableObject
    {
        [Header("Import Helper (Right Click to import)")]
        public Texture2D[] texturesToAdd;
        /// <summary>
        /// Inputs that Check imports and then empties, as with texturesToAdd.
        /// </summary>
        public SVGImporter.SVGAsset[] svgToAdd;
        /// <summary>
        /// One file name per line, matched against item asset names by SortXNView.
        /// </summary>
        [TextArea] public string sortWithXnView;
        [Header("#########################################")]
        [Space]
        
        [Header("Library")]
        public string group;
        /// <summary>
        /// These three flags are copied onto the items and groups by DecalLibraryList.Init.
        /// </summary>
        public bool isLogo = false;
        public bool colorize = true;
        public bool hiddenInBuild = false;
        public List<DecalLibraryItem> list;

        [ContextMenu("Import In Library")]
        public void Check()
        {
            // Drops entries that have neither an image nor an SVG. After each removal, i steps
            // back so the element that shifted into slot i is checked too.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].image == null && list[i].svg == null)
                {
                    list.RemoveAt(i);
                    i--;
                }
            }

            if (texturesToAdd != null)
            {
                foreach (var x in texturesToAdd)
                {
                    bool found = false;
                    foreach (var t in list)
                    {
                        // Matching is by reference, so a texture already in the list is not added
                        // twice.
                        if (t.image == x)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        DecalLibraryItem item = new DecalLibraryItem();
                        item.image = x;
                        list.Add(item);
                    }
                }

                // Clearing the inputs stops a second run from repeating the import.
                texturesToAdd = null;
            }

            if (svgToAdd != null)
            {
                foreach (var x in svgToAdd)
                {
                    bool found = false;
                    foreach (var t in list)
                    {
                        if (t.svg == x)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        DecalLibraryItem item = new DecalLibraryItem();
                        item.svg = x;
                        list.Add(item);
                    }
                }

                svgToAdd = null;
            }
        }

        [ContextMenu("Sort With XNView")]
        public void SortXNView()
        {
            string[] lines = sortWithXnView.Split('\n');
            List<DecalLibraryItem> sorted = new List<DecalLibraryItem>();

            foreach (var x in lines)
            {
                // Strips the extension after the last dot and lowercases the rest, so
                // "Flame_01.PNG" matches an asset named "flame_01". A name whose only dot is its
                // first character is kept whole.
                string val = x.LastIndexOf(".") > 0 ? x.Substring(0, x.LastIndexOf(".")) : x;
                val = val.ToLower();
                for (int i = 0; i < list.Count; i++)
                {
                    if ((list[i].image != null && list[i].image.name.ToLower() == val)
                        || (list[i].svg != null && list[i].svg.name.ToLower() == val))
                    {
                        // Only the first match moves; the break ends the search for this line.
                        sorted.Add(list[i]);
                        list.RemoveAt(i);
                        i--;
                        break;
                    }
                }
            }

            // Items named by no line follow the sorted ones, in their previous relative order.
            if (list.Count > 0)
            {
                sorted.AddRange(list);
            }

            list = sorted;
            sortWithXnView = null;
        }
    }

    [Serializable]
    public class DecalLibraryGroup
    {
        /// <summary>
        /// Position in DecalLibraryList.groupList at creation, or 10 for the "My Logos" group.
        /// </summary>
        public int id;
        public string name;
        public bool unlockable;
        public bool hiddenInBuild;
    }

    [Serializable]
    public class DecalLibraryItem : IRenderDecalItem
    {
        /// <summary>
        /// Made positive and unique by DecalLibraryList.Init.
        /// </summary>
        public int id;
        public int groupId;
        public bool isTextOrLogo = false;
        public Texture2D image;
        public SVGImporter.SVGAsset svg;
        public bool color;

        public int Id => id;

        public bool UseColor => color;

        private Texture _rt;

        /// <summary>
        /// Prefers the raster image. Otherwise it returns the cached SVG render and builds that
        /// render on first access, so with neither an image nor an SVG it returns null.
        /// </summary>
        public Texture Image
        {
            get
            {
                if (image != null)
                {
                    return image;
                }
                else if (_rt != null)
                {
                    return _rt;
                }
                else
                {
                    BlitSVG();
                }

                return _rt;
            }
        }

        public string Data => null;


        /// <summary>
        /// Renders at 256 pixels in low-memory mode and 512 otherwise, and adds one to the shared
        /// render texture counter.
        /// </summary>
        private void BlitSVG()
        {
            if (svg != null)
            {
                _rt = SVGImporter.SVGRenderTexture.RenderSVG(svg,
                    JMonoSingleton<DecalRendering>.Instance.LowMemory ? 256 : 512);
                _rt.name = svg.name;
                JMonoSingleton<DecalRendering>.Instance.rtCount++;
            }
        }

        /// <summary>
        /// Reads the whole render texture, through the active render target, into a new ARGB32
        /// texture of the same size, then resets the active target to none.
        /// </summary>
        public static Texture2D BlitBack(RenderTexture rt)
        {
            Texture2D tex = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);
            RenderTexture.active = rt;
            tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            RenderTexture.active = null;
            return tex;
        }
    }
}
