/// <summary>
/// Achievements reported to the sign-in service.
/// </summary>
public enum eAchievement
{
    CompleteAttackWithCargo,
    CompleteLastMissionWithoutRespawn,
    Desrtoy50OfEveryEnemy,
    DestroyHeliInTutorial,
    LandOnEveryCheckpoint,
    Transport200Soldiers,
    WhosTheBoss,
    CollectAllStars,
    CompleteWithEmptyAmmo
}
