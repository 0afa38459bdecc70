/*
 * Asset that maps an item type (bike, suit, helmet) and a variation number to its decal model,
 * in-game model and textures. It also lists special-event helmets that replace the normal helmet
 * while their date range covers the current local date. Lookups scan modelList for the first entry
 * of the type, then that entry's list for the first matching variation field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Livery
{
    public class DecalModels : ScriptableObject
    {
        [Serializable]
        public class ItemModel
        {
            public string name;
            public int variation;
            public DecalModelRoot decalModel;
            public GameObject inGameModel;
            public float rotationForScreenshoter;
            public Texture2D[] layers;
            public Texture2D details;
            public Texture2D occlusion;

            /// <summary>
            /// Cache for GetMask. It is private, so Unity does not serialize it.
            /// </summary>
            private Texture2D _mask;
            public Texture2D mask;

            /// <summary>
            /// An assigned mask always wins; otherwise one is generated from layers on the first
            /// call and cached.
            /// </summary>
            public Texture2D GetMask()
            {
                if (mask != null)
                {
                    _mask = mask;
                }

                if (_mask == null)
                {
                    _mask = DecalRendering.GenerateMask(layers);
                }

                return _mask;
            }
        }
        
        [Serializable]
        public class ItemModelType
        {
            public Type type;
            public List<ItemModel> list;
        }
        
        public DecalModelRoot logoModel;
        
        /// <summary>
        /// Has no Logo entry; GetModel sends any other type value to logoModel.
        /// </summary>
        public enum Type { Bike, Suit, Helmet }
        public List<ItemModelType> modelList;
        
        public LiveryLibrary liveryLibrary;

        [Serializable]
        public class DefaultLiveryEntry
        {
            public Type type;
            public int variation;

            public List<CompressedLivery> list = new List<CompressedLivery>();
        }
        
        /// <summary>
        /// Passes each model its type as an int, along with its variation field.
        /// </summary>
        public void Init()
        {
            foreach (var itemModelType in this.modelList)
            {
                foreach (var itemModel in itemModelType.list)
                {
                    itemModel.decalModel.InitVariations((int)itemModelType.type, itemModel.variation);
                }
            }
        }

        /// <summary>
        /// Logs an error and returns null when no entry has that type.
        /// </summary>
        public List<ItemModel> GetListByType(int i)
        {
            foreach (var itemModelType in modelList)
            {
                if ((int)itemModelType.type == i)
                    return itemModelType.list;
            }
            
            Debug.LogError($"Unsupported {i}");
            return null;
        }

        public int GetVariationCount(int i)
        {
            return GetListByType(i).Count;
        }

        public ItemModel GetItemModel(int type, int variation = 0)
        {
            foreach (var c in GetListByType(type))
            {
                if (c.variation == variation)
                {
                    return c;
                }
            }
            
            Debug.LogError($"Couldn't find item type={type} variation={variation}");
            return null; 
        }

        /// <summary>
        /// Bike, Helmet and Suit look up the item model; any other value returns logoModel.
        /// </summary>
        public DecalModelRoot GetModel(int type, int variation = 0)
        {
            switch ((Type)type)
            {
                case Type.Bike:
                case Type.Helmet:
                case Type.Suit:
                    ItemModel m = GetItemModel(type, variation); 
                    return m != null ? m.decalModel : null;
                default:
                    return logoModel;
            }
        }
        
        /// <summary>
        /// Masks exist only for suits; other types return null, as does a missing variation.
        /// </summary>
        public Texture2D GetMask(int type, int variation = 0)
        {
            if (type == (int)Type.Suit)
            {
                foreach (var c in GetListByType(type))
                {
                    if (c.variation == variation)
                        return c.GetMask();
                }
            }

            return null;
        }
        
        /// <summary>
        /// Details follow the same suit-only rule as GetMask.
        /// </summary>
        public Texture2D GetDetails(int type, int variation = 0)
        {
            if (type == (int)Type.Suit)
            {
                foreach (var c in GetListByType(type))
                {
                    if (c.variation == variation)
                        return c.details;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Unlike masks and details, occlusion is returned for any type.
        /// </summary>
        public Texture2D GetOcclusion(int type, int variation = 0)
        {
            foreach (var c in GetListByType(type))
            {
                if (c.variation == variation)
                    return c.occlusion;
            }

            return null;
        }
        
        /// <summary>
        /// For helmets, the first special event whose date range covers now replaces the
        /// variation's model.
        /// </summary>
        public GameObject GetInGameModel(int type, int variation)
        {
            if (type == (int) Type.Helmet)
            {
                foreach (var se in specialEventHelmets)
                {
                    if (se.IsValid())
                        return se.prop;
                }
            }
            
            ItemModel m = GetItemModel(type, variation);
            return m != null ? m.inGameModel : null; // In game visual model is not necessary for bike
        }

        public List<SpecialEvent> specialEventHelmets;
        
        static string _lastPath;
    }

    [Serializable]
    public class SpecialEvent
    {
        /// <summary>
        /// Components are year, month and day, rounded to ints; the DateTime constructor throws if
        /// they do not form a valid date.
        /// </summary>
        [Tooltip("Year,Month,Day, end date is excluded")]
        public Vector3 start, end;
        public GameObject prop;

        /// <summary>
        /// True when local time is at or after midnight of the start day and at or before midnight
        /// of the end day, so only that exact midnight of the end day still counts.
        /// </summary>
        public bool IsValid()
        {
            DateTime dtNow = DateTime.Now;
            DateTime start = new DateTime(Mathf.RoundToInt(this.start.x), Mathf.RoundToInt(this.start.y), Mathf.RoundToInt(this.start.z));
            DateTime end = new DateTime(Mathf.RoundToInt(this.end.x), Mathf.RoundToInt(this.end.y), Mathf.RoundToInt(this.end.z));
            return dtNow.Subtract(start).TotalHours >= 0 && end.Subtract(dtNow).TotalHours >= 0;
        }
    }
}
