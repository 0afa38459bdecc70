/*
 * Describes a livery design as a base colour, an optional palette string and an ordered list of
 * layers that each hold decals. Layer 0 is kept as the paint layer and later layers hold the other
 * decals. FixLayers restores that shape, and MoveLayerDown never moves a layer into slot 0. The
 * two render-list methods split decals around a selected decal or layer, in list order. Colour,
 * matrix and vector fields are not serialized directly: PrepareSerialization copies them into
 * string fields before JSON output, PostDeserialization parses them back, and Zipped and
 * FromZipped wrap that JSON in a compressed base64 string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Rendering;

namespace Livery
{
    [Serializable]
    public class DecalComposition
    {
        /// <summary>
        /// Values match the int stored in type. GetDecalType casts without a range check, so any
        /// other int gives an unnamed enum value.
        /// </summary>
        public enum Type { Bike, Suit, Helmet, Logo }
        
        public String name;
        public int type;
        public int variation;
        public int tVariation = -1;
        /// <summary>
        /// Not written to JSON directly; it travels as the mColor string between
        /// PrepareSerialization and PostDeserialization.
        /// </summary>
        [JsonIgnore] public Color mainColor = Color.green;
        public string mColor;
        public string palette;

        public List<DecalLayer> layers = new List<DecalLayer>();
        /// <summary>
        /// Both LayerRenderList overloads reuse these lists, one per direction, so each call clears
        /// and refills the list returned by the previous call in the same direction.
        /// </summary>
        private List<DecalData>[] _renderList = { new List<DecalData>(), new List<DecalData>() }; //behind and infront

        public Type GetDecalType()
        {
            return (Type)type;
        }

        public bool Match(Type t, int v)
        {
            return v == variation && t == GetDecalType();
        }
        
        /// <summary>
        /// Compares the raw stored int, so it also matches values outside the Type enum.
        /// </summary>
        public bool Match(int propIndex, int v)
        {
            return v == variation && propIndex == type;
        }

        /// <summary>
        /// Starts with two layers, Paint then Decals. SetUniqueId runs before each Add, so the
        /// first layer gets id 0 and the second, finding 0 taken, gets 1.
        /// </summary>
        public DecalComposition(int type, int variation, Color backgroundColor)
        {
            this.type = type;
            this.variation = variation;
            mainColor = backgroundColor;
            
            var paint = new DecalLayer();
            paint.SetUniqueId(layers);
            paint.name = "Paint";
            layers.Add(paint);
            
            paint = new DecalLayer();
            paint.SetUniqueId(layers);
            paint.name = "Decals";
            layers.Add(paint);
        }

        /// <summary>
        /// Splits palette on '|' and converts each part, keeping only the first occurrence of each
        /// colour. For example, '255,0,0,255|0|255,0,0,255' yields opaque red and transparent
        /// black. A null or empty palette gives an empty list.
        /// </summary>
        public List<Color> GetPaletteColors()
        {
            List<Color> output = new List<Color>();
            if (string.IsNullOrEmpty(palette))
                return output;
            
            String[] parts = palette.Split('|');
            for (int i = 0; i < parts.Length; i++)
            {
                var color = StringToColor(parts[i]);
                if (!output.Contains(color))
                    output.Add(color);
            }
            return output;
        }
        
        /// <summary>
        /// Accepts either "0" for transparent black or four comma-separated integers r,g,b,a on a
        /// 0-255 scale, each divided by 255. int.Parse throws on any other form, and fewer than
        /// four parts throws an index error.
        /// </summary>
        private Color StringToColor(string tmp)
        {
            if (tmp == "0")
                return new Color(0,0,0,0);
            String[] components = tmp.Split(',');
            return new Color(int.Parse(components[0]) / 255f, int.Parse(components[1]) / 255f, int.Parse(components[2]) / 255f, int.Parse(components[3]) / 255f);
        }

        public DecalComposition Clone()
        {
            // The constructor adds two default layers, which are cleared right after so the clone
            // holds only deep copies of this composition's layers.
            DecalComposition clone = new DecalComposition(type, variation, mainColor);
            clone.name = name;
            clone.palette = palette;
            clone.tVariation = tVariation;
            clone.layers.Clear();
            foreach (var layer in layers)
            {
                clone.layers.Add(layer.Clone());
            }
            return clone;
        }
        
        /// <summary>
        /// Overwrites an existing instance instead of allocating one. Layers are deep-cloned so
        /// that later edits to either side stay separate.
        /// </summary>
        public void CopyTo(DecalComposition c)
        {
            c.name = name;
            c.type = type;
            c.variation = variation;
            c.tVariation = tVariation;
            c.mainColor = mainColor;
            c.layers.Clear();
            c.palette = palette;
            foreach (var layer in layers)
            {
                c.layers.Add(layer.Clone());
            }
        }

        /// <summary>
        /// Only decals whose data starts with '$' are touched. Every "$player" in them becomes the
        /// upper-cased name with '|' turned into '/'. The decals are changed in place, so the
        /// placeholder is gone from this composition afterwards.
        /// </summary>
        public void SetPlayerName(String name)
        {
            foreach(var layer in layers)
            {
                foreach(var decal in layer.decals)
                {
                    if (!string.IsNullOrEmpty(decal.data) && decal.data[0] == '$')
                    {
                        decal.data = decal.data.Replace("$player", name.ToUpper().Replace("|", "/"));
                    }
                }
            }

        }

        /// <summary>
        /// Compares by reference and returns -1 when the layer is not in this composition.
        /// </summary>
        public int GetLayerIndex(DecalLayer layer)
        {
            for (int i = 0; i < layers.Count; i++)
            {
                if (layers[i] == layer)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Normalizes the layers so that slot 0 is a layer named Paint holding only visible PAINT
        /// decals, and every other decal sits in a later layer.
        /// </summary>
        public void FixLayers()
        {
            List<DecalData> paint = new List<DecalData>();
            bool hasPaint = false;
            // First pass: PAINT decals that are hidden, or that sit in hidden layers, are dropped.
            // Visible ones are collected into paint and removed from any layer other than 0. A
            // visible one already in layer 0 sets hasPaint.
            for (int l = 0; l < layers.Count; l++)
            {
                for (int i = 0; i < layers[l].decals.Count; i++)
                {
                    if (layers[l].decals[i].libraryId == DecalData.PAINT)
                    {
                        if (!layers[l].visible || !layers[l].decals[i].visible)
                        {
                            layers[l].decals.RemoveAt(i);
                            // Steps back so the element that shifted into slot i is not skipped.
                            i--;
                        }
                        else
                        {
                            paint.Add(layers[l].decals[i]);
                            if (l > 0)
                            {
                                layers[l].decals.RemoveAt(i);
                                i--;
                            }
                            else
                            {
                                hasPaint = true;
                            }
                        }
                    }
                }
            }

            // Without paint in layer 0, a fresh layer is put in front, unless layer 0 exists and
            // is already empty; in that case it is reused as the paint layer.
            if (!hasPaint)
            {
                if (layers.Count == 0 || layers[0].decals.Count > 0)
                {
                    DecalLayer designLayer = new DecalLayer();
                    designLayer.SetUniqueId(layers);
                    layers.Insert(0, designLayer);
                }
            }

            DecalLayer first = layers[0];
            
            first.name = "Paint";
            // Walks backwards and inserts each non-paint decal at the front of layer 1, so these
            // decals keep their original relative order ahead of layer 1's existing decals. Layer
            // 1 is created as Decals if missing.
            for (int i = first.decals.Count - 1; i >= 0; i--)
            {
                if (first.decals[i].libraryId != DecalData.PAINT)
                {
                    DecalData data = first.decals[i];
                    first.decals.RemoveAt(i);
                    if (layers.Count == 1)
                    {
                        DecalLayer decalLayer = new DecalLayer();
                        decalLayer.name = "Decals";
                        decalLayer.SetUniqueId(layers);
                        layers.Add(decalLayer);
                    }
                    layers[1].decals.Insert(0, data);
                }
            }

            // When paint decals were gathered from other layers the counts differ, and layer 0
            // takes the whole collected list in layer order. For example, one paint decal in layer
            // 0 and one in layer 2 give a two-item list.
            if (first.decals.Count != paint.Count)
                first.decals = paint;

            // Unnamed later layers are named by position: layer 1 gets Decals, layer 2 gets
            // Decals_2, and so on.
            for (int l = 1; l < layers.Count; l++)
            {
                if (string.IsNullOrEmpty(layers[l].name))
                    layers[l].name = "Decals" + (l > 1 ? "_" + l : "");
            }
        }

        /// <summary>
        /// Matches the layer's id field, not its list position, and returns null when no layer has
        /// that id.
        /// </summary>
        public DecalLayer GetLayerByIndex(int index)
        {
            foreach (var layer in layers)
            {
                if (layer.id == index)
                    return layer;
            }

            return null;
        }

        /// <summary>
        /// Up means one step toward the end of the list, which the render lists treat as later. The
        /// last layer stays put.
        /// </summary>
        public void MoveLayerUp(DecalLayer layer)
        {
            int index = GetLayerIndex(layer);
            if (index < layers.Count - 1)
            {
                layers.Remove(layer);
                layers.Insert(index + 1, layer);
            }
        }
        
        /// <summary>
        /// Only layers at index 2 or above move, so nothing is ever moved into slot 0, which
        /// FixLayers reserves for paint.
        /// </summary>
        public void MoveLayerDown(DecalLayer layer)
        {
            int index = GetLayerIndex(layer);
            if (index >= 2)
            {
                layers.Remove(layer);
                layers.Insert(index - 1, layer);
            }
        }
        
        /// <summary>
        /// Moves the layer count steps toward the start, or toward the end for a negative count,
        /// without clamping. List.Insert throws ArgumentOutOfRangeException when index - count
        /// falls outside the shortened list.
        /// </summary>
        public void MoveLayer(DecalLayer layer, int count)
        {
            int index = GetLayerIndex(layer);
            layers.Remove(layer);
            layers.Insert(index - count, layer);
        }

        /// <summary>
        /// Behind returns the visible decals of visible layers from layer 1 onward, stopping just
        /// before selected; in front returns the decals after selected. With layer 1 holding A, B,
        /// C and B selected, behind gives [A] and in front gives [C]. If selected is not found,
        /// behind returns every visible decal from layer 1 on and in front returns an empty list.
        /// </summary>
        public List<DecalData> LayerRenderList(DecalData selected, bool behind = true)
        {
            List<DecalData> list = _renderList[behind ? 0 : 1];
            list.Clear();
            if (behind)
            {
                // Starts at 1 so the paint layer is never included.
                for (int l = 1; l < layers.Count; l++)
                {
                    var layer = layers[l];
                    if (layer.visible)
                    {
                        for (int i = 0; i < layer.decals.Count; i++)
                            if (layer.decals[i] == selected)
                                return list;
                            else if (layer.decals[i].visible)
                            {
                                layer.decals[i].SetGeometryFilter(layer.geometryFilter);
                                list.Add(layer.decals[i]);
                            }
                    }
                }
            }
            else
            {
                bool add = false;
                
                for (int l = 1; l < layers.Count; l++)
                {
                    var layer = layers[l];
                    // Every layer is scanned to find selected, hidden or not; visibility only
                    // decides what gets added after it.
                    for (int i = 0; i < layer.decals.Count; i++)
                    {
                        if (add)
                        {
                            if (layer.visible && layer.decals[i].visible)
                            {
                                layer.decals[i].SetGeometryFilter(layer.geometryFilter);
                                list.Add(layer.decals[i]);
                            }
                        }
                        else
                        {
                            add = layer.decals[i] == selected;
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// The two nested conditions pick exactly one side: with paint true only layer 0 passes,
        /// and with paint false every layer except 0 passes. Hidden layers and hidden decals are
        /// skipped either way, and a new list is built on each call.
        /// </summary>
        public List<DecalData> AllLayers(bool paint = false)
        {
                List<DecalData> list = new List<DecalData>();
                for (int l = 0; l < layers.Count; l++)
                {
                        var layer = layers[l];
                        if (l !=0 || paint)
                        if (l == 0 || !paint)
                            if (layer.visible)
                            {
                                    for (int i = 0; i < layer.decals.Count; i++)
                                            if (layer.decals[i].visible)
                                            {
                                                    layer.decals[i].SetGeometryFilter(layer.geometryFilter);
                                                    list.Add(layer.decals[i]);
                                            }
                            }

            }

                return list;
        }
        
        /// <summary>
        /// Layer-based variant that includes layer 0. Behind collects the visible decals of every
        /// layer up to and including selected; in front collects those of layers strictly after it.
        /// With layers Paint, L1, L2 and L1 selected, behind holds the Paint and L1 decals and in
        /// front holds the L2 decals.
        /// </summary>
        public List<DecalData> LayerRenderList(DecalLayer selected, bool behind = true)
        {
            List<DecalData> list = _renderList[behind ? 0 : 1];
            list.Clear();
            if (behind)
            {
                for (int l = 0; l < layers.Count; l++)
                {
                    var layer = layers[l];
                    if (layer.visible)
                    {
                        for (int i = 0; i < layer.decals.Count; i++)
                            if (layer.decals[i].visible)
                            {
                                layer.decals[i].SetGeometryFilter(layer.geometryFilter);
                                list.Add(layer.decals[i]);
                            }
                    }

                    if (layer == selected)
                        return list;
                }
            }
            else
            {
                bool add = false;
                
                for (int l = 0; l < layers.Count; l++)
                {
                    var layer = layers[l];
                    if (add)
                        for (int i = 0; i < layer.decals.Count; i++)
                        {
                            if (layer.visible && layer.decals[i].visible)
                            {
                                layer.decals[i].SetGeometryFilter(layer.geometryFilter);
                                list.Add(layer.decals[i]);
                            }
                        }

                    // Set after the layer is processed, so the selected layer itself is left out
                    // of the in-front list.
                    add = add || layer == selected;
                }
            }

            return list;
        }

        /// <summary>
        /// Starts with mainColor, then adds each distinct decal colour including alpha, then
        /// palette colours not already listed, in that order.
        /// </summary>
        [JsonIgnore]
        public List<Color> UsedColors
        {
            get
            {
                List<Color> list = new List<Color>();
                list.Add(mainColor);
                foreach (var layer in layers)
                {
                    foreach (var decal in layer.decals)
                    {
                        if (!list.Contains(decal.color))
                            list.Add(decal.color);
                    }
                }

                foreach (var c in GetPaletteColors())
                {
                    if (!list.Contains(c))
                        list.Add(c);
                }

                return list;
            }
        }
        
        /// <summary>
        /// Like UsedColors, but each decal colour has its alpha forced to 1, so colours differing
        /// only in alpha collapse into one. mainColor is added as is, and palette colours are left
        /// out.
        /// </summary>
        [JsonIgnore]
        public List<Color> UsedColorsWithoutAlpha
        {
            get
            {
                List<Color> list = new List<Color>();
                list.Add(mainColor);
                foreach (var layer in layers)
                {
                    foreach (var decal in layer.decals)
                    {
                        var color = decal.color;
                        color.a = 1f;
                        if (!list.Contains(color))
                            list.Add(color);
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Matches on RGB only: the probe takes each decal's own alpha before the comparison, so a
        /// half-transparent red decal matches opaque red.
        /// </summary>
        public List<DecalData> PartsUsingColor(Color color)
        {
            Color withoutAlpha = color;
            List<DecalData> list = new List<DecalData>();
            foreach (var layer in layers)
            {
                foreach (var decal in layer.decals)
                {
                    withoutAlpha.a = decal.color.a;
                    if (decal.color == withoutAlpha)
                    {
                        list.Add(decal);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Must run after JSON parsing, because mainColor and each decal's colour, matrices and
        /// vectors arrive only as strings. mColor is cleared once parsed.
        /// </summary>
        public void PostDeserialization()
        {
            mainColor = JTypeParsing.ParseColor(mColor);
            mColor = null;
            
            foreach(var layer in layers)
                layer.PostDeserialization();
        }

        /// <summary>
        /// Writes the string forms of the JsonIgnore fields into this object and into its layers
        /// and decals, changing their state.
        /// </summary>
        public void PrepareSerialization()
        {
            mColor = JTypeParsing.ColorToString(mainColor);
            foreach(var layer in layers)
                layer.PrepareSerialization();
        }
        
        /// <summary>
        /// PrepareSerialization runs first because mainColor and the decals' colours and matrices
        /// are JsonIgnore and reach the JSON only through their string copies.
        /// </summary>
        public string ToJSON()
        {
            PrepareSerialization();
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

        public string Zipped()
        {
            return Zipper.CompressStringToBase64(ToJSON());
        }

        /// <summary>
        /// Reverses Zipped: decodes the base64, decompresses it to JSON and parses it.
        /// </summary>
        public static DecalComposition FromZipped(string zipped)
        {
            return FromJSON(Zipper.DecompressStringFromBase64(zipped));
        }
        
        /// <summary>
        /// Runs PostDeserialization here so callers get usable colours and matrices without an
        /// extra step.
        /// </summary>
        public static DecalComposition FromJSON(string json)
        {
            var dma = Newtonsoft.Json.JsonConvert.DeserializeObject<DecalComposition>(json);
            dma.PostDeserialization();
            return dma;
        }
    }
}
