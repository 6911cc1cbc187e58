/*
 * Keeps the game's static tables of missions, helicopters, weapons and store products, which are
 * built once when the class is first used, along with lookups over them. Each lookup is a linear
 * List.Find that returns the first match or null, so a duplicate key hides every later row.
 * Mission rows pass through M, which copies the columns and derives two intensities from the mode
 * and level. SelectLastUnlockedHeliOfType walks the helicopter list in order and asks User which
 * ones are owned, so the row order decides which helicopter is chosen.
 */
using System.Collections.Generic;
using Mode = Mission.eMissionMode;
using Amb = Mission.eAmbient;
using Music = Mission.eMusicTheme;
using HT = HelicopterInfo.eType;
using HP = HelicopterInfo.ePurpose;
using WT = WeaponInfo.eType;

/// <summary>
/// The game's data tables: missions, helicopters, weapons and store items.
/// An item with UnlockLevel L opens once level L is completed (User.ActLevel > L); 0 means never by level
/// (premium helicopters are only owned when bought, enemy weapons never).
/// </summary>
public static class GameSettings
{
    // level, mode, time limit (s), stars to open, reward, ambient, checkpoints, music, targets
    public static List<Mission> Missions = new List<Mission>
    {
        M(1,  Mode.Soldier,          300,  0,    0, Amb.Day,    1, Music.Desert,  4),
        M(2,  Mode.Soldier,          150,  0,  150, Amb.Day,    1, Music.Desert,  4),
        M(3,  Mode.Cargo,            180,  0,  175, Amb.Day,    1, Music.Desert,  3),
        M(4,  Mode.Deploy,           180,  0,  200, Amb.Sunset, 1, Music.Desert,  6),
        M(5,  Mode.SearchAndDestroy, 210,  0,  225, Amb.Day,    1, Music.Desert,  8),
        M(6,  Mode.Build,            240,  1,  250, Amb.Day,    2, Music.Desert,  3),
        M(7,  Mode.Soldier,          180,  3,  275, Amb.Storm,  2, Music.Desert,  8),
        M(8,  Mode.Convoj,           240,  4,  300, Amb.Day,    2, Music.Desert,  4),
        M(9,  Mode.PrecisionStrike,  210,  6,  325, Amb.Sunset, 2, Music.Desert,  3),
        M(10, Mode.DeployFastRope,   210,  7,  350, Amb.Day,    2, Music.Desert,  8),
        M(11, Mode.Escort,           300,  9,  375, Amb.Day,    2, Music.Desert,  4),
        M(12, Mode.CloseAirSupport,  300, 10,  400, Amb.Storm,  2, Music.Desert,  1),
        M(13, Mode.AttackSupply,     270, 12,  425, Amb.Day,    2, Music.Desert,  5),
        M(14, Mode.Cargo,            240, 13,  450, Amb.Sunset, 2, Music.Taiga,   4),
        M(15, Mode.Soldier,          210, 15,  475, Amb.Day,    2, Music.Taiga,  10),
        M(16, Mode.Build,            300, 16,  500, Amb.Day,    3, Music.Taiga,   4),
        M(17, Mode.SearchAndDestroy, 270, 18,  525, Amb.Storm,  3, Music.Taiga,  12),
        M(18, Mode.Deploy,           240, 19,  550, Amb.Day,    3, Music.Taiga,   8),
        M(19, Mode.Convoj,           300, 21,  575, Amb.Sunset, 3, Music.Taiga,   5),
        M(20, Mode.PrecisionStrike,  270, 22,  600, Amb.Day,    3, Music.Taiga,   4),
        M(21, Mode.DeployFastRope,   270, 24,  625, Amb.Storm,  3, Music.Taiga,  10),
        M(22, Mode.Escort,           330, 25,  650, Amb.Day,    3, Music.Taiga,   5),
        M(23, Mode.CloseAirSupport,  330, 27,  675, Amb.Sunset, 3, Music.Taiga,   1),
        M(24, Mode.AttackSupply,     300, 28,  700, Amb.Day,    3, Music.Taiga,   6),
        M(25, Mode.Cargo,            300, 30,  725, Amb.Storm,  3, Music.Taiga,   5),
        M(26, Mode.Soldier,          240, 31,  750, Amb.Day,    3, Music.Taiga,  12),
        M(27, Mode.Build,            360, 33,  775, Amb.Sunset, 3, Music.Taiga,   5),
        M(28, Mode.SearchAndDestroy, 300, 34,  800, Amb.Day,    3, Music.Autumn, 14),
        M(29, Mode.Deploy,           270, 36,  825, Amb.Storm,  3, Music.Autumn, 10),
        M(30, Mode.Convoj,           330, 37,  850, Amb.Day,    3, Music.Autumn,  6),
        M(31, Mode.PrecisionStrike,  300, 39,  875, Amb.Sunset, 3, Music.Autumn,  5),
        M(32, Mode.DeployFastRope,   300, 40,  900, Amb.Day,    3, Music.Autumn, 12),
        M(33, Mode.Escort,           360, 42,  925, Amb.Storm,  3, Music.Autumn,  6),
        M(34, Mode.CloseAirSupport,  360, 43,  950, Amb.Day,    3, Music.Autumn,  1),
        M(35, Mode.AttackSupply,     330, 45,  975, Amb.Sunset, 3, Music.Autumn,  7),
        M(36, Mode.PrecisionStrike,  360, 46, 1000, Amb.Storm,  3, Music.Autumn,  1),
        M(37, Mode.Cargo,            330, 48, 1025, Amb.Day,    3, Music.Autumn,  6),
        M(38, Mode.Soldier,          300, 49, 1050, Amb.Sunset, 3, Music.Autumn, 14),
        M(39, Mode.Build,            420, 51, 1075, Amb.Storm,  3, Music.Autumn,  6),
        M(40, Mode.SearchAndDestroy, 360, 52, 1100, Amb.Day,    3, Music.Autumn, 16),
        M(41, Mode.Escort,           420, 54, 1200, Amb.Storm,  3, Music.Autumn,  8),
    };

