/// <summary>
/// Flight control difficulty; max only ends the options cycle.
/// </summary>
public enum eControl
{
    amateur,
    pro,
    max
}
