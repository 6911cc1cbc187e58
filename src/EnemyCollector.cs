/*
 * Moves a trigger volume onto the helicopter's position every physics step and tells the camera
 * manager about tanks, jeeps, enemy helicopters and convoys entering it whose cave ID is in the
 * helicopter's cave list.
 */
using UnityEngine;

public class EnemyCollector : MonoBehaviour {
	private Transform helicopter;
	private Transform thisTransform;

	public void SetHelicopter(Transform t) {
		this.helicopter = t;
	}

	void Start() {
		base.gameObject.layer = LayerMask.NameToLayer ("DynamicEnemy");
		thisTransform = transform;
	}

	void OnTriggerEnter(Collider other) {
		if (other.gameObject.tag == "Tank" || other.gameObject.tag == "Jeep" || other.gameObject.tag == "EnemyHeli") {
			if (CGame.gameManager.helicopter.caveIDs.Contains (other.GetComponent<EnemyController> ().caveID)) {
				CGame.cameraManager.AddEnemy (other.transform);
			}
		}
		if (other.gameObject.tag == "Convoy" && CGame.gameManager.helicopter.caveIDs.Contains(other.GetComponent<JeepConvoy> ().caveID)) {
			CGame.cameraManager.AddEnemy (other.transform);
		}
	}

	void OnTriggerExit(Collider other) {
		// Removal is requested for every collider that leaves, including ones that were never
		// added.
		CGame.cameraManager.RemoveEnemy (other.transform);
	}

	void FixedUpdate() {
		// SetHelicopter must be called before the first physics step, or helicopter is still null
		// here.
		thisTransform.position = helicopter.position;
	}
}
