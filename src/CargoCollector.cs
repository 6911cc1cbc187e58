/*
 * Drives the helicopter's rope and hook. The LineRenderer is drawn from the helicopter through
 * each rope transform and, while carrying, on to the hook. When empty, the first segment is
 * kinematic and unjoined, ropes are held at their stored local positions, and the rope root hangs
 * below the helicopter, offset by side. Touching a collider tagged Cargo adds a FixedJoint on the
 * cargo linked to this Rigidbody, highlights its safe zones and sets taken. On the next Update the
 * first segment is then joined to the helicopter's body. SetFree and DetachOnDeath undo the carry.
 */
using UnityEngine;
using System.Collections.Generic;

public class CargoCollector : MonoBehaviour
{
	public Transform[] ropes;
	public Transform hookModel;
	LineRenderer lR;
	Transform tr, htr;

	/// <summary>
	/// Filled in Start, one entry per rope, with the same indices as ropes.
	/// </summary>
	List<Vector3> localPositions = new List<Vector3>();	

	
	bool taken;
	bool ropeConnected;
	Rigidbody firstRopeBody;
	CharacterJoint firstRopeJoint;
	Transform heliJoint;
	Transform renderTransform;

	float side;

	[SerializeField]
	Transform mainTransform;

	bool resetlocalpositions;
	Transform oTr;

	float originalMass;

	Cargo cargo;
	
	Vector3 kicsithatrebb = new Vector3(0, 0, 0.2f);
	
	FixedJoint cargoJoint;

	
	void Start ()
	{
		tr  = transform;
		htr = CGame.gameManager.helicopter.transform;
		renderTransform = CGame.gameManager.helicopter.transform.Find("playable");
		
		lR = gameObject.GetComponent<LineRenderer>();
		// There is one vertex for the helicopter plus one per rope. The count grows by one while a
		// hook is drawn.
		lR.SetVertexCount(ropes.Length + 1);
		for (int i = 0; i < ropes.Length + 1; i ++) lR.SetPosition(i, Vector3.zero);
		
		if (CGame.gameManager.mission.Mode == Mission.eMissionMode.Cargo) CGame.gameManager.hud.SetHeliMax(1);
		
		firstRopeBody = ropes[0].GetComponent<Rigidbody>();
		firstRopeJoint = ropes[0].GetComponent<CharacterJoint>();
		
		taken = false;
		// Starting true makes the first Update with taken false run the disconnect branch once.
		ropeConnected = true;
			
		if (!heliJoint)
		{
			heliJoint = new GameObject("HeliJoint").transform;
			heliJoint.parent = htr;
			heliJoint.position = firstRopeBody.transform.position;
		}
		
		for (int i = 0; i < ropes.Length; i++)
			localPositions.Add(ropes[i].localPosition);
		
		if (!mainTransform)
			mainTransform = ropes[0].parent;
	}

	/// <summary>
	/// Stores the sideways offset that Update uses for the rope root. It re-reads the helicopter
	/// transforms and lines every rope up on the first rope's x.
	/// </summary>
	public void SetSide(float value)
	{
		side = value;
		htr = CGame.gameManager.helicopter.transform;
		renderTransform = CGame.gameManager.helicopter.transform.Find("playable");
		ropes[0].localPosition = Vector3.zero;
		
		for (int i = 1; i < ropes.Length; i++)
		{
			Vector3 pos = ropes[i].position;
			pos.x = ropes[0].position.x;
			ropes[i].position = pos;
		}
	}

