using UnityEngine;

/// <summary>
/// The camera's quality effect. Start applies the player's quality; CGame.UpdateQualitySettings calls it again after
/// a change.
/// </summary>
public class PostEffect : MonoBehaviour
{
    public eQuality appliedQuality;

    public void Start()
    {
        appliedQuality = User.Quality;
    }
}
