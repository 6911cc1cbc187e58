using UnityEngine;

public class CargoReplacer : MonoBehaviour
{
	private Transform ptr;

	private bool saved;

	private void Start()
	{
		saved = false;
		ptr = base.transform.parent;
	}

	/// <summary>
	/// Once the parent is tagged Saved, cargo left off-screen for 3 seconds is lifted 3 units and
	/// set upright; becoming visible again cancels the pending reset.
	/// </summary>
	private void OnBecameInvisible()
	{
		if (ptr.CompareTag("Saved") && !saved)
		{
			Invoke("Replace", 3f);
		}
	}

	private void OnBecameVisible()
	{
		if (ptr.CompareTag("Saved") && !saved)
		{
			CancelInvoke("Replace");
		}
	}

	private void Replace()
	{
		ptr.position += Vector3.up * 3f;
		ptr.eulerAngles = Vector3.zero;
		// Reset happens at most once per instance.
		saved = true;
	}
}
