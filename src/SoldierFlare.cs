using UnityEngine;

/// <summary>
/// A waiting soldier's flare: fired once, when the helicopter first comes near, to mark the place.
/// </summary>
public class SoldierFlare : MonoBehaviour
{
    bool shot;

    public void Shoot()
    {
        if (shot) return;
        shot = true;
        foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
            p.Play();
    }
}
