/*
 * Handles a carryable cargo piece. It records its start pose, registers on the radar as friendly
 * and starts highlighted. Save stores its pose and whether it is tagged Saved. Reset puts it back
 * upright on z = 0. An unsaved cargo is also raised 2 units, pushed sideways away from x positions
 * already taken in the shared Xs list, and given a Rigidbody again if it has none.
 */
using UnityEngine;
using System.Collections.Generic;

public class Cargo : SaveableObject
{
	Transform tr;
	private float mass;
	private bool saved;
	private bool linked;
	
	public GameObject Helper;
	public Vector3 startPos;
	public Quaternion startRot;
	public List<GameObject> safeZones;

	/// <summary>
	/// This list is shared by all cargos. Each Reset adds its final x here, and nothing shown
	/// clears it.
	/// </summary>
	static public List<float> Xs = new List<float>();

	public Vector3 FixingPoint = new Vector3(0, 0.3f, 0);
	
	protected override void Awake()
	{
		base.Awake();
		mass = GetComponent<Rigidbody>().mass;
		GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Extrapolate;
	}
	
	protected override void Start()
	{
		base.Start ();
		
		tr = transform;
		startPos = tr.position;
		startRot = tr.rotation;
		
		CGame.gameManager.radar.Add(gameObject, eRelation.eR_Friendly);
		CGame.gameManager.radar.HighLight(transform, true);
	}
	
	public bool IsValidSafeZone(GameObject zone)
	{
		// A null or empty list accepts any zone.
		if (safeZones == null || safeZones.Count == 0) return true;
		for (int i = 0; i < safeZones.Count; i ++)
		{
			if (safeZones[i] ==  zone) return true;
		}
		return false;
	}
	
	protected override void Save ()
	{
		base.Save();
		
		savedTransformPosition = transform.position;
		savedTransformRotation = transform.rotation;
		
		saved = this.tag == "Saved";
		
		linked = GetComponent<FixedJoint>() != null;
	}
	
	protected override void Reset ()
	{
		base.Reset ();
		
		
		Vector3 pos = savedTransformPosition;
		pos.z = 0;
		
		transform.rotation = Quaternion.Euler(0, 0, 0);
		if (!saved)
		{
			for (int i = 0; i < Xs.Count; i ++)
			{
				// This is one pass over Xs, and later entries see the shifted x. With Xs [5]: x 6
				// moves to 8, and x 5 moves to 7, because Mathf.Sign(0) is 1.
				if (Mathf.Abs(Xs[i] - pos.x) < 2)
				{
					pos.x += Mathf.Sign(pos.x - Xs[i]) * 2;
				}
			}
			
			pos.y += 2;
		}
		
		Xs.Add(pos.x);
		
		transform.position = pos;
		
		// The tag is restored, so a saved cargo stays out of the collector's Cargo check.
		this.tag = saved ? "Saved" : "Cargo";
		CGame.gameManager.radar.HighLight(transform, !saved);

		if (!saved && GetComponent<Rigidbody>() == null)
		{
			Rigidbody rb = gameObject.AddComponent<Rigidbody>();
			rb.mass = mass;
		}
			
	}
	
	void Update()
	{
	
		// The helper keeps only the camera's yaw.
		if (Helper != null)
			Helper.transform.rotation = Quaternion.Euler(0, CGame.mainCamera.rotation.eulerAngles.y, 0);
	
	}
	
}
