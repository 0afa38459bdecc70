/*
 * Describes one decal: the library entry or built-in kind it uses, its colour, visibility,
 * per-mesh bit filters, and the matrix that projects it onto the target, plus a mirrored copy of
 * that matrix. The matrix is either set from a projector transform by SetMatrix or rebuilt lazily
 * by GetMatrix from pos, rot and scale when unset; an m33 of zero marks it as unset. Two material
 * instances per decal, normal and mirrored, are created on demand and destroyed by Dispose or
 * SetLibraryId. For JSON, the matrices and colour are copied into string fields and parsed back
 * afterwards.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Livery
{
    [Serializable]
    public class DecalData
    {
        /// <summary>
        /// Negative ids mark built-in kinds. Non-negative ids are looked up in the decal library by
        /// IsTextOrLogo.
        /// </summary>
        public static int PAINT = -2;
        public static int LOGO = -3;
        public static int TEXT = -1;

        /// <summary>
        /// Identity with a translation of 0.5 in x and y, so projector coordinates from -0.5 to 0.5
        /// land in 0 to 1.
        /// </summary>
        private static Matrix4x4 halfProjectionOffset = new Matrix4x4(new Vector4(1, 0, 0, 0), new Vector4(0, 1, 0, 0), new Vector4(0, 0, 1, 0), new Vector4(0.5f, 0.5f, 0, 1));

        public int libraryId;
        public bool backface = true;
        public bool mirror;
        [JsonIgnore] public Color color = Color.white;

        [HideInInspector, JsonIgnore]
        public Vector3 pos;
        [HideInInspector, JsonIgnore]
        public Quaternion rot;
        [HideInInspector, JsonIgnore]
        public Vector3 scale;
        [JsonIgnore] public Matrix4x4 projection;
        /// <summary>
        /// Keeps m33 = 0 until computed; ProjectionMirrored fills it from projection on demand.
        /// </summary>
        private Matrix4x4 _projectionMirrored;
        /// <summary>
        /// String forms used only for JSON. p, r and s are always written as "0", so placement
        /// survives only through proj and projM.
        /// </summary>
        [HideInInspector] public string p;
        [HideInInspector] public string r;
        [HideInInspector] public string s;
        [HideInInspector] public string c;

        [HideInInspector] public string proj;
        [HideInInspector] public string projM;
        public string data;
        
        /// <summary>
        /// Bit i enables mesh i; the default of all bits set renders on every mesh.
        /// </summary>
        public UInt32 filter = UInt32.MaxValue;
        /// <summary>
        /// Zero means the mirrored draw uses filter instead.
        /// </summary>
        public UInt32 mirroredFilter;
        public bool visible = true;

        protected Matrix4x4 ProjectionMirrored
        {
            get
            {
                // A valid affine matrix has m33 = 1, so zero means not yet computed. Negating
                // column 0 flips the target's local X axis.
                if (_projectionMirrored.m33 == 0)
                {
                    _projectionMirrored = projection;
                    _projectionMirrored.SetColumn(0, -_projectionMirrored.GetColumn(0));
                }
                return _projectionMirrored;
            }
        }
        
        /// <summary>
        /// The material template depends on whether the id is PAINT, so both cached materials are
        /// destroyed and get rebuilt on the next GetMaterial.
        /// </summary>
        public void SetLibraryId(int id)
        {
            libraryId = id;
            GameObject.Destroy(_material);
            GameObject.Destroy(_material2);
        }

        /// <summary>
        /// Copies the projection matrices and settings but not pos, rot, scale, the string fields
        /// or the materials, so the clone creates its own materials.
        /// </summary>
        public DecalData Clone()
        {
            return new DecalData
            {
                libraryId = libraryId,
                projection = projection,
                _projectionMirrored = _projectionMirrored,
                mirror = mirror,
                backface = backface,
                visible = visible,
                color = color,
                filter = filter,
                mirroredFilter = mirroredFilter,
                data = data
            };
        }
        
        public Matrix4x4 GetMatrix(bool mirrored = false)
        {
            // Projection is rebuilt only when unset. The helper renderer's parent is posed at pos
            // and rot, plus scale when it is non-zero. The renderer's worldToLocalMatrix is then
            // read with that parent briefly detached, and the original parent is restored.
            if (projection.m33 == 0)
            {
                var renderer = DecalRendering.Instance.HelperRenderer;
                renderer.transform.parent.localPosition = pos;
                renderer.transform.parent.localRotation = rot;
                if (scale.sqrMagnitude > 0)
                    renderer.transform.parent.localScale = scale;
                var parent = renderer.transform.parent.parent;
                renderer.transform.parent.SetParent(null);
                var mat = renderer.worldToLocalMatrix;
                renderer.transform.parent.SetParent(parent);
            
                projection = mat *
                                   new Matrix4x4
                                   (new Vector4(0, 0, -1, 0),
                                       new Vector4(0, 1, 0, 0),
                                       new Vector4(1, 0, 0, 0),
                                       new Vector4(0.432f, -0.665f, 0, 1)); //Helper to HalfProjection
            }

            return mirrored ? ProjectionMirrored : projection;
        }

        /// <summary>
        /// Maps target-local points into the projector's local space, shifted by
        /// halfProjectionOffset. For text and logos the mirrored matrix is built now from the
        /// X-flipped projector; for other decals m33 is zeroed so ProjectionMirrored derives it
        /// later from projection.
        /// </summary>
        public void SetMatrix(Transform target, Transform projector)
        {
            projection = halfProjectionOffset *
                               projector.worldToLocalMatrix *
                               target.localToWorldMatrix;
            
            
            if (IsTextOrLogo)
            {
                Debug.Log($"Logo {libraryId} precompute mirror");
                var projMatrix = projector.localToWorldMatrix;
                projMatrix = FlipX(projMatrix);

                _projectionMirrored = FlipX(halfProjectionOffset * projMatrix.inverse * target.localToWorldMatrix);
            }
            else
            {
                _projectionMirrored.m33 = 0;
            }
        }
        
        private Matrix4x4 FlipX(Matrix4x4 matrix)
        {
            matrix.SetColumn(0, -matrix.GetColumn(0));
            return matrix;
        }
        
        private Material _material;
        private Material _material2;
        /// <summary>
        /// Normal and mirrored draws each own a separate instance, made lazily from the paint
        /// template for PAINT decals and from the decal template otherwise. This object destroys
        /// them in Dispose and SetLibraryId.
        /// </summary>
        public Material GetMaterial(bool mirrored = false)
        {
            if (mirrored)
            {
                if (_material2 == null)
                    _material2 = UnityEngine.Material.Instantiate(libraryId == PAINT? DecalRendering.Instance.decalPaintMaterialTemplate : DecalRendering.Instance.decalMaterialTemplate);
                return _material2;
            }
            if (_material == null)
                _material = UnityEngine.Material.Instantiate(libraryId == PAINT? DecalRendering.Instance.decalPaintMaterialTemplate : DecalRendering.Instance.decalMaterialTemplate);
            return _material;
        }


        [JsonIgnore] private bool IsTextOrLogo
        {
            get
            {
                // Library items decide for themselves, and a missing item counts as false; among
                // negative ids, only TEXT qualifies.
                if (libraryId >= 0)
                {
                    DecalLibraryItem item = DecalManager.Instance.library.GetItemById(libraryId);
                    return item != null && item.isTextOrLogo;
                }
                else
                {
                    return IsText;
                }
            }
        }
        
        [JsonIgnore] public bool IsText => libraryId == TEXT;

        /// <summary>
        /// Tests bit meshIndex of filter; for example, filter 5 (binary 101) renders on meshes 0
        /// and 2.
        /// </summary>
        public bool RenderFilter(int meshIndex)
        {
            return (filter & (1 << meshIndex)) != 0;
        }
        
        /// <summary>
        /// A mirroredFilter of zero falls back to filter.
        /// </summary>
        public bool RenderFilterMirrored(int meshIndex)
        {
            return ((mirroredFilter > 0 ? mirroredFilter : filter) & (1 << meshIndex)) != 0;
        }

        public void SetGeometryFilter(UInt32 filter)
        {
        }

        public void Dispose()
        {
            GameObject.Destroy(_material);
            GameObject.Destroy(_material2);
        }

        /// <summary>
        /// Fills the string fields from projection, the mirrored matrix and color just before JSON
        /// output.
        /// </summary>
        public void PrepareSerialization()
        {
            p = r = s = "0";
            proj = JTypeParsing.Matrix4x4ToString(projection);
            projM = JTypeParsing.Matrix4x4ToString(_projectionMirrored);
            c = JTypeParsing.ColorToString(color);
        }

        /// <summary>
        /// Parses every string field back, so a decal loaded from JSON has its projection available
        /// without GetMatrix rebuilding it.
        /// </summary>
        public void PostDeserialization()
        {
            projection = JTypeParsing.ParseMatrix4x4(proj);
            _projectionMirrored = JTypeParsing.ParseMatrix4x4(projM);
            pos = JTypeParsing.ParseVector3(p);
            rot = JTypeParsing.ParseQuaternion(r);
            scale = JTypeParsing.ParseVector3(s);
            color = JTypeParsing.ParseColor(c);
        }
    }
}
