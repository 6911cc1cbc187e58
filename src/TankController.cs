/*
 * Controls an enemy tank. While not stationary and not killed, it turns toward its target on the
 * ground plane and speeds up when go is nonzero, the helicopter is alive and there is a target;
 * otherwise it slows down. It moves itself unless it belongs to a convoy. When its life is gone or
 * it tips over, it switches to its destroyed model, spawns two enemy soldiers unless tagged
 * Player, explodes, and notifies the helicopter's weapons, the radar and the game manager. The
 * FMOD movement sound follows the sound setting. SetShootTarget passes the target to the rocket
 * shooter and starts or stops AttackHeli.
 */
using UnityEngine;
using System.Collections;

public class TankController : EnemyController
{
	public wheel wheelControl;
	public RocketShooter rocketShooter;
	public wheel cPControl;
	public float speed;

	/// <summary>
	/// These frame indices advance by one each time frameC passes 0.3 or frameCp passes 0.15.
	/// </summary>
	int wIdx, cpIdx;
	float frameC, frameCp;
	float cpOffset;
	Vector3 mPos, tPos;
	Quaternion nR;
	protected bool attackStarted;
	FMOD.Studio.EventInstance audio_movement;
	FMOD.Studio.ParameterInstance audio_movement_distance;
	public int coinNum = 3;

	[System.Serializable]
	public class wheel
	{
		public Material[] frameMaterial;
		public int materialID;
	}
	
	protected override void Awake ()
	{
		base.Awake ();

	}
	
	protected override void Start()
	{
		// Coins are created at the destroyed model's transform before base Start runs.
		GameManager.CreateCoins(coinNum, destroyed.transform);
		base.Start();
		tr = transform;
		InitVoices();
	}
	
	protected override void Update ()
	{
		base.Update();
		goForward = false;
		
		if (!isKilled)
		{				
			if (!stationary)
			{
				if (go != 0 && CGame.gameManager.isHeliAlive && target)
				{
					tPos = new Vector3(target.transform.position.x, 0, target.transform.position.z);
					mPos = new Vector3(tr.position.x, 0, tr.position.z);
					nR  = Quaternion.LookRotation(tPos - mPos);
					// Using Time.deltaTime as the Slerp fraction turns the tank gradually over
					// several frames.
					tr.rotation = Quaternion.Slerp(tr.rotation, nR, Time.deltaTime);
					// Speed gains 1 per second and loses 2 per second, limited to the range 0 to
					// 2. Starting from 0 it reaches 2 in 2 seconds, and from 2 it stops in 1
					// second.
					speed += Time.deltaTime;
					actualSpeed = speed;
				}
				else
				{
					speed -= Time.deltaTime * 2;
					actualSpeed = speed;
				}
				actualSpeed = speed = Mathf.Clamp (speed, 0, 2);
				
				if (myConvoj)
				{
					// In a convoy the tank only raises goForward, which is cleared at the start of
					// each Update.
					goForward = go != 0;
				}
				else
				{
					tr.Translate (Vector3.forward * Time.deltaTime * speed * go);
				}
				
				// At speed 2, frameC passes 0.3 after 0.15 s, and cpIdx advances twice as often.
				frameC += Time.deltaTime * speed;
				frameCp += Time.deltaTime * speed;
				if (frameC > 0.3f)
				{
					wIdx ++;
					frameC = 0;
				}
				if (frameCp > 0.15f)
				{
					cpIdx ++;
					frameCp = 0;
				}
			}



			if (!isKilled) {
				if (User.IsSoundEnabled) {
					if (audio_movement == null) {
						InitVoices ();
					}
				} else if (audio_movement != null) {
					DestroyVoices ();
				}
			}
				
			
			// A dot product below 0.1 means the tank is tilted more than about 84 degrees from
			// upright.
			if (life <= 0 || Vector3.Dot(tr.up, Vector3.up) < 0.1f)
			{
				KillTank();
			}

			// The 3D sound position is refreshed only when the tank has moved since the last
			// frame.
			if (audio_movement != null && transform.position != lastpos) {
				FMOD.ATTRIBUTES_3D att = FMODUnity.RuntimeUtils.To3DAttributes(gameObject);
				audio_movement.set3DAttributes(att);
			}

			if (audio_movement_distance != null) {
				// The distance to the camera is limited to the range 0 to 20.
				audio_movement_distance.setValue (Mathf.Clamp (Vector3.Distance(tr.position, CGame.mainCamera.position), 0, 20));
			}

		}

		lastpos = transform.position;
	}
	
