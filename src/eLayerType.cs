/// <summary>
/// Which layer set CGame builds for the scene.
/// </summary>
public enum eLayerType
{
    Game
}
