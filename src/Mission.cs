/// <summary>
/// One mission of the map. Level is the mission's scene build index (1 = tutorial, 2..41 the missions).
/// </summary>
public class Mission
{
    public enum eMissionMode
    {
        Soldier,
        Deploy,
        DeployFastRope,
        Cargo,
        Build,
        Convoj,
        Escort,
        AttackSupply,
        CloseAirSupport,
        PrecisionStrike,
        SearchAndDestroy
    }

    public enum eAmbient
    {
        Day,
        Sunset,
        Storm
    }

    /// <summary>
    /// None: not completed yet; Silver: completed; Gold: completed with all three stars.
    /// </summary>
    public enum eMedal
    {
        None,
        Silver,
        Gold
    }

    public enum eMusicTheme
    {
        None,
        Desert,
        Taiga,
        Autumn
    }

    public class UnlockCondition
    {
        /// <summary>
        /// Stars the player must own before the mission opens.
        /// </summary>
        public int stars;
    }

    public int Level;
    public eMissionMode Mode;
    public float TimeLimit;
    public float RewardComplete;
    public eAmbient AmbientType;
    public int Checkpoints;
    public int MusicTheme;
    public float WarfareIntensity;
    public float MilitaryIntensity;
    public int targetCount;
    public UnlockCondition unlockCondition = new UnlockCondition();

    public CGame.eApplicationLevel AppLevel
    {
        get { return (CGame.eApplicationLevel)Level; }
    }

    /// <summary>
    /// Fighting missions want an attack helicopter; soldier, cargo, building and convoy missions a transport one.
    /// </summary>
    public bool IsAttackMission()
    {
        switch (Mode)
        {
            case eMissionMode.Escort:
            case eMissionMode.AttackSupply:
            case eMissionMode.CloseAirSupport:
            case eMissionMode.PrecisionStrike:
            case eMissionMode.SearchAndDestroy:
                return true;
            default:
                return false;
        }
    }
}
