/*
 * Slides the object from the start transform's local pose to the pose it was placed at, moving at
 * a fixed speed while the game is in progress and slerping rotation over the matching travel time.
 * Start records that target pose and snaps to the start.
 */
using UnityEngine;

public class BossWeaponSpawner : MonoBehaviour {
	public Transform start;
	Vector3 _start;

	public Vector3 end;

	Quaternion _startr;
	public Quaternion endr;

	bool in_position = false;
	float timer = 0f;
	float speed = 0.5f;

	void Start() {
		end = transform.localPosition;
		endr = transform.localRotation;
		if (start) {
			_start = start.localPosition;
			_startr = start.localRotation;
			transform.localPosition = _start;
			transform.localRotation = _startr;
		}
		
	}

	// Update is called once per frame
	void Update () {

		if (CGame.gameManager.State != GameManager.eState.inprogress)
			return;

		if (!in_position) {
			if (start != null) {
				Vector3 dir = (end - _start).normalized;

				Vector3 to_end = end - transform.localPosition;
				float sign = Mathf.Sign (Vector3.Dot (dir, to_end));

				transform.localPosition += dir * Time.deltaTime * speed;

				// A sign flip means this step passed end, so it clamps there.
				if (sign != Mathf.Sign (Vector3.Dot (end - transform.localPosition, dir))) {
					in_position = true;
					transform.localPosition = end;
				}

				timer += Time.deltaTime;
				float max_time = (end - _start).magnitude / speed;

				transform.localRotation = Quaternion.Slerp (_startr, endr, Mathf.Min (timer / max_time, 1));


			} else {
				in_position = true;
			}
		}



	}


}
