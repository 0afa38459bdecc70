/*
 * Build-wide configuration asset. For each kind of data (tracks, AI, gears, bikes, career,
 * achievements, store, progression) it chooses between a development asset and a production asset.
 * The development asset is used only in the editor, and only when that kind's editor selector is
 * not Production. It also builds the socket server address, gives output resolutions per server
 * type, and exposes flags that come from the target definition and the server type.
 */
using System.Collections.Generic;
using UnityEngine;
using VRacer.DataModel;

[CreateAssetMenu(fileName = "BuildSettingsData", menuName = "VRacer/BuildSettingsData", order = 1)]
public class BuildSettingsData : ScriptableObject
{
    public bool debugMode;
    public string version;
    public bool postWeeklyToDiscord;
    public bool arcade;

    public bool zentefenSimulateUser = true;

    [Header("NodeJS")]
    public bool useNodeJs = true;
    /// <summary>
    /// The host is socketIOip in a player build or when useRemoteServer is set. Only an editor
    /// session with useRemoteServer off uses localhost. Example: editor, useRemoteServer false,
    /// port 1234 gives "localhost:1234". No scheme is added.
    /// </summary>
    public string SocketUrl => (useRemoteServer || !Application.isEditor ? socketIOip : "localhost") + ":" + socketIOPort;

    public int socketIOPort = 1234;
    public bool useRemoteServer = true;
    public string socketIOip = "localhost";

    public BuildTargetDefinition target;

    /// <summary>
    /// True only for the Poc and Local server types.
    /// </summary>
    public bool Passthrough
    {
        get
        {
            return Globals.ServerType == ServerType.Poc ||
                    Globals.ServerType == ServerType.Local
                ;
        }
    }

    public bool HiRes => target.hires;

    /// <summary>
    /// Editor-only selector. In a player build every accessor below returns the production asset
    /// whatever this is set to.
    /// </summary>
    public enum DataToUse { Development, Production };

    [Header("TrackData")]
    public DataToUse trackDataToUseInEditor;
    public TrackDescData trackDataProduction;
    public TrackDescData trackDataDevelopment;


    [Header("AI")]
    public DataToUse aiSettingsToUseInEditor;
    public AISettingsData aiSettingsProduction;
    public AISettingsData aiSettingsDevelopment;


    [Header("Gears")]
    public DataToUse gearSettingsToUseInEditor;
    public GearSettingsData[] gearSettingsProduction;
    public GearSettingsData[] gearSettingsDevelopment;

    [Header("Bikes")]
    public DataToUse bikesToUseInEditor;
    public Livery.DecalModels bikesProduction;
    public Livery.DecalModels bikesDevelopment;

    [Header("Career")]
    public DataToUse careerToUseInEditor;
    public List<CareerGraph> careerProduction;
    public List<CareerGraph> careerDevelopment;

    [Header("Achievements")]
    public DataToUse achievementsToUseInEditor;
    public AchievementList achievementsProduction;
    public AchievementList achievementsDevelopment;

    [Header("Store")]
    public DataToUse storeToUseInEditor;
    public StoreList storeProduction;
    public StoreList storeDevelopment;

    [Header("Progression")]
    public DataToUse progressionToUseInEditor;
    public Progression progressionProduction;
    public Progression progressionDevelopment;

    public Photon.Pun.ServerSettings photon;

    [Header("Shaders")]
    public Shader hiresShader;
    public Shader lowresShader;

    public ScoreCalculatorData scoreCalculator;


    public List<CareerGraph> CareerToUse
    {
        get
        {
            // Application.isEditor is false in a player build, so careerToUseInEditor only matters
            // inside the editor. The same test repeats in the accessors that follow.
            if (Application.isEditor && careerToUseInEditor != DataToUse.Production)
            {
                return careerDevelopment;
            }
            else
            {
                return careerProduction;
            }
        }
    }

