/// <summary>
/// What the radar points at: the targets, the landing zone, or both in turn.
/// </summary>
public enum eRadarMode
{
    eRM_ShowTargets,
    eRM_ShowLandingZone,
    eRM_Alternating
}
