using UnityEngine;

public class Border : MonoBehaviour
{
	private Transform tr;

	private void Start()
	{
		tr = base.transform;
	}

	private void OnTriggerStay(Collider other)
	{
		// Pushes along the border's negative right axis; scaling by mass gives every body the same
		// 40 units/s² acceleration. The body may sit above the collider (the helicopter's is on its root).
		other.attachedRigidbody.AddForce(-tr.right * 40f * other.attachedRigidbody.mass);
	}
}
