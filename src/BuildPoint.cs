/*
 * Marks a SafeZone spot where one matching cargo gets placed. At start it records the cargo's
 * current pose in a new empty transform, moves the cargo to the game manager's cargo start point
 * and deactivates itself. The cargo is activated only if the game manager's cargos list is empty
 * at that moment. When enabled, the spot shows on the radar and the cargo becomes physical, with
 * rotation locked for two seconds. When the matching cargo is fixed here, it snaps to the recorded
 * pose and leaves the cargos list, and the next cargo in the list and its first safe zone are
 * activated.
 */
using UnityEngine;

public class BuildPoint : SafeZone
{
	public GameObject matchingCargo;
	public Transform matchingCargoTransform;

	/// <summary>
	/// float.MaxValue means idle. Subtracting a frame time from it leaves it effectively unchanged,
	/// so it never drops below zero until OnEnable sets it to 2.
	/// </summary>
	float freeze_timer = float.MaxValue;

	
	protected override void Start ()
	{
		base.Start ();
		if (matchingCargo)
		{
			// The target pose is copied before the cargo is moved to the start point.
			matchingCargoTransform = new GameObject("fixTransform").transform;
			matchingCargoTransform.position = matchingCargo.transform.position;
			matchingCargoTransform.rotation = matchingCargo.transform.rotation;
			matchingCargo.transform.parent = null;
			matchingCargoTransform.parent = null;
			matchingCargo.transform.position = CGame.gameManager.cargoStartPoint.position;
			
			matchingCargo.SetActive(CGame.gameManager.cargos.Count == 0);
			gameObject.SetActive(false);
			
			// The spot is flattened onto the z = 0 plane.
			Vector3 pos = transform.position;
			pos.z = 0;
			transform.position = pos;
		}
	}
	
	void OnEnable()
	{
		if (CGame.gameManager)
		{
			CGame.gameManager.radar.Add(gameObject, eRelation.eR_Neutral);
			
			Rigidbody rb = matchingCargo ? matchingCargo.GetComponent<Rigidbody>() : null;
			
			if (rb)
			{
				rb.interpolation = RigidbodyInterpolation.Extrapolate;
				rb.isKinematic = false;
				rb.freezeRotation = true;
				// About two seconds later, Update releases the rotation lock once and returns the
				// timer to idle.
				freeze_timer = 2f;
			}
		}
		
	}
	
	void Update()
	{
		if (freeze_timer < 0.0f)
		{
			Rigidbody rb = matchingCargo.GetComponent<Rigidbody>();
			if (rb) rb.freezeRotation = false;
			
			freeze_timer = float.MaxValue;
		}
		else
		{
			freeze_timer -= Time.deltaTime;
		}
	}
	
	void OnDisable()
	{
		if (CGame.gameManager)
			CGame.gameManager.radar.Remove(transform);
	}
	
	protected override void FixObject (GameObject o)
	{
		//Objectify triggered, change transform to matchingtransform
		
		if (o == matchingCargo)
		{
			o.transform.position = matchingCargoTransform.position;
			o.transform.rotation = matchingCargoTransform.rotation;
			o.GetComponent<Rigidbody>().isKinematic = true;
			CGame.gameManager.radar.Remove(o.transform);
			// The highlight is cleared on the head of the cargos list before o is removed from
			// that list.
			CGame.gameManager.cargos[0].GetComponent<Cargo>().safeZones[0].GetComponent<SafeZone>().ClearHighlighted();
			CGame.gameManager.radar.HighLight(CGame.gameManager.cargos[0].transform, false);
			
			CGame.gameManager.cargos.Remove(o);
			
			o.GetComponent<Cargo>().safeZones[0].SetActive(false);
			// Whatever cargo is now at the front becomes the active one, together with its first
			// safe zone.
			if (CGame.gameManager.cargos.Count > 0)
			{
				CGame.gameManager.cargos[0].SetActive(true);
				CGame.gameManager.cargos[0].GetComponent<Cargo>().safeZones[0].SetActive(true);
			}
		}
	}
}
