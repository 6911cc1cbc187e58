/// <summary>
/// How the radar shows an object.
/// </summary>
public enum eRelation
{
    eR_Enemy,
    eR_Neutral,
    eR_Friendly,
    eR_WantedEnemy
}