	public override IEnumerator AttackHeli (bool attack)
	{
		// Tanks more than 15 units from z = 0 react half a second later.
		if (Mathf.Abs(transform.position.z) > 15.0f)
		{
			yield return new WaitForSeconds(0.5f);
		}
		
		if (attack)
		{
			if (!attackStarted)
			{
				if (rocketShooter != null) rocketShooter.Activate(true);
				attackStarted = true;
			}
		}
		else
		{
			attackStarted = false;
			if (rocketShooter != null) rocketShooter.Activate(false);
			// A tank in a convoy keeps its go value. The 5-second wait at the end delays nothing,
			// because no code follows it.
			go = myConvoj ? go : 0;
			yield return new WaitForSeconds(5);
		}
	}
	
	void OnDisable()
	{
		CGame.cameraManager.RemoveEnemy(transform);
		DestroyVoices();
	}
	
	/// <summary>
	/// isKilled ensures this runs only once. Deactivating the tank later fires OnDisable, which
	/// removes it as a camera enemy and stops its sound.
	/// </summary>
	protected virtual void KillTank()
	{
		if (!isKilled)
		{
			Logger.Log(gameObject.name + " killed!");
			alive.SetActive(false);
			destroyed.transform.parent = null;
			destroyed.SetActive(true);
			isKilled = true;

			DestroyVoices();
			
			if(gameObject.tag != "Player")
			{
				Vietcong newEnemy = Instantiate(Storage.Instance.p_enemy_soldier);
				newEnemy.transform.position = destroyed.transform.position + new Vector3(Random.Range(-1.0f, 1.0f), 0.0f, Random.Range (-1.0f,1.0f));
				newEnemy = Instantiate(Storage.Instance.p_enemy_soldier);
				newEnemy.transform.position = destroyed.transform.position + new Vector3(Random.Range(-1.0f, 1.0f), 0.0f, Random.Range (-1.0f,1.0f));
			}
			else {
				Logger.Log("SPAWN FRIENDLIES");
			}

			SoundManager.Instance.PlayExplosion (tr, 35.0f);

			target = null;
			if (rocketShooter != null)
			{
				rocketShooter.SetTarget(null);
				rocketShooter.Activate(false);
			}
			SetShootTarget(null, float.MaxValue);
			for (int i = 0; i < CGame.gameManager.mainWeapons.Count; i ++)
				if (CGame.gameManager.mainWeapons[i].target == tr) CGame.gameManager.mainWeapons[i].KillConfirm();
			for (int i = 0; i < CGame.gameManager.wingInnerWeapons.Count; i ++)
				if (CGame.gameManager.wingInnerWeapons[i].target == tr) CGame.gameManager.wingInnerWeapons[i].KillConfirm();
			for (int i = 0; i < CGame.gameManager.wingMiddleWeapons.Count; i ++)
				if (CGame.gameManager.wingMiddleWeapons[i].target == tr) CGame.gameManager.wingMiddleWeapons[i].KillConfirm();
			for (int i = 0; i < CGame.gameManager.wingOuterWeapons.Count; i ++)
				if (CGame.gameManager.wingOuterWeapons[i].target == tr) CGame.gameManager.wingOuterWeapons[i].KillConfirm();
			
			gameObject.SetActive (false);
			CGame.gameManager.radar.Remove(gameObject.transform);
			CGame.gameManager.EnemyDestroyed(this);


			PluginManager.social.ReportAchievement (eAchievement.Desrtoy50OfEveryEnemy, 1);
		}
	}

	private void InitVoices() {
		audio_movement = SoundManager.Instance.GetEvent (SoundManager.eSoundType.Vehicle_Movement_03);
		if (audio_movement != null) {
			audio_movement.start ();
            audio_movement.getParameter("Distance", out audio_movement_distance);
		}
	}

	private void DestroyVoices() {
		// Stop and release are done together, and the handle is cleared so Update can recreate it.
		if (audio_movement != null) {
			audio_movement.stop (FMOD.Studio.STOP_MODE.IMMEDIATE);
			audio_movement.release ();
			audio_movement = null;
			audio_movement_distance = null;
		}
	}
	
	/// <summary>
	/// This only forwards to the base result.
	/// </summary>
	public override bool SetTarget (GameObject target, float d, GameObject shootTarget = null)
	{
		if (base.SetTarget (target, d, shootTarget))
		{
			return true;
		}
		return false;
	}
	
	
	
	public override bool SetShootTarget (GameObject target, float d)
	{
		// For MultiTankController, only the base result is used, and the rocket shooter and attack
		// coroutine are skipped.
		if (this as MultiTankController)
		{
			return base.SetShootTarget(target, d);
		}
		if (base.SetShootTarget (target, d))
		{
			// With no rocket shooter, the attack stops and false is returned even though the base
			// accepted the target.
			if (rocketShooter == null)
			{
				StartCoroutine(AttackHeli (false));
				return false;
			}
			rocketShooter.SetTarget(target);
			if (target == null)
			{
				StartCoroutine(AttackHeli (false));
			}
			else
			{
				StartCoroutine(AttackHeli (true));
			}
			return true;
		}
		return false;
	}

}
