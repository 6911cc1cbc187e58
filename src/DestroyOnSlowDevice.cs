using UnityEngine;

/// <summary>
/// if this script is on some object, then it will be destroyed immidietly if device is slow
/// </summary>
public class DestroyOnSlowDevice : MonoBehaviour {

    public bool isRewerse;

	// Use this for initialization
	void Start () {

        // Slow devices destroy the object unless isRewerse is set, which inverts the rule so the
        // object is kept only on slow devices.
        if (CGame.IsSlowDevice() && !isRewerse) {
            DestroyImmediate(gameObject); 
        }
        else if (!CGame.IsSlowDevice() && isRewerse) {
            DestroyImmediate(gameObject); 
        }

	}
	
}
