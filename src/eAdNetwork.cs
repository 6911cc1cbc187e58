/// <summary>
/// Ad networks that can serve a fullscreen ad.
/// </summary>
public enum eAdNetwork
{
    SuperSonic
}
