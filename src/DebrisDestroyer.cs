/*
 * Hides the object lifeTime seconds after each time it is enabled.
 */
using UnityEngine;

public class DebrisDestroyer : MonoBehaviour
{
	public float lifeTime;

	private float startTime;

	private void Start()
	{
		startTime = Time.time;
	}

	private void OnEnable()
	{
		Invoke("Hide", lifeTime);
	}

	public void OnBecameVisible()
	{
	}

	public void Hide()
	{
		base.gameObject.SetActive(false);
	}
}
