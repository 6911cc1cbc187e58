/// <summary>
/// Graphics tiers; the value is also the engine's quality level index, and max only ends the cycle.
/// </summary>
public enum eQuality
{
    low,
    mid,
    high,
    max
}
