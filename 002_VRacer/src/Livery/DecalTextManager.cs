/*
 * Renders decal text into textures from a pipe-separated description and keeps the ten most
 * recently used results. The fields are the text, a template index, the face, outline and underlay
 * colours, and on/off flags for outline and underlay. Each template is instantiated once and kept
 * inactive between uses. A render swaps in a coloured copy of the template's material and puts the
 * original back afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Rendering;

namespace Livery
{
    public class DecalTextManager : JMonoSingleton<DecalTextManager>
    {
        public TextMeshPro[] templates;
        private TextMeshPro[] _tm;

        /// <summary>
        /// Ordered from least to most recently used: a hit moves to the end, and the front entry is
        /// evicted once ten are held.
        /// </summary>
        private List<CachedRender> _cache = new List<CachedRender>();

        private class CachedRender
        {
            public string data;
            public RenderTexture rt;

            public CachedRender(string d, RenderTexture r)
            {
                data = d;
                rt = r;
            }
        }

        public RenderTexture debugRT;

        /// <summary>
        /// With dontCache set, the cache lookup is skipped and the returned texture is not tracked,
        /// so the caller owns it.
        /// </summary>
        public RenderTexture GetRenderedText(string data, bool dontCache = false)
        {
            if (!dontCache)
            {
                for (int i = 0; i < _cache.Count; i++)
                {
                    if (_cache[i].data == data)
                    {
                        if (i < _cache.Count - 1)
                        {
                            CachedRender cr = _cache[i];
                            _cache.RemoveAt(i);
                            _cache.Add(cr);
                        }
                        return _cache[_cache.Count - 1].rt;
                    }
                }
            }

            string[] split = data.Split('|');
            if (split.Length < 7)
            {
                Debug.Log("Error with text data: " + data);
            }

            // Field 1 indexes both the templates array and the instance array of the same length.
            int type = int.Parse(split[1]);
            if (_tm == null)
            {
                _tm = new TextMeshPro[templates.Length];
            }

            if (_tm[type] == null)
            {
                _tm[type] = Instantiate(templates[type]);
            }

            var t = _tm[type];
            t.gameObject.SetActive(true);

            Color font = JTypeParsing.ParseColor(split[2]);
            Color outline = JTypeParsing.ParseColor(split[3]);
            Color underlay = JTypeParsing.ParseColor(split[4]);
            bool outlineAtive = JTypeParsing.ParseBool(split[5]);
            bool underlayActive = JTypeParsing.ParseBool(split[6]);
            t.text = split[0];

            t.ForceMeshUpdate();

            MeshRenderer rend = t.gameObject.GetComponent<MeshRenderer>();
            Material oldMat = rend.sharedMaterial;
            // Colours a copy so the template's shared material never changes; the copy is
            // destroyed once the render is done.
            Material mat = Instantiate(oldMat);

            mat.SetColor("_UnderlayColor", underlay);
            mat.SetColor("_OutlineColor", outline);
            mat.SetColor("_FaceColor", font);

            // A disabled effect is switched off by zeroing its width, dilation and offsets.
            if (!outlineAtive) mat.SetFloat("_OutlineWidth", 0);

            if (!underlayActive)
            {
                mat.SetFloat("_UnderlayDilate", 0);
                mat.SetFloat("_UnderlayOffsetX", 0);
                mat.SetFloat("_UnderlayOffsetY", 0);
            }
            
            rend.sharedMaterial = mat;

            // Width grows with text length up to four characters: "AB" renders at 256 and "HELLO"
            // at the cap of 512.
            RenderTexture rt = SVGImporter.SVGRenderTexture.RenderTextMesh(t, Mathf.Clamp(t.text.Length, 1, 4) * 128);

            t.gameObject.SetActive(false);
            rend.sharedMaterial = oldMat;
            Destroy(mat);
            if (dontCache) return rt;

            if (_cache.Count >= 10)
            {
                // The evicted texture is destroyed, so a caller must not keep a cached texture
                // past ten newer renders.
                Destroy(_cache[0].rt);
                _cache.RemoveAt(0);
            }

            _cache.Add(new CachedRender(data, rt));

            debugRT = rt;
            return rt;
        }
    }
}
