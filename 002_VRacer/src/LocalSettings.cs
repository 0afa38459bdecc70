using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Livery;
using Meltetor;
using Meltetor.UI;
using Newtonsoft.Json;
using UnityEngine;
using VRacer.DataModel;

/// <summary>
/// The player's options on this device, each a PropertyController that the option panels bind by
/// field name, and the bike, suit and helmet selection with a livery per variation. Kept in
/// PlayerPrefs by Save and read back by Load. Items that are not owned can be previewed, but the
/// ownership checks put the selection back to owned items.
/// </summary>
public class LocalSettings
{
    /// <summary>
    /// Bike, suit and helmet: the selectable item types, indexing bikeSelectionProp.
    /// </summary>
    public const int ItemTypeCount = 3;

    private const string PrefsKey = "LocalSettings";
    private const string LiveryKeyPrefix = "livery.";
    private const float KmToMiles = 0.621371f;

    // Comfort
    public PropertyController<int> comfort = new PropertyController<int>(0);
    public PropertyController<float> comfortLeaning = new PropertyController<float>(0.5f);

    // Audio
    public PropertyController<float> globalVolume = new PropertyController<float>(1f);
    public PropertyController<float> music = new PropertyController<float>(0.8f);
    public PropertyController<float> sfxVolume = new PropertyController<float>(1f);
    public PropertyController<float> voiceVolume = new PropertyController<float>(1f);

    // Display
    public PropertyController<bool> hud = new PropertyController<bool>(true);
    public PropertyController<bool> minimap = new PropertyController<bool>(true);
    public PropertyController<bool> helmet = new PropertyController<bool>(true);
    public PropertyController<bool> pilotNames = new PropertyController<bool>(true);
    public PropertyController<bool> trackHelper = new PropertyController<bool>(true);
    public PropertyController<bool> turnHelper = new PropertyController<bool>(true);
    public PropertyController<bool> showFpsOnDashboard = new PropertyController<bool>(false);
    public PropertyController<bool> showMphOnDashboard = new PropertyController<bool>(false);
    public PropertyController<bool> forceEnglish = new PropertyController<bool>(false);

    // Controls; chestAndSticks: 0 head and stick together, 1 head only, other values stick only
    public PropertyController<int> chestAndSticks = new PropertyController<int>(0);
    public PropertyController<int> controllerType = new PropertyController<int>(0);
    public DefaultInput inputSettings = new DefaultInput();

    // Race setup
    public PropertyController<int> quickRaceLength = new PropertyController<int>(3);
    public PropertyController<int> quickRaceAiDifficulty = new PropertyController<int>(1);
    public PropertyController<int> timeTrialRaceLength = new PropertyController<int>(2);
    public PropertyController<int> freeRaceLength = new PropertyController<int>(3);
    public PropertyController<int> freeRaceAiCount = new PropertyController<int>(3);
    public PropertyController<int> freeRaceAiDifficulty = new PropertyController<int>(1);
    public PropertyController<bool> freeRaceWeapons = new PropertyController<bool>(true);
    public PropertyController<bool> freeRaceTurbo = new PropertyController<bool>(true);
    public PropertyController<bool> freeRaceAutomaticGear = new PropertyController<bool>(true);
    public PropertyController<int> ghosts = new PropertyController<int>(3);
    public PropertyController<int> weeklyChallengeLeague = new PropertyController<int>(0);
    public PropertyController<int> timeTrialGearSettings = new PropertyController<int>(0);
    public PropertyController<int> combatGearSettings = new PropertyController<int>(0);
    public PropertyController<int> freeRaceGearSettings = new PropertyController<int>(0);
    public PropertyController<bool> customTrackNeon = new PropertyController<bool>(false);

    /// <summary>
    /// The selected variation of each item type.
    /// </summary>
    public PropertyController<int>[] bikeSelectionProp =
    {
        new PropertyController<int>(0),
        new PropertyController<int>(0),
        new PropertyController<int>(0)
    };

    public GraphicSettings graphics = new GraphicSettings();

    /// <summary>
    /// (type, variation, livery store id) after SetSelectedLivery.
    /// </summary>
    public event Action<int, int, int> OnLiveryChanged;