    // type, name, soldier slots, handling, health, unlock level; premium ones last, so they win the "last owned" pick
    public static List<HelicopterInfo> Helicopters = new List<HelicopterInfo>
    {
        new HelicopterInfo(HT.Sokol,     "Sokol",      4, 1.0f, 100f,  1) { Purpose = HP.Cargo },
        new HelicopterInfo(HT.Ninja,     "Ninja",      2, 1.2f,  80f,  3) { Purpose = HP.Attack },
        new HelicopterInfo(HT.NH90,      "NH90",       6, 0.9f, 130f,  6) { Purpose = HP.Cargo },
        new HelicopterInfo(HT.Cobra,     "Cobra",      2, 1.1f, 120f,  9) { Purpose = HP.Attack },
        new HelicopterInfo(HT.Stallion,  "Stallion",   8, 0.8f, 160f, 12) { Purpose = HP.Cargo },
        new HelicopterInfo(HT.WZ10,      "WZ10",       2, 1.2f, 140f, 15) { Purpose = HP.Attack },
        new HelicopterInfo(HT.Halo,      "Halo",      10, 0.7f, 200f, 18) { Purpose = HP.Cargo },
        new HelicopterInfo(HT.Apache,    "Apache",     2, 1.1f, 180f, 21) { Purpose = HP.Attack },
        new HelicopterInfo(HT.Hog,       "Hog",        4, 1.0f, 200f, 24) { Purpose = HP.Attack2 },
        new HelicopterInfo(HT.WarmWind,  "WarmWind",   8, 1.0f, 220f, 27) { Purpose = HP.Cargo },
        new HelicopterInfo(HT.Platform,  "Platform",   6, 0.8f, 240f, 30) { Purpose = HP.Cargo },
        new HelicopterInfo(HT.Moonpod,   "Moonpod",    4, 1.3f, 150f, 33) { Purpose = HP.Multi },
        new HelicopterInfo(HT.Ufo,       "Ufo",        2, 1.5f, 250f, 36) { Purpose = HP.Attack },
        new HelicopterInfo(HT.Hind,      "Hind",       8, 1.0f, 220f,  0) { Purpose = HP.Multi },
        new HelicopterInfo(HT.BlockHawk, "BlockHawk", 10, 1.1f, 240f,  0) { Purpose = HP.Multi },
    };

