using UnityEngine;

/// <summary>
/// The particle burst a projectile leaves where it hits.
/// </summary>
public class HitEffect : MonoBehaviour
{
    public void Play()
    {
        gameObject.SetActive(true);
        foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
            p.Play();
    }
}
