/*
 * Drives one helicopter-mounted gun. A trigger sphere sized to fireDistance collects enemy
 * transforms, and each Update prunes them, sorts them nearest-first and picks the nearest one with
 * no layer-9 obstacle in the way. Update then turns the aim transform toward that target and, with
 * autofire on, calls Shoot. Shoot enables the first pooled child under ammoBox, plays the weapon
 * sound, flashes the muzzle through the Muzzle coroutine and decrements both CurrentAmmo and the
 * helicopter's per-type count. heli must be assigned before LoadWeapon, SaveAmmos or an attacking
 * Update runs, since each dereferences it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;		// Better adding and erasing objects

public class HeliWeapon : MonoBehaviour 
{
	public WeaponInfo.eType Type;

	[Space(4)]

	public GameObject	ammo;						// Gameobject to clone
	public Transform 	ammoBox;					// folder where the ammo spawns belongs to
	/// <summary>
	/// In the inspector this is shots per second; Start replaces it with seconds between shots,
	/// e.g. 10 becomes 0.1.
	/// </summary>
	public float		rateOfFire;
	/// <summary>
	/// Start copies this into the SphereCollider radius, so it sets how far away a target can be
	/// picked up.
	/// </summary>
	public float		fireDistance;
	/// <summary>
	/// Maximum random tilt in degrees, drawn separately for x and y of each projectile, e.g. 3
	/// gives each axis a value in -3..3.
	/// </summary>
	public float		fireCone;					// How spread the bullets

	[Space(4)]

	public Transform	otherTransform;
	public Transform 	target;						// Here we will bring the closes target
	public Transform 	muzzleMesh;
	public bool 		attacking;					// Currently attacking a target

	private Transform 	tr;
	private GameObject 	gO;
	/// <summary>
	/// Time of the last shot; a new shot is allowed once Time.time passes timer + rateOfFire.
	/// </summary>
	private float		timer;						// when will be ready for the next shot
	private float 		rotSpeed;
	/// <summary>
	/// While true, the next Shoot call only arms a 0.1 s delay instead of firing; set again
	/// whenever a new attack begins.
	/// </summary>
	private bool 		firstShot;
	/// <summary>
	/// Set by that arming call so the first real shot restarts the looping gun sound.
	/// </summary>
	private bool 		secondShot;
	/// <summary>
	/// Filled and emptied by the trigger callbacks and RemoveTarget, then pruned of inactive
	/// objects and sorted at the top of each Update.
	/// </summary>
	private List<Transform> availableTargets = new List<Transform>();	// Targets by the weapon's sphere collider
	private float projectileSpeed = 5.0f;		// Used with the grenade

	[System.NonSerialized]
	public Vector3		originalRotation = new Vector3();

	// Info, ammo, etc..
	[HideInInspector]
	public WeaponInfo 	Info;
	public int 			MaxAmmo { get; set;}

	public int 			CurrentAmmo { get; set;}
	[System.NonSerialized]
	public WeaponCard.eWeaponSlot slot;

	public ParticleSystem ShellCasingParticle;
	public float ParticleEmissionSpeed;
	
	private FMOD.Studio.EventInstance audio_shoot;
	private FMOD.Studio.ParameterInstance audio_shoot_distance;
	private FMOD.Studio.ParameterInstance audio_shoot_reverb;

	[System.NonSerialized]
	public Helicopter heli;

	private float cameraDistance;
	private Ray ray;
	private bool defaultanglesetup = false;
	/// <summary>
	/// Snapshot written by SaveAmmos and restored by ResetWeapon; both stay 0 until SaveAmmos is
	/// first called.
	/// </summary>
	private int ammoHadAtLastReset;
	private int all_ammo; 
	private bool shoot_paused = false;

	private void Awake()
    {
		// Awake runs before Start, so Info is ready for LoadWeapon.
		Info = GameSettings.GetWeaponInfo(Type);
	}

	private void Start () 
	{
		if (ShellCasingParticle != null)
		{
			ShellCasingParticle.emissionRate = 0; // stop
		}

		SphereCollider hitSphere = gameObject.GetComponent<SphereCollider>();
		if (hitSphere != null)
		{
			hitSphere.radius = fireDistance;
		}
		
		

		tr 			= otherTransform != null ? otherTransform : this.transform;

		gO 			= gameObject;
		// With the timer set one interval ahead, the first firing check needs two intervals to
		// pass, e.g. 0.2 s at 10 shots per second.
		rateOfFire 	= 1 / rateOfFire;
		timer 		= Time.time + rateOfFire;
		firstShot	= true;
		muzzleMesh.GetComponent<Renderer>().enabled = false;

		// Start-up rotation of the aim transform; a Cargo helicopter overrides it to zero below.
		tr.localEulerAngles = new Vector3 (0, 180, 180);	// clear predefined offsets

		InitVoices();

		StopAudioShoot();
		
		if (heli != null && heli.Purpose == HelicopterInfo.ePurpose.Cargo)
			tr.localEulerAngles = Vector3.zero;
	}

	public void SaveAmmos()
	{
		ammoHadAtLastReset = CurrentAmmo;
		all_ammo = heli.ammo[Type];
	}

	public void ResetWeapon()
	{
		// Restores both counters to what SaveAmmos captured and drops every tracked target, so
		// acquisition restarts from an empty list.
		CurrentAmmo = ammoHadAtLastReset;
		heli.ammo[Type] = all_ammo;

		availableTargets.Clear();
		target = null; 
	}

	public void LoadWeapon()
	{
		// Truncates toward zero: Ammo 100 with ExtraAmmo 1.25 gives 125, and 1.255 also gives 125.
		// Only this weapon's count is filled; heli.ammo[Type] is left as it is.
		MaxAmmo = (int)(Info.Ammo * heli.ExtraAmmo); 
		CurrentAmmo = MaxAmmo;
	}

	public void UnloadWeapon() 
	{
		CurrentAmmo = 0;
		heli.ammo [Type] = 0;
	}

	private void Update () 
	{


		// remove inactive targets (first, because list is updated from events)
		for (int i = 0; i < availableTargets.Count; i++)
		{
			if (!availableTargets[i].gameObject.activeInHierarchy)
			{
				availableTargets.RemoveAt(i);
				// Stepping i back keeps the element that slid into slot i from being skipped.
				--i;
			}
		}

		// sort available targets by distance
		if (availableTargets.Count > 0)
		{
			var pos = this.transform.position;
			availableTargets.Sort((Transform t1, Transform t2) => {
				return Vector3.Distance (t1.position, pos).CompareTo (Vector3.Distance (t2.position, pos));
			});
			
			// A fresh attack re-arms firstShot, so the first Shoot call of each engagement only
			// sets up the delay.
			if (!attacking) firstShot = true;
			attacking = true;
		}
		else
		{
			if (attacking)
			{
				StopAudioShoot();				
			}
			attacking = false;
			
		}

		// Depending on the outcome of this function the ammunition is released
		if (attacking && CGame.gameManager.State != GameManager.eState.failed && CGame.gameManager.State != GameManager.eState.success)
		{
			{
				// The clamp lifts the idle value of 4 straight to 10; it then grows by one per
				// second of attacking up to 20, so the Slerp turns faster the longer an attack
				// lasts.
				rotSpeed += Time.deltaTime; 
				rotSpeed = Mathf.Clamp(rotSpeed, 10, 20);

				bool targetIsRightOne = false;
// Targets are re-chosen, and Shoot called, only in frames where the fire interval has elapsed;
// otherwise targetIsRightOne stays false and the gun just keeps turning.
if (Time.time > timer + rateOfFire)
				{
					for (int i = 0; i < availableTargets.Count; i++)
					{
						ray = new Ray( transform.position, availableTargets[i].transform.position - transform.position); 
						// The ray tests only layer 9 and stops 0.5 units short of the target, e.g.
						// 9.5 units for a target 10 away; a hit means the line is blocked, so the
						// next nearest target is tried.
						bool blocked = Physics.Raycast (ray, Mathf.Max(Vector3.Distance (availableTargets[i].transform.position, transform.position) - 0.5f, 0), (1 << 9)); 
						if (blocked)
						{
							continue;
						}
						else
						{
							target = availableTargets[i];
							targetIsRightOne = true;
							break;
						}
					}
				}

				
				// The global player helicopter's purpose, not heli's, chooses between this branch
				// and the cargo branch below.
				if (heli.ammo[Type] > 0 && CGame.gameManager.helicopter.Purpose != HelicopterInfo.ePurpose.Cargo) 
				{
					// target can be left over from an earlier frame; Contains confirms it is still
					// tracked.
					if (target != null && availableTargets.Contains(target))
					{
						bool vertical_is_good = false;
						tr.rotation = Quaternion.Slerp(tr.rotation, Quaternion.LookRotation(target.position - tr.position, -Vector3.up), Time.deltaTime * rotSpeed);
						vertical_is_good = true;

						// Keeps pitch between -40 and 80 degrees through ClampAngle, which handles
						// the 0..360 range of Euler angles.
						tr.localEulerAngles = new Vector3(ClampAngle(tr.localEulerAngles.x, -40, 80), tr.localEulerAngles.y, tr.localEulerAngles.z);
										
						if (targetIsRightOne && vertical_is_good && User.autofire) 
						{
							Shoot();
						}
					}
					
				}
				else if (heli.ammo[Type] == 0)
				{
					StopAudioShoot();
					// IsPlayingOutOfAmmo keeps the warning from restarting while it is still
					// playing.
					if (!(SoundManager.Instance.IsPlayingOutOfAmmo()) && User.autofire)
					{
						SoundManager.Instance.PlayOutOfAmmo();
					}
				}

				if (CGame.gameManager.helicopter.Purpose == HelicopterInfo.ePurpose.Cargo)
				{
					if (heli.ammo[Type] != 0) 
					{
						if (target != null && availableTargets.Contains(target))
						{
							bool vertical_is_good = false;
							
							tr.rotation = Quaternion.Slerp(tr.rotation, Quaternion.LookRotation(target.position - tr.position, -Vector3.up), Time.deltaTime * rotSpeed);
							vertical_is_good = true;
							
							tr.localEulerAngles = new Vector3(ClampAngle(tr.localEulerAngles.x, -40, 80), tr.localEulerAngles.y, tr.localEulerAngles.z);
							
							if (targetIsRightOne && vertical_is_good && User.autofire) 
							{
								Shoot();
							}
						}
						
					}
					else if (!(SoundManager.Instance.IsPlayingOutOfAmmo()) && User.autofire)
					{
						SoundManager.Instance.PlayOutOfAmmo();
					}
				}
			}
		}
		else 
		{
			// Update raises this to at least 10 once attacking resumes.
			rotSpeed = 4;
			// Rocket, gunpod and TOW types return to a zero local rotation, which a Slerp factor
			// of 1.0 reaches in one frame; every other type snaps to originalRotation.
			if (Type != WeaponInfo.eType.Rocket && Type != WeaponInfo.eType.Gunpod && Type != WeaponInfo.eType.GunpodGatling && Type != WeaponInfo.eType.TOW)
            {
				tr.localEulerAngles = originalRotation;
			}
            else
            {
				tr.localEulerAngles = Vector3.Slerp(tr.localEulerAngles, new Vector3(0, 0, 0), 1.0f);
			}
			
		}
		
		// VOICE
		if (User.IsSoundEnabled)
		{
			// The event instance follows the sound setting each frame: created when sound is on,
			// released when it is off.
			if (audio_shoot == null)
			{
				InitVoices();
			}
		}
		else
		{
			if (audio_shoot != null)
			{
				DestroyVoices();
			}
		}

		if (audio_shoot != null)
		{
			audio_shoot.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(this.gameObject));
		}

		if (audio_shoot_distance != null)
		{
			cameraDistance = Vector3.Distance(tr.position, CGame.mainCamera.transform.position);
			// Camera distance in world units, clamped to 0..20.
			audio_shoot_distance.setValue(Mathf.Clamp(cameraDistance, 0, 20));
		}

		if (audio_shoot != null)
		{
			bool paused = true;
			audio_shoot.getPaused(out paused);
			// Keeps the gun loop paused for as long as a pause popup is shown.
			if (CGame.popupLayer.HasPauseGUI())
			{
				if (!paused) audio_shoot.setPaused(true);
			}
			else
			{
				if (paused) audio_shoot.setPaused(false);
			}
		}
	}



	private void OnTriggerEnter(Collider other)
	{
		// Enemies and convoys count only in a cave listed for the player's helicopter, multi-stage
		// tanks only with every stage beaten; cages and enemy weapons count wherever they are.
		if (other.gameObject.tag == "Tank" || other.gameObject.tag == "Jeep" || other.gameObject.tag == "Convoy" || other.gameObject.tag == "Cage" || other.gameObject.tag == "EnemyHeli")
		{
			var enemy = other.gameObject.GetComponent<EnemyController>();
			if (enemy)
			{
				if ((enemy as MultiTankController))
				{
					if (CGame.gameManager.helicopter.caveIDs.Contains(enemy.caveID) && (enemy as MultiTankController).AllStagesBeaten())
					{
						availableTargets.Add(other.transform);
					}				
				}
				else
				{
					if (CGame.gameManager.helicopter.caveIDs.Contains(enemy.caveID))
					{
						availableTargets.Add(other.transform);
					}
				}
			}
			else 
			{
				var convoy = other.GetComponent<JeepConvoy>();
				// Objects with one of these tags but no EnemyController, JeepConvoy or Cage are
				// never added.
				if (convoy ? CGame.gameManager.helicopter.caveIDs.Contains(convoy.caveID) : other.GetComponent<Cage>() != null)
				{
					availableTargets.Add(other.transform);
				}
			}

		}
		else if (other.gameObject.tag == "EnemyWeapon")
		{
			availableTargets.Add(other.transform);
		}

	}
	
	private void OnTriggerExit(Collider other)
	{	
		if (other.gameObject.tag == "Tank" || other.gameObject.tag == "Jeep" || other.gameObject.tag == "Convoy" || other.gameObject.tag == "Cage" || other.gameObject.tag == "EnemyWeapon" || other.gameObject.tag == "EnemyHeli")
		{
			// List.Remove drops only the first matching entry.
			availableTargets.Remove(other.transform);
		}
	}

	public void RemoveTarget(Transform t)
	{
		availableTargets.Remove(t);
	}
	

	void Shoot () 
	{
		var ammoCount = ammoBox.childCount;
		
		// With no pooled children left in ammoBox, nothing is fired and no ammo is counted.
		if (ammoCount > 0)
		{
			if (firstShot)
			{ 
				firstShot = false;
				// Arming call: no projectile, and the next shot is pushed to 0.1 s plus one fire
				// interval from now.
				timer = Time.time + 0.1f;
				secondShot = true;
				return; 
			}

			// SOUND


			if (Type == WeaponInfo.eType.TOW)
			{
				SoundManager.Instance.PlayOneShot(SoundManager.eSoundType.MissileLaunch, tr.position);
			}
			else if (Type == WeaponInfo.eType.Rocket)
			{
				SoundManager.Instance.PlayOneShot(SoundManager.eSoundType.Rocket_Shoot, tr.position);
			}			
			else if (Type == WeaponInfo.eType.GrenadeLauncherDoorMounted || Type == WeaponInfo.eType.GrenadeLauncherNose)
			{
				SoundManager.Instance.PlayOneShot(SoundManager.eSoundType.GrenadeLaunch, tr.position);
			}
			else if (secondShot)
			{
				secondShot = false;
				// start machinegun
				if (attacking && audio_shoot != null)
				{
					// Stopping first makes start() play the loop from its beginning.
					StopAudioShoot();
					if (User.IsSoundEnabled)
					{
						audio_shoot.start();
					}
				}
			}
			
			// SHOOT
			ammo = ammoBox.GetChild (0).gameObject;
			ammo.transform.localEulerAngles = new Vector3(Random.Range(-fireCone, fireCone), Random.Range(-fireCone, fireCone), 0);
			ammo.SetActive(true);
				
			
			if (Type == WeaponInfo.eType.TOW) {
				ammo.GetComponent<Ammo> ().SetTarget (target);
			}
			
			timer = Time.time;
			// Started by name so OnDisable can stop it with StopCoroutine("Muzzle").
			StartCoroutine("Muzzle");
			
			heli.ammo[Type] --;
			CurrentAmmo--; 
		}
	}
	
	IEnumerator Muzzle () 
	{
		// A random roll of 0 to 90 degrees varies the flash; flash and shell casings run for 0.05
		// s.
		muzzleMesh.localEulerAngles = new Vector3(muzzleMesh.localEulerAngles.x, muzzleMesh.localEulerAngles.y, Random.Range(0, 90)); 
		muzzleMesh.GetComponent<Renderer>().enabled = true;
		if (ShellCasingParticle != null)
		{
			ShellCasingParticle.emissionRate = ParticleEmissionSpeed;
		}
		yield return new WaitForSeconds(0.05f);
		muzzleMesh.GetComponent<Renderer>().enabled = false;
		if (ShellCasingParticle != null)
		{
			ShellCasingParticle.emissionRate = 0;  // stop
		}
	}


	/// <summary>
	/// Euler angles arrive in 0..360, so values near 0 are shifted to -180..180 before clamping and
	/// wrapped back after. With -40..80: 350 becomes -10 and returns 350; 300 becomes -60, clamps
	/// to -40 and returns 320; 100 is outside the shifted region and clamps to 80.
	/// </summary>
	private float ClampAngle (float angle, float min, float max) 
	{
		if (angle < 90 || angle > 270) 
		{				// if angle in the critic region...
			if (angle > 180) angle -= 360;								// convert all values to -180..180
			if (max > 180) max -= 360;
			if (min > 180) min -= 360;
		}		
		angle = Mathf.Clamp(angle, min, max);
		if (angle < 0) angle += 360;  // if angle negative, convert to 0..360
		return angle;
	}

	public void KillConfirm()
	{
		// If targets remain in the list, Update sets attacking again next frame, starting with the
		// firstShot delay.
		attacking = false;
		target = null;
		firstShot = true;
		
		StopAudioShoot();
		CGame.cameraManager.ResetTarget();
	}

	public void StopAudioShoot()
	{
		if (audio_shoot != null)
		{
			audio_shoot.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
		}
	}

	private void OnDisable()
	{
		// Releases the event instance; after re-enabling, Update creates a new one if sound is on.
		DestroyVoices();
		
		StopCoroutine("Muzzle");
		if (ShellCasingParticle != null)
		{
			ShellCasingParticle.emissionRate = 0;  // stop
		}
		muzzleMesh.GetComponent<Renderer>().enabled = false;		
	}

	public void UpdateShootReverb()
	{
		// Reverb is 1 in a cave, and 0 elsewhere or when no game manager exists.
		if (audio_shoot_reverb != null) audio_shoot_reverb.setValue(CGame.gameManager != null && CGame.gameManager.isInCave ? 1 : 0);
	}
	
	void InitVoices()
	{
		// Picks the FMOD event for this weapon type; None and unlisted types only log, leaving
		// audio_shoot unchanged.
		switch (Type)
		{
			case WeaponInfo.eType.M60:
			case WeaponInfo.eType.M60DoorMounted:
			case WeaponInfo.eType.MinimiDoorMounted:
			case WeaponInfo.eType.Gunpod:
				audio_shoot = SoundManager.Instance.GetEvent(SoundManager.eSoundType.M60_Shoot);
				break;

			case WeaponInfo.eType.Minigun:
			case WeaponInfo.eType.MinigunDoorMounted:
			case WeaponInfo.eType.GunpodGatling:
				audio_shoot = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Minigun_Shoot);
				break;

			case WeaponInfo.eType.TOW:
				audio_shoot = SoundManager.Instance.GetEvent(SoundManager.eSoundType.MissileLaunch);
				break;

			case WeaponInfo.eType.Rocket:
				audio_shoot = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Rocket_Shoot);
				break;

			case WeaponInfo.eType.GrenadeLauncherNose:
			case WeaponInfo.eType.GrenadeLauncherDoorMounted:
				audio_shoot = SoundManager.Instance.GetEvent(SoundManager.eSoundType.GrenadeLaunch);
				break;

			case WeaponInfo.eType.None: 	
			default: 											Logger.Log ("FALSE SOUND SETUP"); break;
		}

		if (audio_shoot != null)
		{
			// Parameter handles are looked up only when an event was obtained.
			audio_shoot.getParameter("Distance", out audio_shoot_distance);
			audio_shoot.getParameter("Reverb", out audio_shoot_reverb);
			UpdateShootReverb();
		}
	}

	void DestroyVoices()
	{
		if (audio_shoot != null)
		{
			StopAudioShoot();
			audio_shoot.release();
			// Nulling lets Update recreate the instance through InitVoices.
			audio_shoot = null;
		}
	}


	// Used with Grenade Launcher
	// Get angle for ballistic projectiles based on speed
	float Grenade()
	{
		// Target position
		Vector3 targetPosition = target.transform.position;
		// Launch angle for a projectile at projectileSpeed: y is the height difference and x the
		// horizontal distance once both heights are zeroed. target must be non-null.
		Vector3 turretBase = tr.position;

		float y = targetPosition.y - turretBase.y;
		targetPosition.y = turretBase.y = 0;

		float x = (targetPosition - turretBase).magnitude;

		float v_squared = projectileSpeed * projectileSpeed;
		float gravity = Physics.gravity.y;

		// Discriminant of the ballistic angle formula, with gravity normally negative. At speed 5
		// with x = 3 and y = 0: 625 − 9.81·(9.81·9) ≈ 625 − 866 < 0, so the target is out of reach
		// and 0 is returned.
		float underRoot = (v_squared * v_squared) - gravity * (gravity * (x * x) + 2 * y * v_squared);

		// No solution
		if (underRoot < 0f)
		{
			Logger.Log("No Solution");
			return 0.0f;
		}

		float root = Mathf.Sqrt(underRoot);
		
		float angle1 = Mathf.Atan((v_squared + root) / (gravity * x));
		float angle2 = Mathf.Atan((v_squared - root) / (gravity * x));

		// Returns the angle from the plus root, in degrees.
		return angle1 * Mathf.Rad2Deg;
	}
}