    // type, name, fire rate, damage, area, accuracy, unlock level; Ammo is a full load
    public static List<WeaponInfo> Weapons = new List<WeaponInfo>
    {
        new WeaponInfo(WT.None,                       "None",                       0f,   0f,  0f, 0f,    0) { Ammo = 0 },
        new WeaponInfo(WT.M60,                        "M60",                       10f,  10f,  0f, 0.7f,  1) { Ammo = 500 },
        new WeaponInfo(WT.M60DoorMounted,             "M60DoorMounted",            10f,  10f,  0f, 0.7f,  1) { Ammo = 600 },
        new WeaponInfo(WT.Rocket,                     "Rocket",                     2f,  80f,  4f, 0.8f,  1) { Ammo = 16 },
        new WeaponInfo(WT.MinimiDoorMounted,          "MinimiDoorMounted",         14f,   8f,  0f, 0.75f, 4) { Ammo = 800 },
        new WeaponInfo(WT.Gunpod,                     "Gunpod",                    12f,  10f,  0f, 0.7f,  5) { Ammo = 400 },
        new WeaponInfo(WT.Minigun,                    "Minigun",                   40f,   8f,  0f, 0.6f,  8) { Ammo = 1200 },
        new WeaponInfo(WT.MinigunDoorMounted,         "MinigunDoorMounted",        40f,   8f,  0f, 0.6f, 11) { Ammo = 1500 },
        new WeaponInfo(WT.GrenadeLauncherNose,        "GrenadeLauncherNose",        3f,  50f,  3f, 0.7f, 14) { Ammo = 40 },
        new WeaponInfo(WT.GunpodGatling,              "GunpodGatling",             40f,   8f,  0f, 0.6f, 17) { Ammo = 800 },
        new WeaponInfo(WT.TOW,                        "TOW",                        1f, 200f,  5f, 0.95f, 20) { Ammo = 8 },
        new WeaponInfo(WT.GrenadeLauncherDoorMounted, "GrenadeLauncherDoorMounted", 3f,  50f,  3f, 0.7f, 23) { Ammo = 60 },
        new WeaponInfo(WT.Enemy_Shot,                 "Enemy_Shot",                 5f,   5f,  0f, 0.5f,  0) { Ammo = 0 },
        new WeaponInfo(WT.Enemy_Rocket,               "Enemy_Rocket",               1f,  30f,  3f, 0.5f,  0) { Ammo = 0 },
    };

    // what a store product gives: coins for the packs and bundles, fuel for the fuel product
    public static List<IAPItem> IAPItems = new List<IAPItem>
    {
        new IAPItem(eIAP.CoinPack1, 1000), new IAPItem(eIAP.CoinPack2, 3000), new IAPItem(eIAP.CoinPack3, 8000),
        new IAPItem(eIAP.CoinPack4, 20000), new IAPItem(eIAP.Fuel, 10), new IAPItem(eIAP.NoAds, 0),
        new IAPItem(eIAP.Checkpoint, 0), new IAPItem(eIAP.CheckpoinSave, 0), new IAPItem(eIAP.DoubleReward, 0),
        new IAPItem(eIAP.Hind, 3), new IAPItem(eIAP.Blockhawk, 3), new IAPItem(eIAP.HindFullCPFuel, 10000),
        new IAPItem(eIAP.HawkPack, 10000), new IAPItem(eIAP.SuperPack, 10000),
    };