    /// <summary>
    /// Livery store id chosen for each (type, variation); variations without one use their first
    /// store livery.
    /// </summary>
    private readonly Dictionary<int, int> _liveries = new Dictionary<int, int>();
    private int[] _savedVariations;
    private int[] _savedLiveries;
    private bool _trainingMode;
    private bool _hooked;

    /// <summary>
    /// Gamepad control mode (DefaultInput mode 2).
    /// </summary>
    public bool IsGamePad
    {
        get { return inputSettings != null && inputSettings.mode == 2; }
    }

    /// <summary>
    /// Applies the settings once the scene is up: the input mapping, the language override and
    /// the graphics (render scale in VR, shadows), and keeps applying them when they change.
    /// </summary>
    public void Init(bool isVR)
    {
        graphics.IsVR = isVR;
        try
        {
            inputSettings.Init();
        }
        catch (Exception e)
        {
            JLogBase.LogError("Input settings not applied: " + e.Message, typeof(LocalSettings));
        }

        if (!_hooked)
        {
            _hooked = true;
            forceEnglish.OnValueChanged += x => ApplyLanguage();
            graphics.renderScale.OnValueChanged += x => graphics.ApplyRenderScale();
            graphics.shadows.OnValueChanged += x => graphics.ApplyShadows();
        }
        ApplyLanguage();
        graphics.ApplyRenderScale();
        SetShadows();
    }

    public void SetShadows()
    {
        graphics.ApplyShadows();
    }

    /// <summary>
    /// Speeds are kept in km/h and distances in km; with the mph option they are shown in miles.
    /// </summary>
    public float ConvertSpeed(float value)
    {
        return showMphOnDashboard.Value ? value * KmToMiles : value;
    }

    /// <summary>
    /// While training the player rides the default bike, suit and helmet (variation 0 of each
    /// with its default livery) whatever is selected.
    /// </summary>
    public void SetTrainingMode(bool state)
    {
        _trainingMode = state;
    }

    public BikeSkin GetSkin()
    {
        BikeSkin skin = new BikeSkin();
        for (int type = 0; type < ItemTypeCount; type++)
        {
            int variation = _trainingMode ? 0 : GetSelectedVariation(type);
            skin.selectedVariations[type] = variation;
            skin.selectedLiveries[type] = _trainingMode ? DefaultLivery(type, 0) : GetSelectedLivery(type, variation);
        }
        return skin;
    }

    public int GetSelectedVariation(int type)
    {
        return bikeSelectionProp[type].Value;
    }

    /// <summary>
    /// The livery of the selected variation of type.
    /// </summary>
    public int GetSelectedLivery(int type)
    {
        return GetSelectedLivery(type, GetSelectedVariation(type));
    }

    /// <summary>
    /// The livery store id chosen for that variation, or its default livery; -1 when it has none.
    /// </summary>
    public int GetSelectedLivery(int type, int variation)
    {
        if (_liveries.TryGetValue(LiveryKey(type, variation), out int id))
        {
            return id;
        }
        return DefaultLivery(type, variation);
    }

    /// <summary>
    /// Chooses the livery for the selected variation of type.
    /// </summary>
    public void SetSelectedLivery(int type, int liveryStoreId)
    {
        int variation = GetSelectedVariation(type);
        _liveries[LiveryKey(type, variation)] = liveryStoreId;
        OnLiveryChanged?.Invoke(type, variation, liveryStoreId);
    }

    /// <summary>
    /// Whether the selected variation of type is owned (its liveries can then be edited).
    /// </summary>
    public bool IsVariationOwned(int type)
    {
        return IsVariationOwned(type, GetSelectedVariation(type));
    }

    /// <summary>
    /// Remembers the selection, so CheckIfSomeSelectedItemsArentOwned can go back to it.
    /// </summary>
    public void SaveCurrentSelection()
    {
        _savedVariations = new int[ItemTypeCount];
        _savedLiveries = new int[ItemTypeCount];
        for (int type = 0; type < ItemTypeCount; type++)
        {
            _savedVariations[type] = GetSelectedVariation(type);
            _savedLiveries[type] = GetSelectedLivery(type);
        }
    }

