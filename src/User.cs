using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The player's profile. Every static field not marked NonSerialized is kept, as one JSON object, in
/// PlayerPrefs under "saveData" (the key OptionsGUI's cloud save sends), so it survives a restart.
/// Missionrewards holds a star bitmask per level: 1 completed, 2 within the time limit, 4 without a continue.
/// </summary>
public static class User
{
    public const int MaxLifes = 10;
    /// <summary>Coins for three fuel units.</summary>
    public const int LifePrice = 300;
    static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };

    #region Saved

    public static int coins = 0;
    static int lifes = MaxLifes;
    public static bool IsSoundEnabled = true;
    public static bool IsMusicEnabled = true;
    public static eQuality Quality = eQuality.high;
    public static eControl ControlDifficulty = eControl.amateur;
    public static Localizables.Language.eLanguage Language = Localizables.Language.eLanguage.English;
    public static bool autofire = true;
    public static string Version = string.Empty;
    public static bool UsesSocial = false;
    public static bool firstStartHint = false;

    public static bool HasIAP_fuel = false;
    public static bool HasIAP_UnlockCheckpoints = false;
    public static bool HasIAP_FreeSave = false;
    public static bool hasIAP_HindCPFuel = false;
    public static bool hasIAP_PremiumHelicopter = false;
    public static bool HasIAP_doublereward = false;
    static List<HelicopterInfo.eType> boughtHelicopters = new List<HelicopterInfo.eType>();

    /// <summary>
    /// The highest level the player may play: level 1, the tutorial, at first. Winning level ActLevel raises it
    /// by one (GameManager), so the tutorial opens the first mission.
    /// </summary>
    public static int ActLevel = 1;
    public static int LastLevelPlayed = 1;
    public static int[] Missionrewards = new int[CGame.LEVELCOUNT + 1];
    static float[] missionTimes = new float[CGame.LEVELCOUNT + 1];
    public static bool[] allcheckpoints = new bool[CGame.LEVELCOUNT + 1];
    public static List<DogtagData> dogtagData = new List<DogtagData>();

    public static HelicopterInfo.eType ActHelicopterType = HelicopterInfo.eType.Sokol;
    public static WeaponInfo.eType ActMainWeaponType = WeaponInfo.eType.M60;
    public static WeaponInfo.eType ActDoorWeaponType = WeaponInfo.eType.M60DoorMounted;
    public static WeaponInfo.eType ActWingInnerWeaponType = WeaponInfo.eType.None;
    public static WeaponInfo.eType ActWingMiddleWeaponType = WeaponInfo.eType.Gunpod;
    public static WeaponInfo.eType ActWingOuterWeaponType = WeaponInfo.eType.Rocket;

    /// <summary>True while the notification prompt is still to be answered.</summary>
    public static bool askedForNotification = true;
    public static bool askForRate = true;
    public static int rateasktimes = 0;
    public static int nextRateAsk = 5;
    public static bool GetCongratPopup = false;
    public static int SavedSoldiers = 0;
    public static int PickedUpSoldiersWithoutLanding = 0;

    #endregion

    #region Session only

    [NonSerialized] public static bool started;
    [NonSerialized] public static bool watchingvideo;
    [NonSerialized] public static bool gamestartend;
    [NonSerialized] public static bool ShowMissionSelect;
    [NonSerialized] public static int CurrentMissionrewards;
    [NonSerialized] public static bool openfromoof;
    [NonSerialized] public static bool isRestart;
    [NonSerialized] public static bool IsJustLevelUp;
    [NonSerialized] public static bool initinter;
    [NonSerialized] public static bool showAllDogtags;

    #endregion

    /// <summary>A fresh profile, taken after every field above has its start value.</summary>
    static readonly string defaults = Serialize();

    /// <summary>Fuel, 0..10.</summary>
    public static int Lifes
    {
        get { return lifes; }
        set { lifes = Mathf.Clamp(value, 0, MaxLifes); }
    }

    public static bool rewardvideoavailable
    {
        get { return PluginManager.ads != null && PluginManager.ads.IsVideoAdAvailable(); }
    }

    /// <summary>Stars owned: one per reward bit of every level.</summary>
    public static int CollectedStars
    {
        get
        {
            int stars = 0;
            foreach (int rewards in Missionrewards)
                stars += (rewards & 1) + ((rewards >> 1) & 1) + ((rewards >> 2) & 1);
            return stars;
        }
    }

    #region Save and load

    /// <summary>
    /// Writes the profile (every static field that is neither const, readonly nor NonSerialized) to
    /// PlayerPrefs; flush also writes PlayerPrefs to disk.
    /// </summary>
    public static void Save(bool flush)
    {
        PlayerPrefs.SetString("saveData", Serialize());
        if (flush)
            PlayerPrefs.Save();
    }

    /// <summary>
    /// Reads the profile from PlayerPrefs; fresh first starts from a new profile. Data that cannot be read
    /// (none, or "nodata" from an empty cloud save) leaves the profile as it is.
    /// </summary>
    public static void Load(bool fresh)
    {
        if (fresh)
            Deserialize(defaults);
        string data = PlayerPrefs.GetString("saveData");
        if (data.StartsWith("{"))
            Deserialize(data);
        else if (data.Length > 0)
            Logger.LogWarning("profile not loaded: " + data);
    }

    static IEnumerable<FieldInfo> SavedFields()
    {
        foreach (FieldInfo field in typeof(User).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (!field.IsLiteral && !field.IsInitOnly && (field.Attributes & FieldAttributes.NotSerialized) == 0)
                yield return field;
        }
    }

    static string Serialize()
    {
        Dictionary<string, object> values = new Dictionary<string, object>();
        foreach (FieldInfo field in SavedFields())
            values[field.Name] = field.GetValue(null);
        values["notifasktimes"] = LocalNotification.notifasktimes;
        return JsonSerializer.Serialize(values, json);
    }

    static void Deserialize(string data)
    {
        Dictionary<string, JsonElement> values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(data, json);
        JsonElement value;
        foreach (FieldInfo field in SavedFields())
        {
            if (values.TryGetValue(field.Name, out value))
                field.SetValue(null, value.Deserialize(field.FieldType, json));
        }
        if (values.TryGetValue("notifasktimes", out value))
            LocalNotification.notifasktimes = value.GetInt32();
    }

    #endregion

    #region Coins

    public static void RegisterCoin(int amount)
    {
        coins += amount;
    }

    /// <summary>
    /// Pays price from the coins; refuses, leaving the coins alone, when they are short.
    /// </summary>
    public static bool SpendCoins(int price)
    {
        if (price < 0 || coins < price)
            return false;
        coins -= price;
        Save(true);
        return true;
    }

    public static bool IsPremium()
    {
        return HasIAP_fuel || HasIAP_UnlockCheckpoints || HasIAP_FreeSave || hasIAP_HindCPFuel || hasIAP_PremiumHelicopter || HasIAP_doublereward;
    }

    #endregion

    #region Unlocks

    public static bool isHelicopterOwned(HelicopterInfo.eType type)
    {
        HelicopterInfo info = GameSettings.GetHelicopterInfo(type);
        return info != null && ((info.UnlockLevel > 0 && info.UnlockLevel < ActLevel) || boughtHelicopters.Contains(type));
    }

    public static void BuyHelicopter(HelicopterInfo.eType type)
    {
        if (!boughtHelicopters.Contains(type))
            boughtHelicopters.Add(type);
        Save(true);
    }

    public static bool IsWeaponUnlocked(WeaponInfo.eType type)
    {
        WeaponInfo info = GameSettings.GetWeaponInfo(type);
        return info != null && info.UnlockLevel > 0 && info.UnlockLevel < ActLevel;
    }

    /// <summary>
    /// Open when the level has been reached and the player owns the stars it asks for.
    /// </summary>
    public static bool IsMissionUnlocked(int level)
    {
        Mission mission = GameSettings.GetMission(level);
        return mission != null && level <= ActLevel && mission.unlockCondition.stars <= CollectedStars;
    }

    public static bool IsAllMissionCompleted()
    {
        for (int level = 2; level <= CGame.LEVELCOUNT; level++)
        {
            if ((Missionrewards[level] & 1) == 0)
                return false;
        }
        return true;
    }

    #endregion

    #region Missions

    /// <summary>
    /// Records the mission's time when it beats the best one.
    /// </summary>
    public static void CompleteMission(int level, float time)
    {
        if (missionTimes[level] <= 0f || time < missionTimes[level])
            missionTimes[level] = time;
    }

    public static float GetMissionTime(int level)
    {
        return missionTimes[level];
    }

    public static Mission.eMedal GetMedal(int level)
    {
        int rewards = Missionrewards[level] & 7;
        if ((rewards & 1) == 0)
            return Mission.eMedal.None;
        return rewards == 7 ? Mission.eMedal.Gold : Mission.eMedal.Silver;
    }

    /// <summary>
    /// Reports the all-stars achievement once every mission has its three stars.
    /// </summary>
    public static void CheckStarAchi()
    {
        if (CollectedStars >= 3 * (CGame.LEVELCOUNT - 1) && PluginManager.social != null)
            PluginManager.social.ReportAchievement(eAchievement.CollectAllStars, 100f);
    }

    #endregion

    #region Dogtags

    public static void RegisterDogtag(int level, int place)
    {
        foreach (DogtagData data in dogtagData)
        {
            if (data.level == level)
            {
                if (!data.places.Contains(place))
                    data.places.Add(place);
                return;
            }
        }
        dogtagData.Add(new DogtagData { level = level, places = new List<int> { place } });
    }

    public static int GetFoundDogtags(int level)
    {
        foreach (DogtagData data in dogtagData)
        {
            if (data.level == level)
                return data.places.Count;
        }
        return 0;
    }

    public static int GetAllFoundDogtags()
    {
        int count = 0;
        foreach (DogtagData data in dogtagData)
            count += data.places.Count;
        return count;
    }

    #endregion
}