    /// <summary>
    /// Builds a mission from one table row, taking the arguments in the order of the column comment
    /// above Missions; because the rows are positional, changing this signature means reordering
    /// every row.
    /// </summary>
    static Mission M(int level, Mode mode, float timeLimit, int stars, float reward, Amb ambient, int checkpoints, Music music, int targets)
    {
        // MusicTheme holds the enum as an int, so the music argument is cast here.
        Mission m = new Mission { Level = level, Mode = mode, TimeLimit = timeLimit, RewardComplete = reward, AmbientType = ambient,
            Checkpoints = checkpoints, MusicTheme = (int)music, targetCount = targets };
        // Set after the initializer because it belongs to unlockCondition, not to Mission; 0, as
        // in the first five rows, means no stars are needed to open the mission.
        m.unlockCondition.stars = stars;
        // This runs after the fields are filled, so IsAttackMission sees the row's values:
        // missions it counts as attacks get warfare intensity 1, and all others get 0.5.
        m.WarfareIntensity = m.IsAttackMission() ? 1f : 0.5f;
        // Military intensity grows linearly with the level from 0.3 and reaches 1 at level
        // LEVELCOUNT; for example, a level halfway there gets 0.3 + 0.7 × 0.5 = 0.65. The product
        // 0.7f * level is taken first, so the division is done in floating point.
        m.MilitaryIntensity = 0.3f + 0.7f * level / CGame.LEVELCOUNT;
        return m;
    }

    /// <summary>
    /// Matches on the Level field rather than the list index, so a level with no row, such as 0,
    /// gives null.
    /// </summary>
    public static Mission GetMission(int level)
    {
        return Missions.Find(m => m.Level == level);
    }

    /// <summary>
    /// Returns the first row of that type, or null if the type has no row.
    /// </summary>
    public static HelicopterInfo GetHelicopterInfo(HelicopterInfo.eType type)
    {
        return Helicopters.Find(h => h.Type == type);
    }

    /// <summary>
    /// Same search over weapons; None and the enemy weapons are rows too, so those types resolve as
    /// well.
    /// </summary>
    public static WeaponInfo GetWeaponInfo(WeaponInfo.eType type)
    {
        return Weapons.Find(w => w.Type == type);
    }

    /// <summary>
    /// Returns only the first helicopter with that unlock level. Levels 1, 3, 6 and so on up to 36
    /// each name one, and any other positive level gives null. Level 0 gives Hind, the first
    /// premium row, never BlockHawk.
    /// </summary>
    public static HelicopterInfo GetHelicopterInfoByUnlockLevel(int level)
    {
        return Helicopters.Find(h => h.UnlockLevel == level);
    }

    /// <summary>
    /// Returns only the first weapon with that unlock level, so level 1 yields M60 and never
    /// M60DoorMounted or Rocket, and level 0 yields None rather than an enemy weapon.
    /// </summary>
    public static WeaponInfo GetWeaponInfoByUnlockLevel(int level)
    {
        return Weapons.Find(w => w.UnlockLevel == level);
    }

    /// <summary>
    /// Matches against id, which IAPItem sets from the eIAP name, so the string must spell the enum
    /// name exactly, for example Fuel; any other string gives null.
    /// </summary>
    public static IAPItem GetIAPItem(string id)
    {
        return IAPItems.Find(i => i.id == id);
    }

    /// <summary>
    /// Finds the same item as GetIAPItem(type.ToString()), but compares the enum directly.
    /// </summary>
    public static IAPItem GetIAPItem(eIAP type)
    {
        return IAPItems.Find(i => i.type == type);
    }

    /// <summary>
    /// The last owned helicopter in list order that fits the purpose (Multi fits both, Attack2 fits attack),
    /// or null when none is owned.
    /// </summary>
    public static HelicopterInfo SelectLastUnlockedHeliOfType(HelicopterInfo.ePurpose purpose)
    {
        HelicopterInfo last = null;
        // The loop does not stop at a match: each later fit overwrites last, which is how the last
        // one in list order wins. For example, asking for Attack with Ninja, Apache and Hind owned
        // returns Hind.
        foreach (HelicopterInfo info in Helicopters)
        {
            // A Multi helicopter fits any purpose. Asking for Cargo accepts Cargo and Multi but
            // never Attack2, asking for Attack2 accepts Attack2 and Multi but not plain Attack,
            // and asking for Multi accepts only Multi.
            bool fits = info.Purpose == purpose || info.Purpose == HP.Multi || (purpose == HP.Attack && info.Purpose == HP.Attack2);
            // Ownership is read from User for each row, so the result follows the current profile
            // rather than a stored answer.
            if (fits && User.isHelicopterOwned(info.Type))
                last = info;
        }
        return last;
    }
}