	public void ResetLocalpositions()
	{
		resetlocalpositions = true;
	}

	
	void Update ()
	{
		// When the helicopter has no playable child, the collector destroys itself.
		if (!renderTransform)
		{
			Destroy(gameObject);
			return;
		}

		if (taken)
		{
			// ropeConnected tracks whether the first segment is physically connected, so the joint is
			// switched only on a change of state.
			if (!ropeConnected)
			{
				firstRopeJoint.connectedBody = htr.GetComponent<Rigidbody>();
				firstRopeBody.isKinematic = false;
				ropeConnected = true;
			}
		}
		else
		{
			if (ropeConnected)
			{
				firstRopeJoint.connectedBody = null;
				firstRopeBody.isKinematic = true;
				firstRopeBody.transform.rotation = Quaternion.identity;
				ropeConnected = false;
			}
			// A rope that has drifted sideways is snapped back to its stored positions.
			if (ropes[0].localPosition.x != 0)
			{
				for (int i = 0; i < ropes.Length; i ++)
					ropes[i].localPosition = localPositions[i];
			}
			// Example: with side 0.5 the root sits 0.8 units below the helicopter along its up and
			// 0.5 along its right.
			mainTransform.position = htr.position - renderTransform.up * 0.8f + renderTransform.right * side;
		}
		
		// The request from ResetLocalpositions is applied once here, whether taken or not.
		if (resetlocalpositions)
		{
			for (int i = 0; i < ropes.Length; i++)
				ropes[i].localPosition = localPositions[i];
			resetlocalpositions = false;
		}

		// Vertex 0 is the helicopter, and vertex i is rope i - 1.
		lR.SetPosition(0, htr.position);
		for (int i = 1; i < ropes.Length + 1; i ++)
		{
			lR.SetPosition(i, ropes[i - 1].position);
		}
		if (taken) lR.SetPosition(ropes.Length + 1, hookModel.position);
	}

	void OnTriggerEnter (Collider other)
	{
		if (other.gameObject.tag == "Cargo" && !taken)
		{
			// The last segment is aligned with the cargo at its FixingPoint, and the hook is
			// parented to the cargo.
			ropes[ropes.Length - 1].rotation  = other.transform.rotation;
			ropes[ropes.Length - 1].position  = other.transform.position + other.GetComponent<Cargo>().FixingPoint;
			hookModel.position = ropes[ropes.Length - 1].position;
			lR.SetVertexCount(ropes.Length + 2);
			
			hookModel.parent = other.transform;
			hookModel.position = ropes[ropes.Length - 1].position;
			
			cargoJoint = other.gameObject.AddComponent<FixedJoint>();
			cargoJoint.connectedBody = GetComponent<Rigidbody>();
			
			cargo = other.gameObject.GetComponent<Cargo>();
			List<GameObject> zones = cargo.safeZones;
			for (int i = 0; i < zones.Count; i ++)
			{
				zones[i].GetComponent<SafeZone>().SetHighlighted();
			}
			
			if (cargo.Helper != null)
				cargo.Helper.SetActive(false);
			
			// With the new tag, this cargo no longer matches the Cargo check on a later touch.
			other.tag = "SavedCargo";
			
			CGame.cameraManager.ResetTarget();
			CGame.gameManager.CargoOnHeli();
			
			taken = true;
		}
	}
	
	/// <summary>
	/// Clears taken, returns the hook to the last rope and makes the cargo physical again. The
	/// FixedJoint component itself stays on the cargo.
	/// </summary>
	public void SetFree()
	{
		taken = false;
		
		hookModel.parent = ropes[ropes.Length - 1];
		hookModel.localPosition = Vector3.zero;
		if (cargoJoint)
		{
			cargoJoint.transform.parent = null;
			cargoJoint.GetComponent<Rigidbody>().isKinematic = false;
			cargoJoint.GetComponent<Rigidbody>().detectCollisions = true;
		}
		
		if (cargo)
		{
			for (int i = 0; i < cargo.safeZones.Count; i ++)
			{
				cargo.safeZones[i].GetComponent<SafeZone>().ClearHighlighted();
			}
			
			cargo = null;
		}
		lR.SetVertexCount(ropes.Length + 1);
	}

	/// <summary>
	/// After SetFree, the carried object is retagged Cargo, its joint is unlinked, its velocity is
	/// zeroed, it goes back to its recorded start pose, and the joint is destroyed.
	/// </summary>
	public void DetachOnDeath(Vector3 pos)
	{
		SetFree();

		if (cargoJoint)
		{
			Transform t = oTr != null ? oTr : cargoJoint.transform;
			if (t != null)
			{
				Bounds b = t.gameObject.GetComponent<Collider>().bounds;

				t.tag = "Cargo";
				if (cargoJoint != null)
				{
					cargoJoint.connectedBody = null;
				}
				t.transform.GetComponent<Rigidbody>().velocity = Vector3.zero;	

				Cargo cargo = t.gameObject.GetComponent<Cargo>();

				t.transform.rotation = cargo.startRot;
				t.transform.position = cargo.startPos;
				if(cargoJoint != null)
				{
					Destroy(cargoJoint);
				}
			}
		}
	}

	public bool IsTaken()
	{
		return taken;
	}
	
	
}
