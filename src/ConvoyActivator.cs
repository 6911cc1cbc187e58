/*
 * Holds the linked object inactive every frame until this trigger is first entered. After that it
 * activates the object once and stops suppressing it. Enabling this object during an in-progress
 * game detaches it to the scene root.
 */
using UnityEngine;

public class ConvoyActivator : MonoBehaviour
{
    public GameObject objectToActivate;

    /// <summary>
    /// Once true, Update stops forcing the object inactive, so it stays in whatever state other
    /// code leaves it.
    /// </summary>
    bool hit;
	// Update is called once per frame
	void Update ()
    {

        if (objectToActivate)
        {
            if (objectToActivate.activeInHierarchy == true)
            {
                if (hit == false)
                {
                    objectToActivate.SetActive(false);
                }
            }
        }
	}

    void OnEnable()
    {
        if (CGame.gameManager != null && CGame.gameManager.State == GameManager.eState.inprogress) {
            // Detaching keeps the trigger fixed in the world instead of following its parent.
            transform.SetParent(null);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (objectToActivate)
        {
            if (objectToActivate.activeInHierarchy == false)
            {
                objectToActivate.SetActive(true);
                hit = true;
            }
        }
    }
}