    /// <summary>
    /// Ends a preview: each type whose selected variation or livery is not owned goes back to the
    /// selection saved by SaveCurrentSelection, or to the default when that is not owned either.
    /// Returns true when something was put back.
    /// </summary>
    public bool CheckIfSomeSelectedItemsArentOwned()
    {
        bool changed = false;
        for (int type = 0; type < ItemTypeCount; type++)
        {
            if (IsSelectionOwned(type))
            {
                continue;
            }
            changed = true;
            if (_savedVariations != null && IsVariationOwned(type, _savedVariations[type]) && IsLiveryOwned(_savedLiveries[type]))
            {
                bikeSelectionProp[type].Value = _savedVariations[type];
                _liveries[LiveryKey(type, _savedVariations[type])] = _savedLiveries[type];
            }
            else
            {
                ResetSelection(type);
            }
        }
        if (changed)
        {
            Save();
        }
        return changed;
    }

    /// <summary>
    /// Puts every type whose selected variation or livery is not owned back to its default, e.g.
    /// after the profile changed.
    /// </summary>
    public void CheckThatSelectionHasBeenPurchased()
    {
        bool changed = false;
        for (int type = 0; type < ItemTypeCount; type++)
        {
            if (!IsSelectionOwned(type))
            {
                ResetSelection(type);
                changed = true;
            }
        }
        if (changed)
        {
            Save();
        }
    }

    /// <summary>
    /// Forgets the bike, suit and helmet selection and the chosen liveries (the profile's
    /// purchases went with it); the options are kept.
    /// </summary>
    public void Clear()
    {
        _liveries.Clear();
        _savedVariations = null;
        _savedLiveries = null;
        for (int type = 0; type < ItemTypeCount; type++)
        {
            bikeSelectionProp[type].Value = 0;
        }
        Save();
    }

