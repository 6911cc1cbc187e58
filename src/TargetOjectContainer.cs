using UnityEngine;

/// <summary>
/// The group of buildings a mission defends: its health is the sum of its TargetObjects'.
/// </summary>
public class TargetOjectContainer : MonoBehaviour
{
    TargetObject[] targets;

    TargetObject[] Targets
    {
        get
        {
            // Filled on first use: GameManager asks for the health before this object's Awake may run.
            if (targets == null)
                targets = GetComponentsInChildren<TargetObject>(true);
            return targets;
        }
    }

    public float GetHealth()
    {
        float sum = 0f;
        foreach (TargetObject t in Targets)
            sum += t.health;
        return sum;
    }

    public float GetFullHealth()
    {
        float sum = 0f;
        foreach (TargetObject t in Targets)
            sum += t.maxHealth;
        return sum;
    }
}
