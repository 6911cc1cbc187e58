using UnityEngine;

/// <summary>
/// Trigger zone whose behaviour depends on awakeType: calls soldiers, wakes enemies or steers the
/// camera.
/// </summary>
public class AwakeTrigger : MonoBehaviour
{
	public enum tType
	{
		Soldiers,
		Enemies,
		CameraTarget
	}
	public tType awakeType;
	public GameObject awakeObject;
	public float keepDistance;
	
	void Start ()
	{
	
	}
	
	void OnTriggerEnter (Collider other)
	{
		if (awakeType == tType.Soldiers)
		{
			if (other.gameObject.tag == "Soldier")
			{
				Soldier s = other.GetComponent<Soldier>();
				// Assumes every object tagged "Soldier" carries a Soldier component.
				s.GoToHeli(true);
			}
			else if (other.gameObject.tag == "Flare")
			{
				SoldierFlare sF = other.GetComponent<SoldierFlare>();
				sF.Shoot ();
			}
		}
	}
	
	void OnTriggerStay (Collider other)
	{
		// Anything staying in the zone except flares, saved cargo and slots becomes the camera
		// target each physics step.
		if (awakeType == tType.CameraTarget && !other.CompareTag("Flare") && !other.CompareTag("Saved") && !other.CompareTag("slot"))
		{
			CGame.cameraManager.SetTarget(other.transform);
		}
		
		if (awakeType == tType.Enemies && other.gameObject.tag == "Tank")
		{
			//Awake enemy
			TankController tC = other.GetComponent<TankController>();
			if (tC)
			{
				float d = Vector3.Distance(tC.transform.position, awakeObject.transform.position);
				// A tank following waypoints keeps its route and only starts shooting; an idle one
				// also takes the target and is driven.
				if(!tC.IsGoingWaypoint() && tC.SetTarget(awakeObject, d))
				{
					tC.SetShootTarget(awakeObject, d);
					StartCoroutine(tC.AttackHeli(true));
					// Drive value is distance beyond keepDistance clamped to -1..1: 3 units too
					// far gives 1, 0.5 too close gives -0.5, backing away.
					tC.SetGo(Mathf.Clamp((d - keepDistance), -1, 1));
				}
				else
				{
					if (tC.IsGoingWaypoint()){
						tC.SetShootTarget(awakeObject, d);
						StartCoroutine(tC.AttackHeli(true));
					}
				}
			}
		}
		else if (awakeType == tType.Enemies && other.gameObject.tag == "EnemyHeli")
		{
			//Awake enemy
			HelicopterController tC = other.GetComponent<HelicopterController>();
			if (tC)
			{
				float d = Vector3.Distance(tC.transform.position, awakeObject.transform.position);
				if(!tC.IsGoingWaypoint() && tC.SetTarget(awakeObject, d))
				{
					tC.SetShootTarget(awakeObject, d);
					StartCoroutine(tC.AttackHeli(true));
					tC.SetGo(Mathf.Clamp((d - keepDistance), -1, 1));
				}
				else
				{
					if (tC.IsGoingWaypoint())
					{
						tC.SetShootTarget(awakeObject, d);
						StartCoroutine(tC.AttackHeli(true));
					}
				}
				
			}
		}
		
		else if (awakeType == tType.Enemies && other.gameObject.tag == "Jeep")
		{
			//Awake enemy
			JeepController tC = other.GetComponent<JeepController>();
			if (tC)
			{
				float d = Vector3.Distance(tC.transform.position, awakeObject.transform.position);
				if(!tC.IsGoingWaypoint() && tC.SetTarget(awakeObject, d))
				{
					tC.SetShootTarget(awakeObject, d);
					StartCoroutine(tC.AttackHeli(true));
					tC.SetGo(Mathf.Clamp((d - keepDistance), -1, 1));
				}
				else
				{
					if (tC.IsGoingWaypoint()){
						tC.SetShootTarget(awakeObject, d);
						StartCoroutine(tC.AttackHeli(true));
					}
				}
			}
		}
		else if (awakeType == tType.Enemies && other.gameObject.tag == "Convoy")
		{
			JeepConvoy t = other.GetComponent<JeepConvoy>();
			if (t)
			{
				StartCoroutine(t.AttackHeli(true));
			}
		}
		
	}
	
	void OnTriggerExit (Collider other)
	{
		if (awakeType == tType.Soldiers)
		{
			if (other.gameObject.tag == "Soldier")
			{
				Soldier s = other.GetComponent<Soldier>();
				s.GoToHeli(false);
			}
		}
		else if (awakeType == tType.Enemies && other.gameObject.tag == "Tank")
		{
			TankController tC = other.GetComponent<TankController>();
			
			// Shoot target is cleared before the attack is stopped and the move target last;
			// components are assumed present for these tags.
			tC.SetShootTarget(null, float.MaxValue);
			StartCoroutine(tC.AttackHeli(false));
			tC.SetTarget(null, float.MaxValue);
		}
		else if (awakeType == tType.Enemies && other.gameObject.tag == "EnemyHeli")
		{
			HelicopterController tC = other.GetComponent<HelicopterController>();
			
			tC.SetShootTarget(null, float.MaxValue);
			StartCoroutine(tC.AttackHeli(false));
			tC.SetTarget(null, float.MaxValue);
		}
		else if (awakeType == tType.Enemies && other.gameObject.tag == "Jeep")
		{
			JeepController tC = other.GetComponent<JeepController>();
			
			tC.SetShootTarget(null, float.MaxValue);
			StartCoroutine(tC.AttackHeli(false));
			tC.SetTarget(null, float.MaxValue);
		}
		else if (awakeType == tType.Enemies && other.gameObject.tag == "Convoy")
		{
			JeepConvoy t = other.GetComponent<JeepConvoy>();
			if (t)
			{
				StartCoroutine(t.AttackHeli(false));
			}
		}
		
		if (awakeType == tType.CameraTarget){
			// The camera target is reset for any object leaving, including ones that were filtered
			// out on entry.
			CGame.cameraManager.ResetTarget();
		}
	}
}
