/*
 * Sets the parent JeepConvoy's target to any Soldier-tagged collider staying in this trigger, so
 * the jeep steers toward it.
 */
using UnityEngine;

public class SoldierCapturer : MonoBehaviour
{
    private JeepConvoy jc;
    private Transform lastTarget;

    void Start()
    {
        jc = transform.parent.GetComponent<JeepConvoy>();
    }

    void OnTriggerStay(Collider other)
    {
        if (other.gameObject.tag == "Soldier" && other.transform != jc.target)
        {
            jc.target = other.gameObject.transform;
        }
    }
}
