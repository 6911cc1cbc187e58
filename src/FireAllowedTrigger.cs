/*
 * Holds a convoy's members from firing until each one enters this trigger.
 */
using System.Collections.Generic;
using UnityEngine;

public class FireAllowedTrigger : MonoBehaviour
{
    [HideInInspector]
    public List<EnemyController> objectsToActivate;

    public void Init()
    {
        // Hides the trigger when the list is empty; otherwise disables fire on every listed
        // member. It can run twice, from Start and from EnemyConvoyManager.Init.
        if (objectsToActivate.Count == 0)
        {
            this.gameObject.SetActive(false);
        }
        else
        {
            for(int i=0; i < objectsToActivate.Count; i++)
            {
                objectsToActivate[i].SetFireAllowed(false);
            }
        }
    }

    void Start()
    {
        Init();
    }

    void OnTriggerEnter(Collider other)
    {
        for (int i = 0; i < objectsToActivate.Count; i++)
        {
            // Only a listed member with life above 0, whose own object entered, gets fire enabled;
            // other colliders change nothing.
            if (objectsToActivate[i].life > 0)
            {
                if (objectsToActivate[i].gameObject == other.gameObject)
                {
                    objectsToActivate[i].SetFireAllowed(true);
                }
            }
        }
    }
}