    public void Save()
    {
        Dictionary<string, string> values = new Dictionary<string, string>();
        WriteFields(this, string.Empty, values);
        foreach (KeyValuePair<int, int> livery in _liveries)
        {
            values[LiveryKeyPrefix + livery.Key.ToString(CultureInfo.InvariantCulture)] = livery.Value.ToString(CultureInfo.InvariantCulture);
        }
        PlayerPrefs.SetString(PrefsKey, JsonConvert.SerializeObject(values));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Reads what Save wrote; values missing or unreadable keep their defaults.
    /// </summary>
    public void Load()
    {
        if (!PlayerPrefs.HasKey(PrefsKey))
        {
            return;
        }
        Dictionary<string, string> values;
        try
        {
            values = JsonConvert.DeserializeObject<Dictionary<string, string>>(PlayerPrefs.GetString(PrefsKey));
        }
        catch (JsonException e)
        {
            JLogBase.LogError("Local settings unreadable, defaults kept: " + e.Message, typeof(LocalSettings));
            return;
        }
        if (values == null)
        {
            return;
        }

        ReadFields(this, string.Empty, values);
        _liveries.Clear();
        foreach (KeyValuePair<string, string> pair in values)
        {
            if (pair.Key.StartsWith(LiveryKeyPrefix, StringComparison.Ordinal) &&
                int.TryParse(pair.Key.Substring(LiveryKeyPrefix.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out int key) &&
                int.TryParse(pair.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id))
            {
                _liveries[key] = id;
            }
        }
        for (int type = 0; type < ItemTypeCount; type++)
        {
            if (bikeSelectionProp[type].Value < 0)
            {
                bikeSelectionProp[type].Value = 0;
            }
        }
    }

    private static int LiveryKey(int type, int variation)
    {
        return type * 100 + variation;
    }

    private bool IsSelectionOwned(int type)
    {
        return IsVariationOwned(type, GetSelectedVariation(type)) && IsLiveryOwned(GetSelectedLivery(type));
    }

    private void ResetSelection(int type)
    {
        bikeSelectionProp[type].Value = 0;
        _liveries.Remove(LiveryKey(type, 0));
    }

    /// <summary>
    /// A variation is sold as its first store livery, as the variation list's buy button sells it.
    /// </summary>
    private static bool IsVariationOwned(int type, int variation)
    {
        return IsStoreItemOwned(LiveryLibrary.GetLiveryStoreId(LiveryType.Store, type, variation));
    }

    /// <summary>
    /// Store liveries follow the store's rule; custom ones are owned while the profile holds them
    /// (the check runs when the profile is ready, before the livery service has read it); premium
    /// and granted ones when the livery service has them for this player. No livery (-1) is owned.
    /// </summary>
    private static bool IsLiveryOwned(int liveryStoreId)
    {
        if (liveryStoreId < 0)
        {
            return true;
        }
        LiveryLibrary.DecodeStoreId(liveryStoreId, out LiveryType liveryType, out int type, out int variation, out int index);
        if (liveryType == LiveryType.Store)
        {
            return IsStoreItemOwned(liveryStoreId);
        }
        if (liveryType == LiveryType.Custom && Globals.Profile != null)
        {
            return Globals.Profile.userLiveries.FindAll(json => DecalComposition.FromJSON(json).Match(type, variation)).Count > index;
        }
        return JServices.Exists<ILiveryService>() && JServices.Get<ILiveryService>().Exists(liveryStoreId);
    }

    /// <summary>
    /// The store's rule, as the buy buttons apply it: free items, items the store does not sell
    /// and bought items are owned. Nothing counts as owned before the profile and the store are
    /// there.
    /// </summary>
    private static bool IsStoreItemOwned(int storeItemId)
    {
        if (storeItemId == -1)
        {
            return true;
        }
        if (Globals.Profile == null || !AchievementManager.Exists || AchievementManager.Instance.Store == null)
        {
            return false;
        }
        StoreItem item = AchievementManager.Instance.Store.GetItemById(storeItemId);
        return item == null || item.cost == 0 || Globals.Profile.HasBeenPurchased(storeItemId);
    }

    /// <summary>
    /// The first store livery of the variation that is owned, else its first store livery; -1
    /// when the variation has none or the livery service is not there.
    /// </summary>
    private static int DefaultLivery(int type, int variation)
    {
        if (!JServices.Exists<ILiveryService>())
        {
            return -1;
        }
        ILiveryService liveries = JServices.Get<ILiveryService>();
        // The store lists come from the service's library, which it reads on first use.
        if (liveries.Library == null)
        {
            return -1;
        }
        List<CompressedLivery> list = liveries.GetFilteredLiveries(type, variation, LiveryType.Store);
        if (list == null || list.Count == 0)
        {
            return -1;
        }
        foreach (CompressedLivery livery in list)
        {
            if (IsStoreItemOwned(livery.id))
            {
                return livery.id;
            }
        }
        return list[0].id;
    }

    private void ApplyLanguage()
    {
        if (!LocalizationManager.Exists)
        {
            return;
        }
        LocalizationManager localization = LocalizationManager.Instance;
        localization.forcedLanguage = forceEnglish.Value ? "en" : string.Empty;
        localization.SetLanguage(localization.currentLanguage);
    }

    /// <summary>
    /// Writes the public PropertyController fields (also in arrays), the plain values of the input
    /// settings (and its steer inputs' ranges) and the graphics settings, keyed by field name.
    /// </summary>
    private static void WriteFields(object owner, string prefix, Dictionary<string, string> values)
    {
        foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            object value = field.GetValue(owner);
            string key = prefix + field.Name;
            if (value == null)
            {
                continue;
            }
            if (value is PropertyController<int>[] array)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    values[key + "." + i] = Format(array[i].Value);
                }
            }
            else if (IsPropertyController(field.FieldType))
            {
                values[key] = Format(field.FieldType.GetProperty("Value").GetValue(value));
            }
            else if (IsPlain(field.FieldType))
            {
                values[key] = Format(value);
            }
            else if (value is ISteerInput steer)
            {
                values[key] = Format(steer.CurrentValue);
            }
            else if (value is DefaultInput || value is GraphicSettings)
            {
                WriteFields(value, key + ".", values);
            }
        }
    }

    private static void ReadFields(object owner, string prefix, Dictionary<string, string> values)
    {
        foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            object value = field.GetValue(owner);
            string key = prefix + field.Name;
            if (value == null)
            {
                continue;
            }
            if (value is PropertyController<int>[] array)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (values.TryGetValue(key + "." + i, out string text) && TryParse(typeof(int), text, out object v))
                    {
                        array[i].Value = (int)v;
                    }
                }
            }
            else if (IsPropertyController(field.FieldType))
            {
                PropertyInfo property = field.FieldType.GetProperty("Value");
                if (values.TryGetValue(key, out string text) && TryParse(property.PropertyType, text, out object v))
                {
                    property.SetValue(value, v);
                }
            }
            else if (IsPlain(field.FieldType))
            {
                if (values.TryGetValue(key, out string text) && TryParse(field.FieldType, text, out object v))
                {
                    field.SetValue(owner, v);
                }
            }
            else if (value is ISteerInput steer)
            {
                if (values.TryGetValue(key, out string text) && TryParse(typeof(float), text, out object v))
                {
                    steer.CurrentValue = (float)v;
                }
            }
            else if (value is DefaultInput || value is GraphicSettings)
            {
                ReadFields(value, key + ".", values);
            }
        }
    }

    private static bool IsPropertyController(Type type)
    {
        return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(PropertyController<>) && IsPlain(type.GetGenericArguments()[0]);
    }

    private static bool IsPlain(Type type)
    {
        return type == typeof(int) || type == typeof(float) || type == typeof(bool) || type.IsEnum;
    }

    private static string Format(object value)
    {
        if (value is float f)
        {
            return f.ToString("R", CultureInfo.InvariantCulture);
        }
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    private static bool TryParse(Type type, string text, out object value)
    {
        value = null;
        if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
        {
            value = i;
        }
        else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
        {
            value = f;
        }
        else if (type == typeof(bool) && bool.TryParse(text, out bool b))
        {
            value = b;
        }
        else if (type.IsEnum && Enum.IsDefined(type, text))
        {
            value = Enum.Parse(type, text);
        }
        return value != null;
    }

    /// <summary>
    /// Render scale and shadow quality. The render scale is an index into SuperSamplingValues and
    /// applies to the VR eye textures while in game; the menus (UI) render at scale 1. Shadows go
    /// from 0 (off) to 5, doubling the shadow map from 256 to 4096.
    /// </summary>
    public class GraphicSettings
    {
        private static readonly List<float> s_superSampling = new List<float> { 0.8f, 0.9f, 1f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f };

        public PropertyController<int> renderScale = new PropertyController<int>(2);
        public PropertyController<int> shadows = new PropertyController<int>(3);

        private bool _ui;

        /// <summary>
        /// The render scale reaches the eye textures only in VR.
        /// </summary>
        internal bool IsVR { get; set; }

        public List<float> SuperSamplingValues
        {
            get { return s_superSampling; }
        }

        public string[] SuperSamplingValuesForDisplay
        {
            get
            {
                string[] labels = new string[s_superSampling.Count];
                for (int i = 0; i < labels.Length; i++)
                {
                    labels[i] = Mathf.RoundToInt(s_superSampling[i] * 100f) + "%";
                }
                return labels;
            }
        }

        /// <summary>
        /// True while the menus are shown instead of the race.
        /// </summary>
        public bool UI
        {
            get { return _ui; }
            set
            {
                if (_ui != value)
                {
                    _ui = value;
                    ApplyRenderScale();
                }
            }
        }

        public float RenderScale
        {
            get { return _ui ? 1f : s_superSampling[Mathf.Clamp(renderScale.Value, 0, s_superSampling.Count - 1)]; }
        }

        public int ShadowResolution
        {
            get { return shadows.Value <= 0 ? 0 : 256 << (Mathf.Min(shadows.Value, 5) - 1); }
        }

        public void ApplyRenderScale()
        {
            if (IsVR && JServices.Exists<IPerformanceManager>())
            {
                JServices.Get<IPerformanceManager>().SetEyeResolution(RenderScale);
            }
        }

        public void ApplyShadows()
        {
            QualitySettings.shadows = shadows.Value <= 0 ? ShadowQuality.Disable : ShadowQuality.All;
            if (shadows.Value > 0 && JServices.Exists<IPerformanceManager>())
            {
                JServices.Get<IPerformanceManager>().SetShadowResolution(ShadowResolution);
            }
        }
    }
}
