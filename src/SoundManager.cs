/*
 * Maps game sound types to FMOD Studio event paths and plays them, filtered by device speed and by
 * the user's music and sound options. GetEventName builds each path from a type plus the prefix
 * and suffix that Awake sets. GetEvent and PlayOneShot check IsSoundDisabled and the options
 * before touching FMOD. The Play helpers build on GetEvent: they set a 3D position or event
 * parameters, then start and release the instance. Update counts down two cooldowns, one for the
 * soldier lines and one for out-of-ammo, and keeps the reused out-of-ammo instance at the camera.
 */
using FMOD;
using FMODUnity;
using System.Collections.Generic;
using FMOD.Studio;
using System;
using UnityEngine;

public class SoundManager : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake. The Play helpers call GetEvent through this field rather than through
	/// this, so they use whichever instance Awake assigned last.
	/// </summary>
	public static SoundManager Instance;

	/// <summary>
	/// Selects the path prefix and suffix in Awake, where it is hard-set to true.
	/// </summary>
	private bool isLowDevice;

	/// <summary>
	/// Lets PlaySoldierSuccess play its line once; this class only sets it to true, and other code
	/// must clear it.
	/// </summary>
	public bool successPlayed;

	/// <summary>
	/// Holds the low-health instance; PlayHPLow clears it right after starting and releasing, and
	/// StopHPLow also clears it.
	/// </summary>
	private FMOD.Studio.EventInstance audio_hp_low;
	/// <summary>
	/// The out-of-ammo instance is created once and started again on each allowed call. It is
	/// released only in Update, while sound is off or paused, or in OnDestroy.
	/// </summary>
	private FMOD.Studio.EventInstance audio_no_ammo;

   /// <summary>
   /// Scratch value for GetEventName; it is reset on each call, so callers should keep only the
   /// returned string.
   /// </summary>
   private string built = string.Empty;

	/// <summary>
	/// Folder inserted after "event:/", for example "LowPerformance/".
	/// </summary>
	private string strPerformance = string.Empty;
	/// <summary>
	/// Appended after the event name, for example "_low"; empty for mid-performance devices.
	/// </summary>
	private string strPerformance_low = string.Empty;

	/// <summary>
	/// Every instance handed out by GetEvent, kept so OnDestroy can stop and release them; entries
	/// are never removed.
	/// </summary>
	private List<FMOD.Studio.EventInstance> events = new List<EventInstance> ();

	/// <summary>
	/// Shared cooldown for all soldier lines. A line plays only once Update has counted this down
	/// to zero or below, and each attempt resets it to a random 3 to 5 seconds. Starting at 5
	/// blocks soldier lines for the first five seconds that Update counts.
	/// </summary>
	private float soldierTimeout = 5.0f;
	/// <summary>
	/// Counted down in Update and checked by PlayOutOfAmmo; the starting value of 3 blocks that
	/// sound for the first three seconds.
	/// </summary>
	private float outofammotimeout = 3.0f;
    
    /// <summary>
    /// Sound categories. None, or any value without a case in GetEventName, yields an empty path.
    /// </summary>
    public enum eSoundType {
		None,

		// Weapons
		Chopper_01,
		Chopper_02,
		Chopper_03,
		Chopper_04,
		Chopper_05,
		Explosions,
		M60_Shoot,
		Minigun_Shoot,
		Rocket_Shoot,

		// Background
		AMB_JungleDay,
		AMB_JungleSunset,
		AMB_JungleRain,
		AMB_Warfare,
		BulletHit,
		Vehicle_Movement_01,
		Vehicle_Movement_02,
		Vehicle_Movement_03,
		MilitaryRadio,
		MilitaryRadioBG,
		Alarm,

		// GUI
		GUI,

		// Music 
		Music_Ingame,
		Music_Ingame_2,
		Music_Ingame_Desert,
		Music_Ingame_Skandinav,
		Music_Ingame_Tajga,
		Music_Menu,
		Music_Menu_2,
		Music_End,

		// Enemy
		Enemy_Shot,
		Enemy_Rocket,

		// HUD
		HUD_low_health,
		HUD_no_ammo,
		Incoming,

		// Soldier
		SoldierOnTheGround,
		SoldierCollision,
		SoldierSafe,
		SoldierOnTheRope,
		SoldierSuccess,

		GrenadeLaunch,
		MissileLaunch,

		Chopper_06,
		Chopper_07,
	}

	/// <summary>
	/// Returns "event:/" + prefix + name + suffix, so with Awake's values Minigun_Shoot gives
	/// "event:/LowPerformance/Minigun_Burst_low". Several types use an event name that differs from
	/// the enum name, so every new type needs its own case here.
	/// </summary>
	public string GetEventName(eSoundType type){

		// Cleared first so that a type without a case returns an empty string rather than the
		// previous call's path.
		built = string.Empty;

		switch (type) {
		case eSoundType.Chopper_01:
			built = "event:/" + this.strPerformance + "Chopper_01" + this.strPerformance_low;
			break;
		case eSoundType.Chopper_02:
			built = "event:/" + this.strPerformance + "Chopper_02" + this.strPerformance_low;
			break;
		case eSoundType.Chopper_03:
			built =  "event:/" + this.strPerformance + "Chopper_03" + this.strPerformance_low;
			break;
		case eSoundType.Chopper_04:
			built =  "event:/" + this.strPerformance +  "Chopper_04" + this.strPerformance_low;
			break;
		case eSoundType.Chopper_05:
			built =  "event:/" + this.strPerformance + "Chopper_05" + this.strPerformance_low;
			break;
		case eSoundType.Chopper_06:
			built =  "event:/" + this.strPerformance + "Chopper_06" + this.strPerformance_low;
			break;
		case eSoundType.Chopper_07:
			built =  "event:/" + this.strPerformance + "Chopper_07" + this.strPerformance_low;
			break;
		case eSoundType.Explosions:
			built =  "event:/" + this.strPerformance + "Explosions" + this.strPerformance_low;
			break;
		case eSoundType.M60_Shoot:
			built =  "event:/" + this.strPerformance + "M60_Shoot" + this.strPerformance_low;
			break;
		case eSoundType.Minigun_Shoot:
			built =  "event:/" + this.strPerformance + "Minigun_Burst" + this.strPerformance_low;
			break;
		case eSoundType.Rocket_Shoot:
			built =  "event:/" + this.strPerformance + "Rocket_Launch" + this.strPerformance_low;
			break;
		case eSoundType.AMB_JungleDay:
			built =  "event:/" + this.strPerformance + "AMB_Jungle_Day" + this.strPerformance_low;
			break;
		case eSoundType.AMB_JungleSunset:
			built =  "event:/" + this.strPerformance + "AMB_Jungle_Sunset" + this.strPerformance_low;
			break;
		case eSoundType.AMB_JungleRain:
			built =  "event:/" + this.strPerformance + "AMB_Jungle_Rain" + this.strPerformance_low;
			break;
		case eSoundType.AMB_Warfare:
			built =  "event:/" + this.strPerformance + "AMB_Warfare" + this.strPerformance_low;
			break;
		case eSoundType.BulletHit:
			built =  "event:/" +  this.strPerformance +"Bullet_hit" + this.strPerformance_low;
			break;
		case eSoundType.Vehicle_Movement_01:
			built =  "event:/" +  this.strPerformance +"Vehicle_Movement_01" + this.strPerformance_low; 
			break;
		case eSoundType.Vehicle_Movement_02: 
			built =  "event:/" +  this.strPerformance + "Vehicle_Movement_02" + this.strPerformance_low;
			break;
		case eSoundType.Vehicle_Movement_03:
			built =  "event:/" +  this.strPerformance + "Vehicle_Movement_03"+ this.strPerformance_low;
			break;
		case eSoundType.MilitaryRadio:
			built =  "event:/" +  this.strPerformance + "Military_Radio"+ this.strPerformance_low;
			break;
		case eSoundType.MilitaryRadioBG:
			built =  "event:/" +  this.strPerformance + "Military_Radio_BG" + this.strPerformance_low;
			break;
		case eSoundType.Alarm:
			built =  "event:/" +  this.strPerformance + "Alarm" + this.strPerformance_low;
			break;
		case eSoundType.GUI:
			built =  "event:/" +  this.strPerformance + "GUI" + this.strPerformance_low;
			break;
		case eSoundType.Music_Ingame:
			built =  "event:/" +  this.strPerformance + "Music_Ingame" + this.strPerformance_low;
			break;
		case eSoundType.Music_Ingame_2:
			built =  "event:/" +  this.strPerformance + "Music_Ingame_2" + this.strPerformance_low;
			break;
		case eSoundType.Music_Ingame_Desert:
			built =  "event:/" +  this.strPerformance + "Music_Ingame_Desert" + this.strPerformance_low;
			break;
		case eSoundType.Music_Ingame_Skandinav:
			built =  "event:/" +  this.strPerformance + "Music_Ingame_Skandinav" + this.strPerformance_low;
			break;
		case eSoundType.Music_Ingame_Tajga:
			built =  "event:/" +  this.strPerformance + "Music_Ingame_Tajga" + this.strPerformance_low;
			break;
		case eSoundType.Music_Menu:
			built =  "event:/" +  this.strPerformance + "Music_Menu" + this.strPerformance_low;
			break;
		case eSoundType.Music_Menu_2:
			built =  "event:/" +  this.strPerformance + "Music_Menu_2" + this.strPerformance_low;
			break;
		case eSoundType.Music_End:
			built =  "event:/" +  this.strPerformance + "Music_End" + this.strPerformance_low;
			break;
		case eSoundType.Enemy_Shot:
			built =  "event:/" +  this.strPerformance + "Enemy_Shot" + this.strPerformance_low;
			break;
		case eSoundType.Enemy_Rocket:
			built =  "event:/" +  this.strPerformance + "Enemy_Rocket" + this.strPerformance_low;
			break;
		case eSoundType.HUD_no_ammo:
			built =  "event:/" +  this.strPerformance + "NO_Ammo" + this.strPerformance_low;
			break;
		case eSoundType.HUD_low_health:
			built =  "event:/" +  this.strPerformance + "Low_HP" + this.strPerformance_low;
			break;
		case eSoundType.Incoming:
			built =  "event:/" +  this.strPerformance + "Incoming" + this.strPerformance_low;
			break;
		case eSoundType.SoldierCollision:
			built =  "event:/" +  this.strPerformance + "SoldierCollision" + this.strPerformance_low;
			break;
		case eSoundType.SoldierOnTheGround:
			built =  "event:/" +  this.strPerformance + "SoldierOnTheGround" + this.strPerformance_low;
			break;
		case eSoundType.SoldierOnTheRope:
			built =  "event:/" +  this.strPerformance + "SoldierOnTheRope" + this.strPerformance_low;
			break;
		case eSoundType.SoldierSafe:
			built =  "event:/" +  this.strPerformance + "SoldierSafe" + this.strPerformance_low;
			break;
		case eSoundType.SoldierSuccess:
			built =  "event:/" +  this.strPerformance + "SoldierSuccess" + this.strPerformance_low;
			break;
		case eSoundType.GrenadeLaunch:
			built =  "event:/" +  this.strPerformance + "GranadeLaunch" + this.strPerformance_low;
			break;
		case eSoundType.MissileLaunch:
			built =  "event:/" +  this.strPerformance + "MissileLaunch" + this.strPerformance_low;
			break;
		}
        return built;
	}

	/// <summary>
	/// Must run before any path is built. With isLowDevice true, the prefix becomes
	/// "LowPerformance/" and the suffix "_low".
	/// </summary>
	void Awake() {
		Instance = this;

		// artificial flags
		isLowDevice = true;

		//	Setting performance string
		this.strPerformance = isLowDevice ? "LowPerformance/" : "MidPerformance/";

		// Setting lowDevice performance string
		this.strPerformance_low = isLowDevice ? "_low" : string.Empty;
	}

	/// <summary>
	/// Retrieves the fmod event based on the type.
	/// </summary>
	/// <returns>The event.</returns>
	/// <param name="type">Type.</param>
	public FMOD.Studio.EventInstance GetEvent(eSoundType type){
		// if sound is disabled by performance dont return event
		if (IsSoundDisabled (type)) {
			// On slow devices, the types listed in IsSoundDisabled yield null, so every caller has
			// to null-check the result.
			return null;
		}

		// if sound is disabled by options.
		if(type == eSoundType.Music_Ingame_Desert || type == eSoundType.Music_Ingame_Skandinav || type ==  eSoundType.Music_Ingame_Tajga || type == eSoundType.Music_Menu_2
			|| type == eSoundType.Music_Ingame || type == eSoundType.Music_Ingame_2 || type == eSoundType.Music_Menu || type == eSoundType.Music_End) {
			// The eight music types follow the music option; every other type, including GUI and
			// HUD sounds, follows the sound option.
			if (!User.IsMusicEnabled) {
				return null;
			}
		} else {
			if (!User.IsSoundEnabled) {
				return null;
			}
		}

		// Creates a new instance on each call, so each caller gets its own instance to start and
		// release.
		EventInstance ret = FMODUnity.RuntimeManager.CreateInstance (this.GetEventName (type));

		// if events does not contains add it. so we can stop it
		if (!events.Contains (ret)) {
			events.Add (ret);
		}

		return ret;
	}

	/// <summary>
	/// Plaies Sound once
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="position">Position.</param>
	public void PlayOneShot(eSoundType type, Vector3 position) {

		// if sound is disabled by performance dont return event
		if (IsSoundDisabled (type)) {
			return;
		}

		// if sound is disabled by options.
		if(type == eSoundType.Music_Ingame_Desert || type == eSoundType.Music_Ingame_Skandinav || type ==  eSoundType.Music_Ingame_Tajga || type == eSoundType.Music_Menu_2
			|| type == eSoundType.Music_Ingame || type == eSoundType.Music_Ingame_2 || type == eSoundType.Music_Menu || type == eSoundType.Music_End) {
			// Uses the same music-versus-sound option split as GetEvent.
			if (!User.IsMusicEnabled) {
				return;
			}
		} else {
			if (!User.IsSoundEnabled) {
				return;
			}
		}

		// Plays without keeping an instance, so nothing is added to events and OnDestroy cannot
		// stop these sounds.
		FMODUnity.RuntimeManager.PlayOneShot (this.GetEventName (type), position);
	}

	/// <summary>
	/// Returns true only on slow devices, and only for the ambience, bullet-hit, background-radio,
	/// vehicle and alarm types; on other devices nothing is filtered here.
	/// </summary>
	private bool IsSoundDisabled(eSoundType type) {

		if (CGame.IsSlowDevice()) {
			return type == eSoundType.Alarm ||
				type == eSoundType.AMB_JungleDay ||
				type == eSoundType.AMB_JungleRain ||
				type == eSoundType.AMB_JungleSunset ||
				type == eSoundType.AMB_Warfare ||
				type == eSoundType.BulletHit ||
				type == eSoundType.MilitaryRadioBG ||
				type == eSoundType.Vehicle_Movement_01 ||
				type == eSoundType.Vehicle_Movement_02 ||
				type == eSoundType.Vehicle_Movement_03;
		}

		return false;
	}
		

	/// <summary>
	/// Plays one explosion at the parent's position, with pExplosion fed to "Explosion". The camera
	/// distance is clamped to 0..20 for "Distance", so an explosion 35 units away sends 20.
	/// </summary>
	public void PlayExplosion(Transform parent, float pExplosion) {
		FMOD.Studio.EventInstance explosionEvent = Instance.GetEvent(eSoundType.Explosions);
		if (explosionEvent != null) {
			FMOD.ATTRIBUTES_3D attributes = FMODUnity.RuntimeUtils.To3DAttributes(parent.position);
			explosionEvent.set3DAttributes(attributes);

			FMOD.Studio.ParameterInstance mParamInstance = null;
			FMOD.Studio.ParameterInstance mParamInstanceDistance = null;
			FMOD.Studio.ParameterInstance mParamInstanceReverb = null;
			explosionEvent.getParameter("Explosion", out mParamInstance); // Name of parameter in Fmod Event
			explosionEvent.getParameter("Distance", out mParamInstanceDistance); // Name of parameter in Fmod Event
			explosionEvent.getParameter("Reverb", out mParamInstanceReverb); // Name of parameter in Fmod Event
			mParamInstance.setValue(pExplosion); // 0f - 1f

			float distance = Vector3.Distance(parent.position, CGame.mainCamera.transform.position);
			mParamInstanceDistance.setValue(Mathf.Clamp(distance, 0f, 20f));

			// Sets reverb to 1 inside a cave and to 0 otherwise, and only when the event exposes a
			// "Reverb" parameter.
			if (mParamInstanceReverb != null) {
				mParamInstanceReverb.setValue(CGame.gameManager != null && CGame.gameManager.isInCave ? 1f : 0f); // 0f - 1f
			}

			// Releasing right after start lets FMOD free the instance once it finishes playing.
			explosionEvent.start();
			explosionEvent.release();
		}
	}

	/// <summary>
	/// pParam sets the "RadioEvent" parameter; unlike the other helpers, this one sets no 3D
	/// position.
	/// </summary>
	public void PlayMilitaryRadio(Transform parent, float pParam) {
		FMOD.Studio.EventInstance radioEvent = Instance.GetEvent(eSoundType.MilitaryRadio);
		if (radioEvent != null) {

			FMOD.Studio.ParameterInstance mParamInstance = null;
			radioEvent.getParameter("RadioEvent", out mParamInstance); // Name of parameter in Fmod Event
			mParamInstance.setValue(pParam);

			radioEvent.start();
			radioEvent.release();
		}
	}

	/// <summary>
	/// Each GUI sound is the same GUI event with a different "GUI_Event" value: 1, 3, 5, 7, 9, 11
	/// and 17.
	/// </summary>
	public void PlayGUITap() {
		this.PlayGUISound(1.0f);
	}
	public void PlayGUIBack() {
		this.PlayGUISound(3.0f);
	}
	public void PlayGUIStart() {
		this.PlayGUISound(5.0f);
	}
	public void PlayGUIMissionCompleted() {
		this.PlayGUISound(7.0f);
	}
	public void PlayGUIMissionFailed() {
		this.PlayGUISound(9.0f);
	}
	public void PlayGUIDogTag() {
		this.PlayGUISound(11.0f);
	}

	public void PlayGUISoilderPickUp() {
		this.PlayGUISound(17.0f);
	}

	/// <summary>
	/// Places the GUI event at the main camera's position, so it does not depend on any scene
	/// object.
	/// </summary>
	private void PlayGUISound(float pParam) {
		FMOD.Studio.EventInstance guiEvent = Instance.GetEvent(eSoundType.GUI);
		if (guiEvent != null) {

			FMOD.Studio.ParameterInstance mParamInstance = null;
			guiEvent.getParameter("GUI_Event", out mParamInstance); // Name of parameter in Fmod Event
			mParamInstance.setValue(pParam);

			FMOD.ATTRIBUTES_3D attributes = FMODUnity.RuntimeUtils.To3DAttributes(CGame.mainCamera.transform.position);
			guiEvent.set3DAttributes(attributes);

			guiEvent.start();
			guiEvent.release();
		}
	}


	/// <summary>
	/// The soldier methods share one pattern: skip unless the game is in progress and the shared
	/// cooldown has run out, play at the camera, then restart the cooldown. The cooldown restarts
	/// even when GetEvent returned null, so a filtered line still delays the next one.
	/// </summary>
	public void PlaySoldierCollision() {

		// Requires CGame.gameManager to be set, because it is read here without a null check.
		if(CGame.gameManager.State != GameManager.eState.inprogress) {
			return;
		}

		if(soldierTimeout > 0f) {
			return;
		}

		FMOD.Studio.EventInstance soldierEvent = Instance.GetEvent(eSoundType.SoldierCollision);
		if (soldierEvent != null) {
			FMOD.ATTRIBUTES_3D attributes = FMODUnity.RuntimeUtils.To3DAttributes(CGame.mainCamera.transform.position);
			soldierEvent.set3DAttributes(attributes);
			soldierEvent.start();
			soldierEvent.release();
		}

		soldierTimeout = UnityEngine.Random.Range (3.0f, 5.0f);
	}

	/// <summary>
	/// Same gate and cooldown as PlaySoldierCollision.
	/// </summary>
	public void PlaySoldierOnTheRope() {
		

		if(CGame.gameManager.State != GameManager.eState.inprogress) {
			return;
		}

		if(soldierTimeout > 0f) {
			return;
		}

		FMOD.Studio.EventInstance soldierEvent = Instance.GetEvent(eSoundType.SoldierOnTheRope);
		if (soldierEvent != null) {
			FMOD.ATTRIBUTES_3D attributes = FMODUnity.RuntimeUtils.To3DAttributes(CGame.mainCamera.transform.position);
			soldierEvent.set3DAttributes(attributes);
			soldierEvent.start();
			soldierEvent.release();
		}

		soldierTimeout = UnityEngine.Random.Range (3.0f, 5.0f);
	}

	/// <summary>
	/// Same gate and cooldown as PlaySoldierCollision.
	/// </summary>
	public void PlaySoldierSafe() {

		if(CGame.gameManager.State != GameManager.eState.inprogress) {
			return;
		}

		if(soldierTimeout > 0f) {
			return;
		}

		FMOD.Studio.EventInstance soldierEvent = Instance.GetEvent(eSoundType.SoldierSafe);
		if (soldierEvent != null) {
			FMOD.ATTRIBUTES_3D attributes = FMODUnity.RuntimeUtils.To3DAttributes(CGame.mainCamera.transform.position);
			soldierEvent.set3DAttributes(attributes);
			soldierEvent.start();
			soldierEvent.release();
		}

		soldierTimeout = UnityEngine.Random.Range (3.0f, 5.0f);
	}

	/// <summary>
	/// Adds the successPlayed check on top of the shared gate and cooldown.
	/// </summary>
	public void PlaySoldierSuccess() {
		

		if(CGame.gameManager.State != GameManager.eState.inprogress) {
			return;
		}

		if(soldierTimeout > 0f) {
			return;
		}

		if (successPlayed) {
			return;
		}

		// Set before playing, so the line counts as played even when GetEvent returns null.
		successPlayed = true;

		FMOD.Studio.EventInstance soldierEvent = Instance.GetEvent(eSoundType.SoldierSuccess);
		if (soldierEvent != null) {
			FMOD.ATTRIBUTES_3D attributes = FMODUnity.RuntimeUtils.To3DAttributes(CGame.mainCamera.transform.position);
			soldierEvent.set3DAttributes(attributes);
			soldierEvent.start();
			soldierEvent.release();
		}

		soldierTimeout = UnityEngine.Random.Range (3.0f, 5.0f);
	}

	/// <summary>
	/// Same gate and cooldown as the other soldier lines.
	/// </summary>
	public void SoldierOnTheGround() {

		if(CGame.gameManager.State != GameManager.eState.inprogress) {
			return;
		}

		if(soldierTimeout > 0f) {
			return;
		}

		FMOD.Studio.EventInstance soldierEvent = Instance.GetEvent(eSoundType.SoldierOnTheGround);
		if (soldierEvent != null) {
			FMOD.ATTRIBUTES_3D attributes = FMODUnity.RuntimeUtils.To3DAttributes(CGame.mainCamera.transform.position);
			soldierEvent.set3DAttributes(attributes);
			soldierEvent.start();
			soldierEvent.release();
		}

		soldierTimeout = UnityEngine.Random.Range (3.0f, 5.0f);
	}


	/// <summary>
	/// Starts the alarm and incoming events together. On slow devices only the alarm is filtered,
	/// because IsSoundDisabled does not list Incoming.
	/// </summary>
	public void PlayAlarm() {

		FMOD.Studio.EventInstance alarmEvent = Instance.GetEvent(eSoundType.Alarm);
		if (alarmEvent != null) {
			alarmEvent.start();
			alarmEvent.release();
		}

		FMOD.Studio.EventInstance incomingEvent = Instance.GetEvent(eSoundType.Incoming);
		if (incomingEvent != null) {
			incomingEvent.start();
			incomingEvent.release();
		}
	}

	/// <summary>
	/// Starts the low-health sound at the camera, releases it at once and clears the field.
	/// </summary>
	public void PlayHPLow() {
		this.audio_hp_low = SoundManager.Instance.GetEvent (eSoundType.HUD_low_health);
		if (this.audio_hp_low != null) {
			FMOD.ATTRIBUTES_3D attributes = FMODUnity.RuntimeUtils.To3DAttributes(CGame.mainCamera.transform.position);
			this.audio_hp_low.set3DAttributes(attributes);

			this.audio_hp_low.start();
			this.audio_hp_low.release(); 
			this.audio_hp_low = null;
		}
	}

	/// <summary>
	/// Stops the instance immediately if the field still holds one, then clears the field in every
	/// case.
	/// </summary>
	public void StopHPLow() {
		if (this.audio_hp_low != null) {
			this.audio_hp_low.stop (FMOD.Studio.STOP_MODE.IMMEDIATE);
			this.audio_hp_low.release ();
		}
		this.audio_hp_low = null;
	}

	public bool IsPlayingHPLow () {
		return this.audio_hp_low != null;
	}

	/// <summary>
	/// Plays at most once every three seconds. The timer is reset before the instance is checked,
	/// so a call made while sound is disabled still starts the wait.
	/// </summary>
	public void PlayOutOfAmmo() {
		
		if(this.outofammotimeout > 0f) {
			return;
		}
			
		this.outofammotimeout = 3f;

		// The instance is created on the first allowed call and reused afterwards, until Update or
		// OnDestroy releases it.
		if (this.audio_no_ammo == null) {
			this.audio_no_ammo = SoundManager.Instance.GetEvent (eSoundType.HUD_no_ammo);
		}
		if (this.audio_no_ammo != null) {
			FMOD.ATTRIBUTES_3D attributes = FMODUnity.RuntimeUtils.To3DAttributes(CGame.mainCamera.transform.position);
			this.audio_no_ammo.set3DAttributes(attributes);

			this.audio_no_ammo.start();
		}
	}

	/// <summary>
	/// Returns true only while the reused instance is neither stopped nor stopping; a failed state
	/// query counts as not playing.
	/// </summary>
	public bool IsPlayingOutOfAmmo () {
		FMOD.Studio.PLAYBACK_STATE state = FMOD.Studio.PLAYBACK_STATE.STOPPED;

		if (this.audio_no_ammo != null) {
			FMOD.RESULT result = this.audio_no_ammo.getPlaybackState(out state);
			if (FMOD.RESULT.OK != result) {
				return false;
			}

			return state != FMOD.Studio.PLAYBACK_STATE.STOPPED && state != FMOD.Studio.PLAYBACK_STATE.STOPPING;
		}

		return false;
	}

	/// <summary>
	/// Returns the instance after release, so the caller's handle refers to music that FMOD frees
	/// when it ends. Returns null when music is off.
	/// </summary>
	public EventInstance PlayMusicEnd() {
		FMOD.Studio.EventInstance musicEvent = Instance.GetEvent(eSoundType.Music_End);

		if (musicEvent != null) {
			musicEvent.start();
			musicEvent.release();
		}

		return musicEvent;
	}

	void Update () {

		// Until a game manager exists, neither timer counts down.
		if (CGame.gameManager == null) {
			return;
		}

		// While sound is off or the pause popup is shown, the out-of-ammo sound fades out and is
		// dropped, and both timers stay frozen.
		if (!User.IsSoundEnabled || CGame.popupLayer.HasPauseGUI()) {
			if (this.IsPlayingOutOfAmmo ()) {
				this.audio_no_ammo.stop (FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
				this.audio_no_ammo.release ();
				this.audio_no_ammo = null;
			}
			return;
		} 

		this.outofammotimeout -= Time.deltaTime;

		// Moves the reused out-of-ammo instance to the camera every frame so it follows the view.
		if (this.audio_no_ammo != null) {
			FMOD.ATTRIBUTES_3D attributes = FMODUnity.RuntimeUtils.To3DAttributes(CGame.mainCamera.transform.position);
			this.audio_no_ammo.set3DAttributes(attributes);
		}

		this.soldierTimeout -= Time.deltaTime;
	}

	/// <summary>
	/// Fades out the out-of-ammo sound, then immediately stops and releases each instance recorded
	/// in events.
	/// </summary>
	void OnDestroy () {
		if (this.IsPlayingOutOfAmmo ()) {
			this.audio_no_ammo.stop (FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			this.audio_no_ammo.release ();
			this.audio_no_ammo = null;
		}

		for (int i = 0; i < events.Count; i++) {
			if (events [i] != null) {
				events [i].stop (FMOD.Studio.STOP_MODE.IMMEDIATE);
				events [i].release ();
			}
		}
	}
}
