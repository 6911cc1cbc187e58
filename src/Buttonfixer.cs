/*
 * Turns off keyboard and gamepad navigation on every Selectable under this object, inactive ones
 * included, then removes itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class Buttonfixer : MonoBehaviour
{
	private void Start()
	{
		Selectable[] selectables = GetComponentsInChildren<Selectable>(true);
		for (int i = 0; i < selectables.Length; i++)
		{
			selectables[i].navigation = new Navigation
			{
				mode = Navigation.Mode.None
			};
		}
		Object.Destroy(this);
	}
}