    public TrackDescData TrackDataToUse
    {
        get
        {
            if (Application.isEditor && trackDataToUseInEditor != DataToUse.Production)
            {
                return trackDataDevelopment;
            }
            else
            {
                return trackDataProduction;
            }
        }
    }

    public AISettingsData AiDataToUse
    {
        get
        {
            if (Application.isEditor && aiSettingsToUseInEditor != DataToUse.Production)
            {
                return aiSettingsDevelopment;
            }
            else
            {
                return aiSettingsProduction;
            }
        }
    }

    public AchievementList AchievementsToUse
    {
        get
        {
            if (Application.isEditor && achievementsToUseInEditor != DataToUse.Production)
            {
                return achievementsDevelopment;
            }
            else
            {
                return achievementsProduction;
            }
        }
    }

    public StoreList StoreToUse
    {
        get
        {
            if (Application.isEditor && storeToUseInEditor != DataToUse.Production)
            {
                return storeDevelopment;
            }
            else
            {
                return storeProduction;
            }
        }
    }

    public Progression ProgressionToUse
    {
        get
        {
            if (Application.isEditor && progressionToUseInEditor != DataToUse.Production)
            {
                return progressionDevelopment;
            }
            else
            {
                return progressionProduction;
            }
        }
    }

    /// <summary>
    /// Indexes past the end are clamped down to the last entry. With three entries, index 5 returns
    /// entry 2.
    /// </summary>
    public GearSettingsData CurrentGearSettings(int index)
    {
        return GearSettingsList[Mathf.Min(GearSettingsList.Length - 1, index)];
    }
    /// <summary>
    /// The condition is written inverted compared with the accessors above, but the result is the
    /// same: production unless in the editor with a non-Production selector.
    /// </summary>
    public Livery.DecalModels BikeModels
    {
        get
        {
            if (!Application.isEditor || (bikesToUseInEditor == DataToUse.Production))
            {
                return bikesProduction;
            }
            else
            {
                return bikesDevelopment;
            }
        }
    }

    public GearSettingsData[] GearSettingsList
    {
        get
        {
            if (!Application.isEditor || (gearSettingsToUseInEditor == DataToUse.Production))
            {
                return gearSettingsProduction;
            }
            else
            {
                return gearSettingsDevelopment;
            }
        }
    }

    /// <summary>
    /// Assigns the same array to both slots, so the loaded settings apply whichever selector is
    /// active.
    /// </summary>
    public void LoadGearSettingsFromDisk(GearSettingsData[] settings)
    {
        gearSettingsProduction = settings;
        gearSettingsDevelopment = settings;
    }

    [Header("Render Resolutions")]
    public List<DisplayRes> replayResolution;

    /// <summary>
    /// One output resolution tied to a server type. The lists below hold one entry per server type.
    /// </summary>
    [System.Serializable]
    public class DisplayRes
    {
        public ServerType type;
        public int width;
        public int height;
    }

    [Header("Render Resolutions")]
    public List<DisplayRes> photoResolution;


    /// <summary>
    /// Starts from 960x540 and scans every entry without stopping. If several entries match
    /// Globals.ServerType, the last one wins. If none match, 960x540 is returned.
    /// </summary>
    public Vector2Int GetReplayResolution()
    {
        var resolution = new Vector2Int(960, 540);
        foreach (var v in replayResolution)
        {
            if (v.type == Globals.ServerType)
            {
                resolution.x = v.width;
                resolution.y = v.height;
            }
        }
        return resolution;
    }

    /// <summary>
    /// Same lookup as GetReplayResolution, over photoResolution.
    /// </summary>
    public Vector2Int GetPhotoResolution()
    {
        var resolution = new Vector2Int(960, 540);
        foreach (var v in photoResolution)
        {
            if (v.type == Globals.ServerType)
            {
                resolution.x = v.width;
                resolution.y = v.height;
            }
        }
        return resolution;
    }
}
