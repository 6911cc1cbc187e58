/*
 * Runs a trigger volume whose job is picked by awakeType. For Soldiers, a soldier entering is sent
 * toward the helicopter and sent back when it leaves, and a flare entering is fired. For
 * CameraTarget, the camera manager follows colliders that stay inside and resets when one leaves.
 * For Enemies, tanks, enemy helicopters, jeeps and convoys that stay inside are aimed at
 * awakeObject and told to attack, and on exit their targets are cleared and the attack is stopped.
 * The enemy logic sits in OnTriggerStay, so it runs again on every physics step while the collider
 * remains inside.
 */
using UnityEngine;

public class AwakeTrigger : MonoBehaviour
{
	public enum tType
	{
		Soldiers,
		Enemies,
		CameraTarget
	}
	/// <summary>
	/// Only the branches that match this value run in the three trigger callbacks.
	/// </summary>
	public tType awakeType;
	/// <summary>
	/// Every Enemies branch reads this object's transform without a null check, both to measure
	/// distance and to aim.
	/// </summary>
	public GameObject awakeObject;
	/// <summary>
	/// Distance the vehicle tries to keep from awakeObject. See the SetGo clamp below.
	/// </summary>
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
				s.GoToHeli(true);
			}
			else if (other.gameObject.tag == "Flare")
			{
				SoldierFlare flare = other.GetComponent<SoldierFlare>();
				flare.Shoot ();
			}
		}
	}
	
	void OnTriggerStay (Collider other)
	{
		// Flares, saved objects and slots never take the camera. Any other collider staying inside
		// is made the target on every stay call.
		if (awakeType == tType.CameraTarget && !other.CompareTag("Flare") && !other.CompareTag("Saved") && !other.CompareTag("slot"))
		{
			CGame.cameraManager.SetTarget(other.transform);
		}
		
		if (awakeType == tType.Enemies && other.gameObject.tag == "Tank")
		{
			//Awake enemy
			TankController tank = other.GetComponent<TankController>();
			if (tank)
			{
				// The same d is passed to both SetTarget and SetShootTarget.
				float d = Vector3.Distance(tank.transform.position, awakeObject.transform.position);
				// A free vehicle whose SetTarget accepts gets aimed, attacks and moves. A vehicle
				// on a waypoint route only gets a shoot target and an attack, and keeps its route.
				// A free vehicle that refuses gets nothing.
				if(!tank.IsGoingWaypoint() && tank.SetTarget(awakeObject, d))
				{
					tank.SetShootTarget(awakeObject, d);
					StartCoroutine(tank.AttackHeli(true));
					// go is d minus keepDistance, limited to the range -1 to 1. With keepDistance
					// 10: d 12 gives 1, d 10 gives 0 and d 9.5 gives -0.5.
					tank.SetGo(Mathf.Clamp((d - keepDistance), -1, 1));
				}
				else
				{
					if (tank.IsGoingWaypoint()){
						tank.SetShootTarget(awakeObject, d);
						StartCoroutine(tank.AttackHeli(true));
					}
				}
			}
		}
		else if (awakeType == tType.Enemies && other.gameObject.tag == "EnemyHeli")
		{
			//Awake enemy
			HelicopterController heli = other.GetComponent<HelicopterController>();
			if (heli)
			{
				float d = Vector3.Distance(heli.transform.position, awakeObject.transform.position);
				// Helicopters follow the same accept, aim, attack and move pattern as tanks.
				if(!heli.IsGoingWaypoint() && heli.SetTarget(awakeObject, d))
				{
					heli.SetShootTarget(awakeObject, d);
					StartCoroutine(heli.AttackHeli(true));
					heli.SetGo(Mathf.Clamp((d - keepDistance), -1, 1));
				}
				else
				{
					if (heli.IsGoingWaypoint())
					{
						heli.SetShootTarget(awakeObject, d);
						StartCoroutine(heli.AttackHeli(true));
					}
				}
				
			}
		}
		
		else if (awakeType == tType.Enemies && other.gameObject.tag == "Jeep")
		{
			//Awake enemy
			JeepController jeep = other.GetComponent<JeepController>();
			if (jeep)
			{
				float d = Vector3.Distance(jeep.transform.position, awakeObject.transform.position);
				if(!jeep.IsGoingWaypoint() && jeep.SetTarget(awakeObject, d))
				{
					jeep.SetShootTarget(awakeObject, d);
					StartCoroutine(jeep.AttackHeli(true));
					jeep.SetGo(Mathf.Clamp((d - keepDistance), -1, 1));
				}
				else
				{
					if (jeep.IsGoingWaypoint()){
						jeep.SetShootTarget(awakeObject, d);
						StartCoroutine(jeep.AttackHeli(true));
					}
				}
			}
		}
		else if (awakeType == tType.Enemies && other.gameObject.tag == "Convoy")
		{
			JeepConvoy convoy = other.GetComponent<JeepConvoy>();
			if (convoy)
			{
				// Convoys only start or stop their attack. They get no target and no go value.
				StartCoroutine(convoy.AttackHeli(true));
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
			TankController tank = other.GetComponent<TankController>();
			
			// Leaving clears the shoot target, stops the attack, then clears the movement target.
			// float.MaxValue is passed as the distance.
			tank.SetShootTarget(null, float.MaxValue);
			StartCoroutine(tank.AttackHeli(false));
			tank.SetTarget(null, float.MaxValue);
		}
		else if (awakeType == tType.Enemies && other.gameObject.tag == "EnemyHeli")
		{
			HelicopterController heli = other.GetComponent<HelicopterController>();
			
			heli.SetShootTarget(null, float.MaxValue);
			StartCoroutine(heli.AttackHeli(false));
			heli.SetTarget(null, float.MaxValue);
		}
		else if (awakeType == tType.Enemies && other.gameObject.tag == "Jeep")
		{
			JeepController jeep = other.GetComponent<JeepController>();
			
			jeep.SetShootTarget(null, float.MaxValue);
			StartCoroutine(jeep.AttackHeli(false));
			jeep.SetTarget(null, float.MaxValue);
		}
		else if (awakeType == tType.Enemies && other.gameObject.tag == "Convoy")
		{
			JeepConvoy convoy = other.GetComponent<JeepConvoy>();
			if (convoy)
			{
				StartCoroutine(convoy.AttackHeli(false));
			}
		}
		
		// This is a separate if, but awakeType holds one value, so only one section acts.
		// ResetTarget runs for every collider that leaves, including ones that were never the
		// target.
		if (awakeType == tType.CameraTarget){
			CGame.cameraManager.ResetTarget();
		}
	}
}
