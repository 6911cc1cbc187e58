/// <summary>
/// The outcome of a mission, handed to the result screens.
/// </summary>
public class Result
{
    public Mission mission;
    public float ElapsedTime;
    public float BestTime;
    public int coins;
    public bool completedBefore;
    public GameManager.eDeathType deathType;
    public int rewardStars;
}
