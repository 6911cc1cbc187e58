/*
 * Moves a projectile forward each frame, optionally steering toward a target, and retires it when
 * its life runs out or when it hits ground, the player or a vehicle. On a hit it may play an
 * explosion sound, damage the helicopter or a TargetObject, and spread falloff damage to nearby
 * tanks, jeeps, convoys and enemy weapons. Deactivate hides the projectile, waits for its trail
 * particle if it has one, then returns it to its Awake parent and local position and disables the
 * object, so OnEnable can reset it for another shot. The game manager is told on enable and on
 * deactivation, and enemy rockets carry an FMOD sound that follows them.
 */
using System.Collections;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class Ammo : MonoBehaviour
{
	public WeaponInfo.eType type;

	public float speed;

	public float life;

	public float damage;

	public bool rotate;

	public float areaDamageRadius;

	public HitEffect hitParticle;

	public ParticleSystem myParticle;

	private Transform tr;

	/// <summary>
	/// Parent captured in Awake; Deactivate reattaches the projectile here before disabling it.
	/// </summary>
	private Transform pTr;

	/// <summary>
	/// Time.time at the last enable; the projectile expires once life seconds have passed since
	/// then.
	/// </summary>
	private float startTime;

	/// <summary>
	/// Local position under pTr, restored by Deactivate so the next shot starts from the same spot.
	/// </summary>
	private Vector3 startPos;

	/// <summary>
	/// Cleared when Deactivate starts, which stops movement and the expiry check in Update.
	/// </summary>
	private bool isActive;

	private Renderer r;

	private Collider bc;

	private Collider bc2;

	private EventInstance audio_rocket_sound;

	private Vector3 defaultScale;

	/// <summary>
	/// Slerp factor per second: at 0.1, each frame turns 0.1 × deltaTime of the remaining angle
	/// toward the target.
	/// </summary>
	public float rotationSpeed = 0.1f;

	private Transform target;

	/// <summary>
	/// Computed once in Awake, so later changes to areaDamageRadius are not reflected here.
	/// </summary>
	private float sqrAreaDamageRadius;

	/// <summary>
	/// Handle for the GrenadeLauncherNose tilt, kept so a hit can stop it.
	/// </summary>
	private Coroutine rotation;

	private void Awake()
	{
		tr = base.transform;
		defaultScale = tr.localScale;
		pTr = tr.parent;
		r = GetComponent<Renderer>();
		bc = GetComponent<CapsuleCollider>();
		// Falls back to a BoxCollider; one of the two must exist, or the isTrigger line fails.
		if (bc == null)
		{
			bc = GetComponent<BoxCollider>();
		}
		bc.isTrigger = true;
		startPos = tr.localPosition;
		// Detached so movement runs in world space and does not follow the parent.
		tr.parent = null;
		isActive = true;
		if (type == WeaponInfo.eType.Enemy_Rocket)
		{
			audio_rocket_sound = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Enemy_Rocket);
		}
		sqrAreaDamageRadius = areaDamageRadius * areaDamageRadius;
	}

	private void OnEnable()
	{
		if (CGame.gameManager != null)
		{
			CGame.gameManager.AddAmmo(this);
		}
		startTime = Time.time;
		// Detached again because Deactivate reattached it to pTr.
		tr.parent = null;
		tr.localScale = defaultScale;
		isActive = true;
		if (myParticle)
		{
			myParticle.Play();
		}
		r.enabled = true;
		// OnDisable releases and clears the event, so a re-enabled enemy rocket must fetch a new
		// one.
		if (audio_rocket_sound == null && type == WeaponInfo.eType.Enemy_Rocket)
		{
			audio_rocket_sound = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Enemy_Rocket);
		}
		if (audio_rocket_sound != null && User.IsSoundEnabled)
		{
			audio_rocket_sound.start();
		}
		if (type == WeaponInfo.eType.GrenadeLauncherNose)
		{
			// Adds 90 degrees to the X Euler angle, eased over 4 seconds.
			rotation = StartCoroutine(this.RotateObject(base.transform.rotation, Quaternion.Euler(base.transform.rotation.eulerAngles + Vector3.right * 90f), 4f));
		}
	}

	private void Update()
	{
		if (audio_rocket_sound != null)
		{
			audio_rocket_sound.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(base.gameObject));
		}
		if (isActive)
		{
			if (rotate)
			{
				tr.Rotate(Vector3.forward * Time.deltaTime * 300f);
			}
			if (Time.time > startTime + life)
			{
				// Deactivate runs synchronously up to its first yield, so isActive is already
				// false afterwards and this fires only once.
				StartCoroutine(Deactivate());
			}
			// Homing moves forward first and then turns part of the way toward the target, giving
			// a curved path.
			if (target != null)
			{
				Quaternion targetRotation = Quaternion.LookRotation(target.position - tr.position);
				tr.Translate(Vector3.forward * Time.deltaTime * speed);
				tr.rotation = Quaternion.Slerp(tr.rotation, targetRotation, Time.deltaTime * rotationSpeed);
			}
			else
			{
				tr.Translate(Vector3.forward * Time.deltaTime * speed);
			}
		}
	}

	private IEnumerator RotateObject(Quaternion startRot, Quaternion endRot, float rotateTime)
	{
		float i = 0f;
		// With rotateTime 4, i grows by 0.25 per second; SmoothStep eases both the start and the
		// end of the turn.
		float rate = 1f / rotateTime;
		while (i < 1f)
		{
			i += Time.deltaTime * rate;
			base.transform.rotation = Quaternion.Lerp(startRot, endRot, Mathf.SmoothStep(0f, 1f, i));
			yield return null;
		}
	}

	private void OnDisable()
	{
		if (audio_rocket_sound != null)
		{
			audio_rocket_sound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			audio_rocket_sound.release();
			audio_rocket_sound = null;
		}
	}

	public IEnumerator Deactivate()
	{
		if (CGame.gameManager != null)
		{
			CGame.gameManager.RemoveAmmo(this);
		}
		if (audio_rocket_sound != null)
		{
			audio_rocket_sound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
		}
		isActive = false;
		if (hitParticle)
		{
			hitParticle.Play();
		}
		r.enabled = false;
		bc.enabled = false;
		if (bc2)
		{
			bc2.enabled = false;
		}
		if (myParticle)
		{
			myParticle.Stop();
			// The 3-second wait happens only when there is a trail particle, letting it fade out
			// before the object is disabled.
			yield return new WaitForSeconds(3f);
		}
		tr.parent = pTr;
		tr.localPosition = startPos;
		// Local rotation is zeroed so the next shot leaves with the parent's orientation.
		tr.localEulerAngles = new Vector3(0f, 0f, 0f);
		bc.enabled = true;
		if (bc2)
		{
			bc2.enabled = true;
		}
		base.gameObject.SetActive(false);
	}

	private void OnCollisionEnter(Collision other)
	{
		// Only the Ground and Player tags count here, and only enemy rockets hurt the helicopter,
		// via the game manager.
		if (other.gameObject.tag == "Ground" || other.gameObject.tag == "Player")
		{
			if (type == WeaponInfo.eType.Enemy_Rocket)
			{
				if (other.gameObject.tag == "Player")
				{
					SoundManager.Instance.PlayExplosion(other.transform, 55f);
					if (other.gameObject == CGame.gameManager.helicopter.gameObject)
					{
						CGame.gameManager.AddHealth(-damage);
					}
				}
				else
				{
					SoundManager.Instance.PlayExplosion(other.transform, 45f);
				}
			}
			StartCoroutine(Deactivate());
			if (rotation != null)
			{
				StopCoroutine(rotation);
			}
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		// Skips trigger events that arrive after Deactivate has disabled the object.
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		// Enemy weapons take only area damage here and do not deactivate the projectile.
		if (other.CompareTag("EnemyWeapon"))
		{
			if (areaDamageRadius > 0f)
			{
				AreaDamage(base.transform.position, other);
			}
		}
		else if (other.CompareTag("Ground") || other.CompareTag("Player") || other.CompareTag("Tank") || other.CompareTag("Jeep"))
		{
			if (type == WeaponInfo.eType.Enemy_Rocket || type == WeaponInfo.eType.Rocket || type == WeaponInfo.eType.TOW || type == WeaponInfo.eType.GrenadeLauncherNose || type == WeaponInfo.eType.GrenadeLauncherDoorMounted)
			{
				if (other.CompareTag("Player"))
				{
					SoundManager.Instance.PlayExplosion(other.transform, 55f);
				}
				else
				{
					SoundManager.Instance.PlayExplosion(other.transform, 45f);
				}
			}
			StartCoroutine(Deactivate());
			if (rotation != null)
			{
				StopCoroutine(rotation);
			}
			if (areaDamageRadius > 0f)
			{
				// The collider that was hit directly is passed as the exclusion and gets no area
				// damage.
				AreaDamage(base.transform.position, other);
			}
		}
		// Direct damage to a TargetObject applies whatever the tag, including EnemyWeapon.
		if (other.gameObject.GetComponent<TargetObject>())
		{
			other.gameObject.GetComponent<TargetObject>().AddHealth(-damage);
		}
	}

	private void AreaDamage(Vector3 position, Collider exclude)
	{
		Collider[] hits = Physics.OverlapSphere(position, areaDamageRadius);
		for (int i = 0; i < hits.Length; i++)
		{
			if (exclude == hits[i])
			{
				continue;
			}
			float sqrDistance = (base.transform.position - hits[i].transform.position).sqrMagnitude;
			// Linear falloff in squared distance: with radius 10 and a hit 5 away, falloff = 1 -
			// 25/100 = 0.75.
			float falloff = 1f - Mathf.Min(1f, sqrDistance / sqrAreaDamageRadius);
			// A hit at or beyond the radius has zero falloff and is skipped.
			if (falloff != 0f)
			{
				if (hits[i].gameObject.tag == "Tank" || hits[i].gameObject.tag == "Jeep")
				{
					// Vehicles and convoys take a negative amount, while EnemyWeapon.Damage below
					// takes a positive one.
					hits[i].gameObject.GetComponent<EnemyController>().AddDamage(-damage * falloff);
				}
				if (hits[i].gameObject.tag == "Convoy")
				{
					hits[i].gameObject.GetComponent<JeepConvoy>().AddDamage(-damage * falloff);
				}
				if (hits[i].gameObject.tag == "EnemyWeapon")
				{
					hits[i].gameObject.GetComponent<EnemyWeapon>().Damage(damage * falloff);
				}
			}
		}
	}

	public void SetTarget(Transform t)
	{
		target = t;
	}

	public float GetAeraDamage()
	{
		return areaDamageRadius;
	}
}
