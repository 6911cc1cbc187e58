/*
 * If the parent is tagged "Saved", moves it up 3 units and zeroes its rotation after it has stayed
 * off screen for 3 seconds, at most once.
 */
using UnityEngine;

public class CargoReplacer : MonoBehaviour
{
	private Transform parent;

	private bool replaced;

	private void Start()
	{
		replaced = false;
		parent = base.transform.parent;
	}

	private void OnBecameInvisible()
	{
		if (parent.CompareTag("Saved") && !replaced)
		{
			Invoke("Replace", 3f);
		}
	}

	private void OnBecameVisible()
	{
		if (parent.CompareTag("Saved") && !replaced)
		{
			// Coming back into view cancels the pending move, so only a continuous 3-second
			// absence triggers it.
			CancelInvoke("Replace");
		}
	}

	private void Replace()
	{
		parent.position += Vector3.up * 3f;
		parent.eulerAngles = Vector3.zero;
		replaced = true;
	}
}
