/*
 * Moves an enemy foot soldier across the ground plane. Each frame it turns away from the
 * helicopter and walks forward at about one unit per second, playing a randomly chosen run clip.
 * It is destroyed three seconds after it goes out of view unless it becomes visible again first.
 */
using UnityEngine;

public class Vietcong : MonoBehaviour
{
	Transform tr;
	Rigidbody rb;
	Quaternion nR;
	Transform trP;
	public float timer;
	public AnimationClip[] animRun;
	public Renderer torso;
	
	Vector3 mHP, mTr;

	// Use this for initialization
	void Start ()
	{
		tr = transform;
		rb = GetComponent<Rigidbody>();
		gameObject.GetComponent<Animation>().Play(animRun[Random.Range(0,animRun.Length)].name);
	}
	
	// Update is called once per frame
	void Update ()
	{
		mHP = new Vector3(CGame.gameManager.helicopter.transform.position.x, 0, CGame.gameManager.helicopter.transform.position.z);
		mTr = new Vector3(tr.position.x, 0, tr.position.z);
		// mTr minus mHP points from the helicopter to the soldier, so the soldier runs away from
		// it.
		nR  = Quaternion.LookRotation(mTr - mHP);
		tr.rotation = Quaternion.Slerp(tr.rotation, nR, Time.deltaTime);
		tr.Translate(Vector3.forward * Time.deltaTime);
	}
	
	void OnBecameInvisible()
	{
		// OnBecameVisible cancels this pending call.
		Invoke("Hide", 3.0f);
	}
	
	void OnBecameVisible()
	{
		CancelInvoke("Hide");
	}
	
	void Hide ()
	{
		gameObject.SetActive(false);
		Destroy(gameObject);
	}
}
