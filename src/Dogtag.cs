using UnityEngine;

/// <summary>
/// When a collider whose parent is the helicopter enters, registers this level and place pair,
/// refreshes the HUD, plays a sound and destroys itself, so it can be picked up only once.
/// </summary>
public class Dogtag : MonoBehaviour
{
	public int placeIndex;

	public int levelIndex;

	private void OnTriggerEnter(Collider other)
	{
		if (other.transform.parent && other.transform.parent.gameObject == CGame.gameManager.helicopter.gameObject)
		{
			User.RegisterDogtag(levelIndex, placeIndex);
			CGame.gameManager.hud.ShowDogtags();
			// The sound is skipped if there is no SoundManager.
			if (SoundManager.Instance != null)
			{
				SoundManager.Instance.PlayGUIDogTag();
			}
			Object.Destroy(base.gameObject);
		}
	}
}
