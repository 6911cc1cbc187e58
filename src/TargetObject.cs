using UnityEngine;

/// <summary>
/// A building that ammunition damages (a close-air-support mission defends them). At zero health
/// its intact model gives way to the destroyed one.
/// </summary>
public class TargetObject : SaveableObject
{
    public float health = 100f;
    public float maxHealth = 100f;
    public GameObject alive;
    public GameObject destroyed;

    public void AddHealth(float value)
    {
        if (health <= 0f) return;
        health = Mathf.Clamp(health + value, 0f, maxHealth);
        if (health <= 0f)
        {
            ShowAlive(false);
            SoundManager.Instance.PlayExplosion(transform, 45f);
        }
    }

    void ShowAlive(bool intact)
    {
        if (alive) alive.SetActive(intact);
        if (destroyed) destroyed.SetActive(!intact);
    }

    protected override void Save()
    {
        base.Save();
        savedLife = health;
    }

    protected override void Reset()
    {
        base.Reset();
        health = savedLife;
        ShowAlive(health > 0f);
    }
}
