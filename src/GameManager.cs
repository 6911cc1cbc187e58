/*
 * Runs one mission from start to result. Init loads the mission for the active scene, spawns the
 * helicopter through ChangeHelicopter, collects the soldiers, cargo or enemies the mission mode
 * counts, builds the HUD and places dogtags. Each frame, Update turns touch, keyboard or
 * controller input into the thrust pair xF/yF and a heading goal goalX, and FixedUpdate turns
 * those into forces and torques on the helicopter's Rigidbody. LateUpdate checks each mode's win
 * and fail rules, moves enemy convoys along and calls ChangeState, which pays out rewards or opens
 * the failure popups. Save and Reset snapshot and restore the counters for checkpoints, and FMOD
 * events carry the music and ambience. Init must run before the update loops, because hT, hR, rT,
 * hud and mission are all set there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameManager : SaveableObject
{
	/// <summary>
	/// Tap reads keys and buttons only on the frame they go down (GetKeyDown), so each press gives
	/// one frame of thrust; Hold reads them for as long as they are held. MoveHeli also picks
	/// VelocityChange impulses for Tap and continuous Force for Hold.
	/// </summary>
	[System.Serializable]
	public enum cMode {Tap, Hold}
	public cMode control;
	
	/// <summary>
	/// Overwritten in Init by GameSettings.GetMission for the active scene's build index, so any
	/// value set in the Inspector is replaced at start.
	/// </summary>
	public Mission mission;
	[System.NonSerialized]
	public Helicopter helicopter;
	public List<GameObject> ropePrefabs;
	[System.NonSerialized]
	public GameObject rope;
	/// <summary>
	/// elevation is the helicopter's height with negatives floored to 0, plus 5. altitude is the
	/// helicopter's own altitude plus 5. Both are recomputed every FixedUpdate.
	/// </summary>
	public float elevation;
	public float altitude;
	/// <summary>
	/// Thrust factor recomputed each FixedUpdate as clamp((15/elevation)^2, 0, 1), so lift fades
	/// with height. Example: at height 5, elevation is 10, 15/10 = 1.5, squared is 2.25, clamped to
	/// 1; at height 25, elevation is 30, 0.5 squared is 0.25.
	/// </summary>
	public float yForce;
	/// <summary>
	/// Static, so it carries over between scenes. When set, AddHealth returns at once, which blocks
	/// both damage and healing that go through it.
	/// </summary>
	[System.NonSerialized]
	public static bool infiniteLives = false;

	/// <summary>
	/// onHeli is what the helicopter carries, refreshed every 10 frames in LateUpdate. saved is
	/// soldiers or cargo delivered, or in Escort the convoy members still alive. destroyed counts
	/// kills by the per-mode rules in EnemyDestroyed.
	/// </summary>
	public int onHeli;
	public int saved;
	public int destroyed;

	//Environment
	[Header("environment")]
	public ThunderManager thunder;
	
	[SerializeField]
	private float windSpeed;
	
	/// <summary>
	/// maxWindSpeed is scaled per helicopter type when play starts. baseMaxWindSpeed holds the
	/// unscaled value captured in Init, so ChangeState can restore it before scaling and repeated
	/// restarts don't shrink it again and again.
	/// </summary>
	public float maxWindSpeed = 1000f;
	float baseMaxWindSpeed;

	[SerializeField]
	private float windAcceleration;	
	public float minWindChangeTime = 3f;
	public float maxWindChangeTime = 5f;
	public float WindTurnSpeed = 3f;
	
	/// <summary>
	/// flag holds flag objects whose "wave" animation speed follows the wind; flagPos holds
	/// transforms that are turned toward the wind direction.
	/// </summary>
	public GameObject[] flag;
	public Transform[] flagPos;

	private 	ParticleSystem rain;
	
	/// <summary>
	/// Cached from the current helicopter in ChangeHelicopter: its transform, its Rigidbody and its
	/// playable child transform, which is rotated for heading. They go stale if the helicopter is
	/// swapped by any other means.
	/// </summary>
	private Transform hT;
	private Rigidbody hR;
	private Transform rT;
	public int continues = 0;
	
	private Vector3 hV;
	private float elapsedTime = 0f;
	private GameObject[] soldiers;
	private EnemyController[] enemies;
	/// <summary>
	/// 0 means touch, 1 means keyboard and 2 means gamepad. Init sets it from the platform and
	/// whether a controller is connected, and Update branches on it to read input.
	/// </summary>
	private int deviceID;
	public float health;
	public float maxHealth;

	/// <summary>
	/// Tuning values copied from the helicopter in ChangeHelicopter so the physics loop needs no
	/// lookups. maxRot is the tilt that counts as full tilt, and maxDeTorque is the strongest
	/// self-levelling torque.
	/// </summary>
	private float liftForce;
	private float torqueForce;
	private float proTorqueForce;
	private float maxRot;
	private float maxDeTorque;
	
	/// <summary>
	/// xF is -1, 0 or 1. The applied side force is -xF·liftForce, so xF = 1 pushes toward -x. yF is
	/// 0, yForce, or 1.5·yForce when climbing with both controls at once.
	/// </summary>
	private float xF, yF;
	public HUD p_HUD;
	[System.NonSerialized]
	public HUD hud;
	/// <summary>
	/// The HUD's Canvas, cached so ShowHud can toggle its rendering without disabling the HUD
	/// object itself.
	/// </summary>
	private Canvas hudCanvas;	
	public enum eState {waitToStart, inprogress, failed, success}
	/// <summary>
	/// waitToStart is set by Init. inprogress enables input, physics control and goal checks.
	/// failed and success run their one-time work in ChangeState.
	/// </summary>
	[HideInInspector]
	public eState State;

	private FMOD.Studio.EventInstance audio_music;
    private FMOD.Studio.ParameterInstance audio_music_param;

    private FMOD.Studio.EventInstance audio_ambient;
    private FMOD.Studio.ParameterInstance audio_ambient_thunder;
    private FMOD.Studio.ParameterInstance audio_ambient_flames;

    private FMOD.Studio.EventInstance audio_warfare;
    private FMOD.Studio.ParameterInstance audio_warfare_distance;
    private FMOD.Studio.ParameterInstance audio_warfare_intensity;

    private FMOD.Studio.EventInstance audio_military_radio_bg;
    private FMOD.Studio.ParameterInstance audio_military_radio_bg_intensity;

	/// <summary>
	/// Cleared elsewhere when the helicopter dies. Set back to true by Init, ContinueGame and
	/// LoadCheckpoint, and it gates control forces and MoveHeli.
	/// </summary>
	public bool isHeliAlive = false;
	public bool isInSafeZone = false;
	
	/// <summary>
	/// Filled in by whoever fails the mission before ChangeState(failed), which copies it into the
	/// Result for analytics and the failure screen.
	/// </summary>
	[System.NonSerialized]
	public eDeathType deathType;
	
	[System.NonSerialized]
	public static bool disableHUD = false;
	
	private bool changeWind = false;
	private float windTime = 0f;
	
	public bool isInTunnel = false;
	public bool isInCave;
	public bool isInflames;

	/// <summary>
	/// alarmTime starts at 100, so the first PlayAlarmSound call plays at once; after that the
	/// alarm repeats only when more than 10 seconds have passed. musicCheckTime and
	/// lastIngameMusicState drive CheckMusic, whose state is 1 for calm and 6 for combat.
	/// </summary>
	private float alarmTime;
	private float musicCheckTime;
	private int lastIngameMusicState;

	private int collectedCoins = 0;
	public int CollectedCoins { get { return collectedCoins; } set { collectedCoins = value; } }
	
	public enum eDeathType
	{
		none, 
		crash,
		shotDown,
		hostages,
		collideWithTank,
		collideWithJeep,
		tree,
		water,
		convoyleft,
		FriendlyConvoyDestroyed, 
		FriendlyBuildingsDestroyed
	}
	
	//Events with game objects
	public TargetOjectContainer toBeDefended;
	
	/// <summary>
	/// Index of the enemy convoy that is currently active. Convoys are switched on one at a time,
	/// and Save and Reset snapshot this index.
	/// </summary>
	private int next_EnemyConvoy = 0;
	public ConvoyManager[] enemiConvoys;
	public ConvoyManager[] targetConvoys;
	
	public Transform cargoStartPoint;
	public List<GameObject> cargos;
	
	[System.NonSerialized]
	public List<Ammo> ammos = new List<Ammo>();
	public List<Ammo> enemyAmmos = new List<Ammo>();
	public List<Ammo> enemyRocketAmmos = new List<Ammo>();
	[Space(8)]
	public List<Transform> dogtagPlaces = new List<Transform>();
    /// <summary>
    /// Indices into dogtagPlaces where Init will spawn dogtags on this run.
    /// </summary>
    private List<int> currentDogtagPlaces = new List<int>();

	/// <summary>
	/// All SafeZones found in Init. UpdateRadarMode uses them to highlight base zones and
	/// GetCheckpointPosition uses them for position lookups.
	/// </summary>
	private SafeZone[] safeZones;
	public Radar radar;
	private List<GameObject> buildingSites = new List<GameObject>();
	
	/// <summary>
	/// allcheckp is the number of tagged checkpoints that are real checkpoints in this level.
	/// AllCheckpointAchi compares it with touchedcheckp.
	/// </summary>
	public int allcheckp = 0;
	public int touchedcheckp = 0;

	public Vector3 checkPoint;
	[HideInInspector]
	public bool HasSavedOnCheckpoint;
	/// <summary>
	/// Starts true and is cleared on any mission failure. It gates the achievement for the final
	/// level on success.
	/// </summary>
	public bool ironbirdachi = true;
	[HideInInspector]
	public int ExtraAmmoPrice = 300;
	[HideInInspector]
	public float ExtraAmmoMultiplier = 1f;

    #region touchControls
    /// <summary>
    /// Heading lock. When it is above -1, any goalX change this frame that doesn't equal it is
    /// undone at the end of Update, together with X.
    /// </summary>
    float validDirection = -1; //-1 no restriction, 0 goalX = 0 ...
    /// <summary>
    /// Heading units: rT's yaw is (X - 2)·-90°, so X = 2 faces 0°, X = 1 faces 90°, X = 3 faces
    /// -90° and X = 0 faces 180°. X may move outside 0..3; before a turn it is shifted by 4 so the
    /// turn takes the short way round.
    /// </summary>
    float goalX = 2f;
    float X = 2f;
    /// <summary>
    /// The point where the current swipe began on each half of the screen. Each one moves forward
    /// whenever a swipe passes the threshold, so long drags can trigger repeated turns.
    /// </summary>
    Vector3 firstTouchLeft;
    Vector3 firstTouchRight;

    /// <summary>
    /// While takeOff and autoTurn are both true, FixedUpdate turns the helicopter toward its
    /// horizontal motion once that motion passes 1. LateUpdate sets takeOff back to true whenever
    /// the helicopter is landed.
    /// </summary>
    bool takeOff = true;
    bool autoTurn = true;
    SafeZone currentSafeZone;
    public SafeZone GetCurrentSafeZone() { return currentSafeZone; }
    #endregion

    int elapsedseconds = 0;
    public float GetHeliGoalDirection() { return goalX; }
    public bool GetDirectionChanged() { return directionChanged; }
    public void SetValidDirection(float value) { validDirection = value; }
    public float GetValidDirection() { return validDirection; }

    /// <summary>
    /// True for the single Update in which goalX changed; read through GetDirectionChanged.
    /// </summary>
    bool directionChanged = false;

    /// <summary>
    /// Vertical drag term from AddForce, equal to velocity.y·(drag - 1). Positive values also trim
    /// ControllerForce.
    /// </summary>
    float Ydrag = 0;

    #region oldTouchControls
    /// <summary>
    /// Heading spring. turningSpeed gains turningAcc per second toward the goal, and once the
    /// remaining distance is under turningHalf (half the distance when the turn began) it is braked
    /// in proportion to this step's progress, times turningDamp.
    /// </summary>
    float turningAcc = 2.5f;
    float turningSpeed = 0;
    float turningDamp = 2.5f;
    float turningDelta;

    float turningHalf = 0;
    #endregion

	/// <summary>
	/// Reports the current control thrust, with 5% of any positive vertical drag taken off the y
	/// part. Example: yF 1 and Ydrag 2 give (xF, 0.9, 0).
	/// </summary>
	public Vector3 ControllerForce() { return new Vector3(xF, yF - (Ydrag > 0 ? Ydrag*0.05f : 0), 0); }

	protected override void Start()
	{
		base.Start();
	}

	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Returns the heaviest Rigidbody mass in soldiers, which holds the cargo objects in Build and
	/// Cargo missions; any other mode returns 0. An empty array also returns 0.
	/// </summary>
	public float GetMaxCargoMass()
	{
		if (mission.Mode != Mission.eMissionMode.Build && mission.Mode != Mission.eMissionMode.Cargo)
			return 0f;

		float maxMass = 0f;
		for (int i = 0; i < soldiers.Length; i++)
		{
			float mass = soldiers[i].GetComponent<Rigidbody>().mass;
			if (maxMass < mass)
				maxMass = mass;
		}
		return maxMass;
	}

	/// <summary>
	/// Must run once per mission, before play. The order matters: the mission is loaded before
	/// audio and the helicopter, the helicopter exists before its capacity reaches the HUD, and the
	/// HUD exists before per-mode counts are written to it.
	/// </summary>
	public void Init()
	{
		User.gamestartend = true;
		// Captures the Inspector wind limit so ChangeState can rescale it per helicopter on every
		// restart.
		baseMaxWindSpeed = maxWindSpeed;

		allcheckp = 0;
		// Counts only tagged objects whose SafeZone is flagged as a checkpoint. Each object tagged
		// Checkpoint is expected to carry a SafeZone.
		GameObject[] checkpoints = GameObject.FindGameObjectsWithTag("Checkpoint");
		foreach (GameObject checkpoint in checkpoints)
		{
			if (checkpoint.GetComponent<SafeZone>().isCheckpoint)
				allcheckp++;
		}

		safeZones = FindObjectsOfType<SafeZone>();
		touchedcheckp = 0;

		// Starting at 100 means the first alarm plays without waiting 10 seconds. Music starts in
		// its calm state (1).
		alarmTime = 100f;
		musicCheckTime = 0f;
		lastIngameMusicState = 1;

		mission = GameSettings.GetMission(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);

		// The helicopter may not exist yet on the first call; InitVoices checks for null before
		// starting the helicopter's own voices.
		InitVoices();
		InitMusic();

		// waitToStart has no case in ChangeState, so this only sets State, which keeps input,
		// physics control and goal checks off until play begins.
		ChangeState(eState.waitToStart);

		// Mobile uses touch (0), or gamepad (2) if a controller is connected; every other platform
		// uses keyboard (1).
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
			deviceID = ControlManager.IsControllerConnected ? 2 : 0;
		else
			deviceID = 1;

		Input.multiTouchEnabled = true;

		// The tutorial always flies the Hind. Otherwise the last unlocked helicopter for the
		// mission's purpose is chosen. A restart reuses the previous type, and isRestart is
		// cleared so that applies only once. A missing entry falls back to Sokol.
		if (!CGame.Instance.IsTutorial)
		{
			HelicopterInfo heliInfo = GameSettings.SelectLastUnlockedHeliOfType(mission.IsAttackMission() ? HelicopterInfo.ePurpose.Attack : HelicopterInfo.ePurpose.Cargo);

			if (User.isRestart)
				heliInfo = GameSettings.GetHelicopterInfo(User.ActHelicopterType);
			User.isRestart = false;

			if (heliInfo == null)
				heliInfo = GameSettings.GetHelicopterInfo(HelicopterInfo.eType.Sokol);

			ChangeHelicopter(heliInfo.Type);
		}
		else
		{
			ChangeHelicopter(HelicopterInfo.eType.Hind);
		}

		// Fills soldiers with whatever the mode counts as "saved": tagged soldiers, tagged cargo,
		// or in Build the cargos list. The Build branch also records each cargo's parent as its
		// building site and hides the enemy convoys until play starts.
		if (mission.Mode == Mission.eMissionMode.Convoj)
		{
			soldiers = GameObject.FindGameObjectsWithTag("Soldier");
		}
		else if (mission.Mode == Mission.eMissionMode.Soldier || mission.Mode == Mission.eMissionMode.Deploy || mission.Mode == Mission.eMissionMode.DeployFastRope)
		{
			soldiers = GameObject.FindGameObjectsWithTag("Soldier");
		}
		else if (mission.Mode == Mission.eMissionMode.Build)
		{
			soldiers = new GameObject[cargos.Count];
			for (int i = 0; i < cargos.Count; i++)
			{
				soldiers[i] = cargos[i];
				buildingSites.Add(cargos[i].transform.parent.gameObject);
			}

			for (int i = 0; i < enemiConvoys.Length; i++)
				enemiConvoys[i].gameObject.SetActive(false);
		}
		else if (mission.Mode == Mission.eMissionMode.Cargo)
		{
			soldiers = GameObject.FindGameObjectsWithTag("Cargo");
		}
		else if (mission.Mode == Mission.eMissionMode.SearchAndDestroy || mission.Mode == Mission.eMissionMode.Escort || mission.Mode == Mission.eMissionMode.Build)
		{
			// Builds the kill list. Each EnemyConvoyManager's members are added once per respawn,
			// then the scene's EnemyControllers. Example: a convoy of 3 with respawnCount 2 plus 4
			// scene enemies gives 10 entries, and destroyed must reach 10. Convoys are then
			// disabled until ChangeState activates them.
			enemies = FindObjectsOfType<EnemyController>();
			List<GameObject> enemyObjects = new List<GameObject>();

			for (int i = 0; i < enemiConvoys.Length; i++)
			{
				EnemyConvoyManager enemyConvoy = enemiConvoys[i] as EnemyConvoyManager;
				if (enemyConvoy)
				{
					for (int r = 0; r < enemyConvoy.respawnCount; r++)
					{
						for (int m = 0; m < enemyConvoy.members.Length; m++)
							enemyObjects.Add(enemyConvoy.members[m]);
					}
				}
				enemiConvoys[i].gameObject.SetActive(false);
			}

			for (int i = 0; i < enemies.Length; i++)
				enemyObjects.Add(enemies[i].gameObject);

			enemies = new EnemyController[enemyObjects.Count];
			for (int i = 0; i < enemies.Length; i++)
				enemies[i] = enemyObjects[i].GetComponent<EnemyController>();

			enemyObjects.Clear();
		}
		else if (mission.Mode == Mission.eMissionMode.PrecisionStrike)
		{
			// Keeps only enemies flagged mustBeDestroyed. If none are flagged, enemies becomes
			// null, and the goal checks that need a non-null list cannot pass.
			enemies = FindObjectsOfType<EnemyController>();
			List<EnemyController> targets = new List<EnemyController>();

			for (int i = 0; i < enemies.Length; i++)
			{
				if (enemies[i].mustBeDestroyed)
					targets.Add(enemies[i]);
			}

			if (targets.Count > 0)
				enemies = targets.ToArray();
			else
				enemies = null;

			for (int i = 0; i < enemiConvoys.Length; i++)
				enemiConvoys[i].gameObject.SetActive(false);

			targets.Clear();
		}
		else if (mission.Mode == Mission.eMissionMode.CloseAirSupport || mission.Mode == Mission.eMissionMode.Escort || mission.Mode == Mission.eMissionMode.AttackSupply)
		{
			// Close-air-support style missions look up the object to defend here; its health later
			// becomes the HUD counter.
			enemies = FindObjectsOfType<EnemyController>();
			toBeDefended = FindObjectOfType<TargetOjectContainer>();

			for (int i = 0; i < enemiConvoys.Length; i++)
				enemiConvoys[i].gameObject.SetActive(false);
		}

		// The HUD is created hidden and shown later through ShowHud.
		InitHUD();
		ShowHud(false);
		radar = hud.gameObject.GetComponentInChildren<Radar>();

		switch (mission.Mode)
		{
			case Mission.eMissionMode.Soldier:
			case Mission.eMissionMode.Cargo:
			case Mission.eMissionMode.Convoj:
			case Mission.eMissionMode.Deploy:
			case Mission.eMissionMode.Build:
			case Mission.eMissionMode.DeployFastRope:
				// Goal total per mode. For transport modes it is the number of items to deliver, 0
				// if none were found.
				hud.SetSavedMax(soldiers == null ? 0 : soldiers.Length);
				break;
			case Mission.eMissionMode.SearchAndDestroy:
				hud.SetSavedMax(enemies == null ? 0 : enemies.Length);
				break;
			case Mission.eMissionMode.PrecisionStrike:
				int targetCount = 0;
				for (int i = 0; enemies != null && i < enemies.Length; i++)
				{
					if (enemies[i].mustBeDestroyed)
						targetCount++;
				}
				hud.SetSavedMax(targetCount);
				break;
			case Mission.eMissionMode.CloseAirSupport:
				// Uses the defended object's current health for now; ChangeState(inprogress)
				// replaces this with its full health.
				hud.SetSavedMax((int)toBeDefended.GetHealth());
				break;
			case Mission.eMissionMode.Escort:
			case Mission.eMissionMode.AttackSupply:
				// Adds up every target convoy's members and hides the convoys until play starts.
				// In AttackSupply they are marked as wanted enemies. In Escort, saved starts at
				// the member count and goes down as friendly jeeps are lost.
				int convoyMembers = 0;
				for (int i = 0; i < targetConvoys.Length; i++)
				{
					convoyMembers += targetConvoys[i].members.Length;
					targetConvoys[i].gameObject.SetActive(false);

					if (mission.Mode == Mission.eMissionMode.AttackSupply)
						targetConvoys[i].SetRelation(eRelation.eR_WantedEnemy);
				}
				hud.SetSavedMax(enemies == null ? 0 : convoyMembers);

				if (mission.Mode == Mission.eMissionMode.Escort)
				{
					saved = convoyMembers;
					hud.SetSavedAct(saved);
				}
				break;
		}

		// Cargo slots shown on the HUD: 4 for fast-rope deployment, 1 for sling cargo and Build,
		// otherwise the helicopter's Slots value.
		if (mission.Mode == Mission.eMissionMode.DeployFastRope)
			hud.SetHeliMax(4);
		else if (mission.Mode == Mission.eMissionMode.Build || mission.Mode == Mission.eMissionMode.Cargo)
			hud.SetHeliMax(1);
		else
			hud.SetHeliMax(helicopter.Info.Slots);

		isHeliAlive = true;

		// Plays from level 6 onward are counted. The failure path uses this count to show the
		// offer popup on every fifth play.
		if (mission.Level >= 6 && TimeManager.Instance)
			TimeManager.Instance.playTimes++;

		hud.SetHeliAct(0);
		xF = 0f;
		yF = 0f;

		// With a weather object, it is attached in front of the camera and the first wind change
		// is scheduled 3–5 seconds ahead. Without one, the light is set to full intensity.
		if (thunder)
		{
			thunder.transform.parent = CGame.mainCamera.transform;
			thunder.transform.localPosition = new Vector3(0f, 2f, 5f);
			windTime = Time.time + Random.Range(3f, 5f);
		}
		else
		{
			CGame.Instance.LightIntensity = 1f;
		}

		// dogtags already collected on this level
		List<int> collectedPlaces = new List<int>();
		// Reads the collected places from the first dogtag record whose level matches this
		// mission. With showAllDogtags the list is cleared, so every place counts as uncollected.
		foreach (DogtagData data in User.dogtagData)
		{
			if (data.level == mission.Level)
			{
				foreach (int place in data.places)
					collectedPlaces.Add(place);
				break;
			}
		}

		if (User.showAllDogtags)
			collectedPlaces.Clear();

		for (int i = 0; i < dogtagPlaces.Count; i++)
		{
			if (!collectedPlaces.Contains(i))
				currentDogtagPlaces.Add(i);
		}

		int visibleDogtags;
		int placeCount;
		// When the stored value under this key equals the checked number, every place is used
		// whether collected or not, and no random removal happens.
		if (PlayerPrefs.GetInt("S_A_D", 0) == 548)
		{
			collectedPlaces = new List<int>();
			visibleDogtags = dogtagPlaces.Count;
			placeCount = dogtagPlaces.Count;

			currentDogtagPlaces = new List<int>();
			for (int i = 0; i < dogtagPlaces.Count; i++)
				currentDogtagPlaces.Add(i);
		}
		else
		{
			// Normally a level holds 5 dogtags in total, counting ones already collected.
			visibleDogtags = 5;
			placeCount = currentDogtagPlaces.Count;
		}

		if (User.showAllDogtags)
		{
			visibleDogtags = currentDogtagPlaces.Count;
			placeCount = currentDogtagPlaces.Count;
		}

		// Removes random places until collected plus spawned equals visibleDogtags. Example: 12
		// places with 3 collected leaves 9 current; the loop runs i = 2..8, removes 7 and leaves
		// 2, so 3 + 2 = 5. Removals that would go past an empty list are skipped by the Count
		// check, because Random.Range(0, 0) returns 0.
		for (int i = visibleDogtags - collectedPlaces.Count; i < placeCount; i++)
		{
			int index = Random.Range(0, currentDogtagPlaces.Count);
			if (currentDogtagPlaces.Count > index)
				currentDogtagPlaces.RemoveAt(index);
		}

		for (int i = 0; i < currentDogtagPlaces.Count; i++)
		{
			// Each dogtag is parented at its place and tagged with its place and level so that
			// collecting it can be recorded.
			Dogtag dogtag = Instantiate(Storage.Instance.p_dogtag);
			dogtag.transform.parent = dogtagPlaces[currentDogtagPlaces[i]].transform;
			dogtag.transform.localPosition = new Vector3(0f, 0f, 0f);
			dogtag.placeIndex = currentDogtagPlaces[i];
			dogtag.levelIndex = mission.Level;
		}

		radar = hud.gameObject.GetComponentInChildren<Radar>();
		// Stored level is at least 2, so early levels report as 2.
		User.LastLevelPlayed = mission.Level < 2 ? 2 : mission.Level;
	}

	/// <summary>
	/// Gamepad shoulder-button variant of the thrust mapping: L2 and R2 together climb at
	/// 1.5·yForce, and either one alone steers with normal thrust. The stick then sets a heading
	/// goal on whichever axis is larger, with the same wrap-by-4 rule as the touch and key
	/// handlers.
	/// </summary>
	void Controller()
	{
		if(Input.GetButton("L2") && Input.GetButton("R2"))
		{
			xF = 0;
			yF = (yForce * 1.5f);
		}
		else if(Input.GetButton("L2"))
		{
			xF = 1;
			yF = yForce;
		}
		else if(Input.GetButton("R2"))
		{
			xF = -1;
			yF = yForce;
		}
		else
		{
			xF = 0;
			yF = 0;
		}

        //if using stick
        float x = Input.GetAxis("Horizontal");
        // Dead zone of 0.01 on each axis. Horizontal right gives goalX 1 and left gives 3;
        // vertical up gives 0 and down gives 2.
        float y = Input.GetAxis("Vertical");
        if (x != 0 || y != 0)
        {
            if (Mathf.Abs(x) > Mathf.Abs(y))
            {
                if (x > 0.01)
                {
                    goalX = 1f;
                    if (X > 3f)
                        X -= 4f;
                    turningHalf = Mathf.Abs(goalX - X) * 0.5f;
                }
                if (x < -0.01)
                {
                    goalX = 3f;
                    if (X < 1)
                        X += 4f;
                    turningHalf = Mathf.Abs(goalX - X) * 0.5f;
                }
            }
            else
            {
                if (y > 0.01f)
                {
                    goalX = 0;
                    if (X > 2f)
                        X -= 4f;
                    turningHalf = Mathf.Abs(goalX - X) * 0.5f;
                }
                if (y < -0.01f)
                {
                    goalX = 2f;
                    turningHalf = Mathf.Abs(goalX - X) * 0.5f;
                }
            }
         }
    }
	 
    /// <summary>
    /// Frames to ignore input after a checkpoint load; LoadCheckpoint sets it to 5. It drops by one
    /// per in-progress frame, and while it is positive Update returns before any input or heading
    /// logic.
    /// </summary>
    int unableControl = 0;
	void Update() 
	{
        // Only counts down while in progress, so any pause between the load and play keeps
        // controls locked.
        if (State == eState.inprogress) unableControl--;
        if (unableControl > 0) return;

        if (!CGame.popupLayer.IsWaitGUIOpen() && State == eState.inprogress)
		{
            // Input, wind and HUD updates pause while a wait screen or the checkpoint panel is
            // shown.
            if (CGame.popupLayer.checkpointGUI == null || !CGame.popupLayer.checkpointGUI.Panel.activeInHierarchy)
            {
                if (Tutorial.isInputEnabled == true)
                {
                    if (deviceID == 0)
                    {	
                        // Touch thrust: one finger on the right half steers right (xF -1) and on
                        // the left half steers left. With two or more fingers, one on each half
                        // climbs at 1.5·yForce; two on the same half leave xF and yF at their
                        // previous values.
                        if(Input.touchCount == 0)
                        {
                            xF = 0f;
                            yF = 0;
                        }
                        else if(Input.touchCount == 1)
                        {
                            //steering right
                            if(Input.GetTouch(0).position.x > Screen.width/2f)
                            {
                                xF = -1f;
                                yF = yForce;
                            }
                            //steering left
                            else
                            {
                                xF = 1f;
                                yF = yForce;
                            }
                        }
                        else if(Input.touchCount >= 2)
                        {
                            if(Input.GetTouch(0).position.x > Screen.width/2f && Input.GetTouch(1).position.x <= Screen.width/2f)
                            {
                                xF = 0f;
                                yF = yForce*1.5f;
                            }
                            else if(Input.GetTouch(1).position.x > Screen.width/2f && Input.GetTouch(0).position.x <= Screen.width/2f)
                            {
                                xF = 0f;
                                yF = yForce*1.5f;
                            }
                        }
                    }
                    else if (deviceID == 1)
                    {
                        //kontroller
                        if (control == cMode.Tap)
                        {
                            //up
                            if (Input.GetKeyDown(KeyCode.A) && Input.GetKeyDown(KeyCode.D))
                            {
                                // Keyboard: A is left (xF 1) and D is right (xF -1). Both together
                                // climb at 1.5·yForce. In Tap mode both must go down on the same
                                // frame to count.
                                xF = 0f;
                                yF = (yForce * 1.5f);
                            }
                                //left
                            else if (Input.GetKeyDown(KeyCode.A))
                            {
                                xF = 1;
                                yF = yForce;
                            }
                                //right
                            else if (Input.GetKeyDown(KeyCode.D))
                            {
                                xF = -1;
                                yF = yForce;
                            }
                            else
                            {
                                xF = 0;
                                yF = 0f;
                            }
                        }
                        else if (control == cMode.Hold)
                        {
                            //up
                            if (Input.GetKey(KeyCode.A) && Input.GetKey(KeyCode.D))
                            {
                                xF = 0f;
                                yF = (yForce * 1.5f);
                            }
                                //left
                            else if (Input.GetKey(KeyCode.A))
                            {
                                xF = 1f;
                                yF = yForce;
                            }
                                //right
                            else if (Input.GetKey(KeyCode.D))
                            {
                                xF = -1f;
                                yF = yForce;
                            }
                            else
                            {
                                xF = 0f;
                                yF = 0;
                            }
                        }
                    }
					else if (deviceID == 2)
					{
						#region Controller
						//kontroller
						if(control == cMode.Tap)
						{
							//up
                            if (ControlManager.GetButton(ControlManager.eControlButton.LEFT, true) && ControlManager.GetButton(ControlManager.eControlButton.RIGHT, true))
							{
								// Gamepad LEFT and RIGHT map the same way as A and D.
								xF = 0f;
								yF = (yForce * 1.5f);
							}
							//left
                            else if (ControlManager.GetButton(ControlManager.eControlButton.LEFT, true))
							{
								xF = 1;
								yF = yForce;
							}
							//right
                            else if (ControlManager.GetButton(ControlManager.eControlButton.RIGHT, true))
							{
								xF = -1;
								yF = yForce;
							}
							else
							{
								xF = 0;
								yF = 0f;
							}
						}
						else if(control == cMode.Hold)
						{
							//up
                            if (ControlManager.GetButton(ControlManager.eControlButton.LEFT, true) && ControlManager.GetButton(ControlManager.eControlButton.RIGHT, true))
							{
								xF = 0f;
								yF = (yForce * 1.5f);
							}
							//left
                            else if (ControlManager.GetButton(ControlManager.eControlButton.LEFT, true))
							{
								xF = 1;
								yF = yForce;
							}
							//right
                            else if (ControlManager.GetButton(ControlManager.eControlButton.RIGHT, true))
							{
								xF = -1;
								yF = yForce;
							}
							else
							{
								xF = 0;
								yF = 0;
							}
                        }
                        #endregion
                    }
				}
				else
				{
					// While the tutorial blocks input, thrust is held at zero.
					xF = 0f;
					yF = 0f;
				}
							
				// Keeps health within 0..maxHealth each frame, whatever direct writes did.
				health = Mathf.Clamp(health, 0, maxHealth);

				if(thunder)
				{
					// When the scheduled time passes, the wind reverses. Each new acceleration has
					// the opposite sign of the last, and the next change is 3–5 seconds away by
					// default.
					if(Time.time > windTime)
					{
						changeWind = true;
					}
					if(changeWind)
					{
						changeWind = false;
						
						windAcceleration = windAcceleration > 0 ? - Random.Range(100f, 200f) : Random.Range(100f, 200f);
						windTime = Time.time + Random.Range(minWindChangeTime, maxWindChangeTime);
						
						Logger.Log("windAcceleration: " + windAcceleration);
					}
					
					// Example: acceleration 150, WindTurnSpeed 3 and a 0.02 s frame change
					// windSpeed by 9 that frame.
					windSpeed += windAcceleration * Time.deltaTime * WindTurnSpeed;

					windSpeed = Mathf.Clamp(windSpeed, -maxWindSpeed, maxWindSpeed);
					
					foreach(GameObject p in flag)
					{
						// Wave speed is |windSpeed|/1000 + 1, so at the default limit of 1000 the
						// flags wave at double speed.
						p.GetComponent<Animation>()["wave"].speed = Mathf.Abs(windSpeed * 0.001f) + 1f;
					}
					
					foreach(Transform p in flagPos)
					{
						// Flags turn toward a yaw of 0° for positive wind and -180° for negative
						// wind, faster when the wind is accelerating harder.
						p.localEulerAngles = new Vector3(p.localEulerAngles.x, 
										Mathf.LerpAngle(p.localEulerAngles.y, 90f * Mathf.Sign(windSpeed) - 90f, Time.deltaTime * (Mathf.Abs(windAcceleration) * 0.01f)), 
										p.localEulerAngles.z);
					}
					
					// Rain stops below y = 0 and resumes above it, which is checked every frame.
					if(helicopter.transform.position.y < 0 && !thunder.rain.isStopped)
						thunder.rain.Stop();
					else if(helicopter.transform.position.y >  0 && thunder.rain.isStopped)
						thunder.rain.Play();
				}
				
				if(hud != null) 
				{	
				    // Health bar fraction; maxHealth is set from the helicopter in
				    // ChangeHelicopter.
				    hud.SetLife(LifeRatio());
					
					// elapsedseconds holds the whole seconds last written, so the timer display
					// updates at most about once a second.
					if(elapsedTime != elapsedseconds)
					{
						hud.SetTime(elapsedTime);
						elapsedseconds = (int)elapsedTime;
					}

					// On-screen control hints are hidden once 5 seconds of play have passed.
					if(elapsedTime >= 5f)
                        hud.HideControlButtons();
                }
						
				elapsedTime += Time.deltaTime;
				alarmTime += Time.deltaTime;
				musicCheckTime += Time.deltaTime;
				// Runs after the timers advance, so musicCheckTime already includes this frame.
				CheckMusic();

	    		if (mission.Mode == Mission.eMissionMode.CloseAirSupport)
	  				hud.SetSavedAct((int)toBeDefended.GetHealth());
            }
		}

        // Values before this frame's input, used to undo a turn that validDirection forbids.
        float currentGoalX = goalX;
        float currentX = X;

        // Ambient and warfare events are placed at the camera. The warfare "Distance" parameter is
        // the helicopter-to-camera distance clamped to 0..20.
        if (audio_warfare != null)
        {
            audio_warfare.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(CGame.mainCamera.transform.gameObject));
        }

        if (audio_ambient != null)
        {
            audio_ambient.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(CGame.mainCamera.transform.gameObject));
        }

        if (audio_warfare_distance != null)
        {
            audio_warfare_distance.setValue(Mathf.Clamp(Vector3.Distance( helicopter.transform.position, CGame.mainCamera.transform.position), 0f, 20f));
        }

        // Swipe threshold of an eighth of the screen width. Example: 1080 px wide needs a 135 px
        // swipe.
        float minimalMagnitude = Screen.width * 0.125f;

        #region Touch Controls
        // Add touch control
        if (!CGame.popupLayer.IsWaitGUIOpen() && State == eState.inprogress)
        {
            if (CGame.popupLayer.checkpointGUI == null || !CGame.popupLayer.checkpointGUI.Panel.activeInHierarchy)
            {
                float maxExtremeX = 0;
                float maxExtremeY = 0;

                if (Input.touchCount > 0)
                {
                    // For each finger, the axis of its movement this frame decides whether its
                    // offset from its half's anchor counts as horizontal or vertical. The largest
                    // offset on each axis across all fingers is kept.
                    for (int i = 0; i < Input.touches.Length; i++)
                    {
                        bool left = Input.touches[i].position.x < Screen.width * 0.5f;

                        // A new touch sets the anchor for its half of the screen, so both halves
                        // can swipe on their own.
                        if (Input.touches[i].phase == TouchPhase.Began)
                        {
                            if (left)
                                firstTouchLeft = Input.touches[i].position;
                            else
                                firstTouchRight = Input.touches[i].position;
                        }

                        float pointerExtreme;

                        if (Mathf.Abs(Input.touches[i].deltaPosition.x) > Mathf.Abs(Input.touches[i].deltaPosition.y))
                        {
                            //horizontal movement

                            float deltaX = left ? Input.touches[i].position.x - firstTouchLeft.x : Input.touches[i].position.x - firstTouchRight.x;
                            // Once the offset reaches the threshold the anchor jumps to the
                            // finger, so continued dragging is measured afresh and can fire again.
                            if (Mathf.Abs(deltaX) >= minimalMagnitude)
                            {
                                if (left)
                                    firstTouchLeft.x = Input.touches[i].position.x;
                                else
                                    firstTouchRight.x = Input.touches[i].position.x;
                            }

                            // The pointer's offset is stored even below the threshold; the
                            // threshold is applied again when choosing a heading.
                            pointerExtreme = deltaX;

                            if (Mathf.Abs(maxExtremeX) < Mathf.Abs(pointerExtreme))
                                maxExtremeX = pointerExtreme;
                        }
                        else
                        {
                            //vertical movement

                            float deltaY = left ? Input.touches[i].position.y - firstTouchLeft.y : Input.touches[i].position.y - firstTouchRight.y;
                            pointerExtreme = deltaY;

                            if (Mathf.Abs(deltaY) >= minimalMagnitude)
                            {
                                if (left)
                                    firstTouchLeft.y = Input.touches[i].position.y;
                                else
                                    firstTouchRight.y = Input.touches[i].position.y;
                            }

                            if (Mathf.Abs(maxExtremeY) < Mathf.Abs(pointerExtreme))
                                maxExtremeY = pointerExtreme;
                        }
                    }

                    // The stronger axis wins. Swiping right gives goalX 3 and left gives 1; up
                    // gives 0 and down gives 2. Example: X = 0.5 and goal 3 shifts X to 4.5, so
                    // the turn covers 1.5 instead of 2.5.
                    if (Mathf.Abs(maxExtremeX) > Mathf.Abs(maxExtremeY))
                    {
                        if (maxExtremeX > minimalMagnitude)
                        {
                            goalX = 3f;
                            if (X < 1)
                                X += 4f;
                            turningHalf = Mathf.Abs(goalX - X) * 0.5f;
                        }
                        if (maxExtremeX < -minimalMagnitude)
                        {
                            goalX = 1f;
                            if (X > 3f)
                                X -= 4f;
                            turningHalf = Mathf.Abs(goalX - X) * 0.5f;
                        }
                    }
                    else
                    {
                        if (maxExtremeY > minimalMagnitude)
                        {
                            goalX = 0;
                            if (X > 2f)
                                X -= 4f;
                            turningHalf = Mathf.Abs(goalX - X) * 0.5f;
                        }
                        if (maxExtremeY < -minimalMagnitude)
                        {
                            goalX = 2f;
                            turningHalf = Mathf.Abs(goalX - X) * 0.5f;
                        }
                    }
                }

                // Desktop shortcuts that fire on key release: LeftShift gives goal 1, RightShift
                // gives 3, LeftAlt gives 2 and Space gives 0.
                if (Input.GetKeyUp(KeyCode.LeftShift))
                {
                    goalX = 1f;
                    if (X > 3f)
                        X -= 4f;
                    turningHalf = Mathf.Abs(goalX - X) * 0.5f;
                }

                if (Input.GetKeyUp(KeyCode.RightShift))
                {
                    goalX = 3f;
                    if (X < 1)
                        X += 4f;
                    turningHalf = Mathf.Abs(goalX - X) * 0.5f;
                }
                if (Input.GetKeyUp(KeyCode.LeftAlt))
                {
                    goalX = 2f;
                    turningHalf = Mathf.Abs(goalX - X) * 0.5f;
                }

                if (Input.GetKeyUp(KeyCode.Space))
                {
                    goalX = 0;
                    if (X > 2f)
                        X -= 4f;
                    turningHalf = Mathf.Abs(goalX - X) * 0.5f;
                }
            }
        }
        #endregion

		// Direction lock: a new goal that doesn't match validDirection is undone, along with any
		// wrap applied to X.
		if (validDirection > -1 && goalX != validDirection)
		{
            goalX = currentGoalX;
	        X = currentX;
		}

        directionChanged = currentGoalX != goalX;
	}
	
	/// <summary>
	/// Tilt-based steering plus drag, used whenever the normal path applies.
	/// </summary>
	void AddForce()
	{
		Vector3 up = hR.transform.up;	
		// delta is the roll away from level. rot maps delta/maxRot, clamped to ±1, onto ±90°.
		// Example: maxRot 30 and delta 15 give 45°, so a sideways force of -sin(45°)·liftForce ≈
		// -0.71·liftForce acts on x.
		float delta = Util.AngleDiffFromZero(hT.localEulerAngles.z) * 1f;
		
		float rot = Mathf.Clamp(delta/maxRot, -1f, 1f) * 90f * Mathf.Deg2Rad;
		
		Vector3 rot_force = new Vector3(Mathf.Sin(rot), 0f, 0f);
		rot_force *= -1 * liftForce;		
		hR.AddForce(rot_force);
		// Only the vertical part of the helicopter's up axis is kept, so lift is applied straight
		// up whatever the tilt, scaled by yF·6·liftForce.
		up.x = 0f;
		up.z = 0f;
		hR.AddForce(up * yF*6f*liftForce);
       
		// With drag d, the added force is velocity.y·(d - 1)·mass; at d = 0 it fully opposes
		// vertical speed. The value is kept for ControllerForce.
		Ydrag = hR.velocity.y * (-1 + hR.drag);
        hR.AddForce(Vector3.up * (Ydrag * hR.mass));

        // When steering against the current sideways motion, the same drag form brakes that
        // motion.
        if (xF != 0) //add x drag
            if (-Mathf.Sign(xF) != Mathf.Sign(hR.velocity.x))
                hR.AddForce(Vector3.right * hR.velocity.x * (-1 + hR.drag) * hR.mass);
	}
	
	public void SetAutoTurn(bool value) { autoTurn = value; }

    float DT;
    int frame = 0;
    /// <summary>
    /// Runs only while the helicopter is alive and the mission in progress: control torque,
    /// levelling, lift and drag. When a weather object exists, wind also pushes sideways with a
    /// force of windSpeed·max(height, 0). Then the heading spring runs, tipping is corrected and
    /// the helicopter is pinned to z = 0. A failed helicopter is held up separately.
    /// </summary>
    void FixedUpdate()
	{
        DT = Time.fixedDeltaTime;

		if (State == eState.inprogress)
		{	
			if(isHeliAlive)
			{
                // The pro control setting applies steering torque only, with no self-levelling.
                // Other settings level the helicopter whenever it isn't in the 1.5× climb.
                if(User.ControlDifficulty == eControl.pro)
                {
                    hR.AddTorque(Vector3.forward * xF * proTorqueForce);
                }
                else
                {
    			    hR.AddTorque(Vector3.forward * xF * torqueForce);

    			    // yF under 1.1·yForce means there is no double-input climb. The levelling
    			    // torque grows linearly with roll up to maxDeTorque at maxRot.
    			    if(yF < yForce*1.1f)
    			    {
    				    float delta = Util.AngleDiffFromZero(hT.localEulerAngles.z);
    				    hR.AddTorque(Vector3.back * Mathf.Sign(delta) * Mathf.Lerp(0f,maxDeTorque, Mathf.Abs(delta) / maxRot));
    			    }
                }
			
		        // The base control force is applied on every difficulty, before AddForce or the
		        // tunnel branch adds more.
		        hR.AddForce(new Vector3(-xF * liftForce, yF*liftForce, 0f));
                
                // In tunnels on amateur, a non-climbing helicopter gets a second force with double
                // vertical thrust plus levelling, instead of the tilt-based AddForce.
                if(isInTunnel && User.ControlDifficulty == eControl.amateur)
                {
                    //if you are in a cave, you can fly only up...
                    if(yF < yForce*1.1f)
                    {
                        hR.AddForce(new Vector3(-xF * liftForce, yF*liftForce*2, 0f));

                        float delta = Util.AngleDiffFromZero(hT.localEulerAngles.z);
				        hR.AddTorque(Vector3.back * Mathf.Sign(delta) * Mathf.Lerp(0f,maxDeTorque, Mathf.Abs(delta) / maxRot));
                    }
                    else
                        AddForce();
                }
                else
                    AddForce();

			}
                        
			//wind simulate
			if (thunder)
				hR.AddForce(Vector3.right * windSpeed * Mathf.Clamp(hT.position.y, 0f, float.MaxValue)); // Should be a RelativeForce ? but works with AddForce		
			
			
			// Height is floored to 0 and offset by 5, so the lowest elevation is 5 and yForce (see
			// its field) stays at 1 near the ground.
			elevation = (hT.position.y < 0 ? 0f : hT.position.y)+5;
			altitude = helicopter.altitude + 5f; 
			yForce = 15 / elevation;
			yForce = Mathf. Clamp(yForce * yForce, 0f, 1f);

            if (!landed)
            {
                // Take-off auto-turn: the goal becomes 3 when moving +x and 1 when moving -x, once
                // speed passes 1. It runs once per take-off.
                if (takeOff && autoTurn)
                {
                    if (Mathf.Abs(hR.velocity.x) > 1)
                    {
                        goalX = Mathf.Sign(hR.velocity.x) + 2f;
                        if (goalX - X > 2f)
                            X += 4f;
                        turningHalf = Mathf.Abs(goalX - X) * 0.5f;
                        takeOff = false;
                    }
                }

                #region touch
                // Heading spring toward goalX; it turns only while airborne. rT's yaw is rewritten
                // from X on each step.
                float turningDistance = (goalX - X);

                if (turningDistance != 0)
                {
                    float turningSign = Mathf.Sign(turningDistance);
                    // The brake term subtracts this step's progress (the previous distance minus
                    // the current one) times turningDamp once within the last half of the turn.
                    turningSpeed += turningAcc * turningSign * DT;

                    //brake around goal heading
                    if (Mathf.Abs(turningDistance) < turningHalf)
                        turningSpeed += -(turningDelta - turningDistance) * turningDamp;

                    X += turningSpeed * DT;
                    rT.localEulerAngles = new Vector3(0, (X - 2f) * -90f, 0);
                }
                // Stored for the next step's braking, even when no turn is under way.
                turningDelta = turningDistance;
                #endregion
            }

            //Prevent the heli from falling over
            float angle = hR.transform.rotation.eulerAngles.y;
            // Anti-tip: yaw and pitch are wrapped to ±180°, converted to radians, and pushed back
            // with torque scaled by the matching inertia. The pitch term is divided by the physics
            // step, so it is much stiffer.
            if (angle > 180)
                angle -= 360;
            angle *= Mathf.Deg2Rad;
            hR.AddTorque(hR.transform.up * (-angle * hR.inertiaTensor.y));
            angle = hR.transform.rotation.eulerAngles.x;
            if (angle > 180)
                angle -= 360;
            angle *= Mathf.Deg2Rad;
            // After this, position z is forced to 0, which keeps play on a 2D plane.
            hR.AddTorque(hR.transform.right * (-angle * hR.inertiaTensor.x / DT));

            //remove left movement				
            hT.position = new Vector3(hT.position.x, hT.position.y, 0f);
		}
		
		// After failure, while the helicopter is still airborne and alive, it is levelled and held
		// near failedHeight. The force per unit mass is (failedHeight - y) plus 9.81 against
		// gravity, so at failedHeight it cancels gravity.
		if (State == eState.failed && !helicopter.isLanded && isHeliAlive)
		{
			float delta = Util.AngleDiffFromZero(hT.localEulerAngles.z);
			hR.AddTorque(Vector3.back * Mathf.Sign(delta) * Mathf.Lerp(0f,maxDeTorque, Mathf.Abs(delta) / maxRot));
			float dy = failedHeight - helicopter.transform.position.y - Physics.gravity.y;
			hR.AddForce(new Vector3(0f, dy * hR.mass, 0f));	//Like the landing gears works, but we can remove it if you want		
		}
	}

	/// <summary>
	/// missionCompleted caches IsMissionCompleted for radar changes. missionComplete is set by
	/// LateUpdate for the convoy and defence modes and is saved with checkpoints.
	/// </summary>
	bool missionCompleted = false;
	public bool missionComplete = false;
	/// <summary>
	/// Delay in seconds after the goal is met before IsMissionCompleted reports true; Reset puts it
	/// back to 2.
	/// </summary>
	float missionCompleteTimer = 2f;
	
	private float failedHeight;
	
	[HideInInspector]
	public int destroyedEnemies = 0; // only tutorial
	/// <summary>
	/// True only when landed in the current safe zone and that zone is tagged BaseZone; success in
	/// most modes waits for this.
	/// </summary>
	public bool isInBaseZone
	{
		get // tag is BaseZone && IsIntouch
		{
            return currentSafeZone && currentSafeZone.tag == "BaseZone" && landed;
		}
	}
	
	/// <summary>
	/// Counts as landed when not steering, with yF at most 1 (any normal thrust, since yForce is at
	/// most 1) and speed under 0.1.
	/// </summary>
	public bool landed { get { return yF <= 1 && xF == 0 && hR.velocity.magnitude < 0.1f; } }
	
	/// <summary>
	/// Once the goal is met, the timer runs down at most once per frame, because LateUpdate clears
	/// frame and the radar calls this twice. After 2 seconds it returns true, and for transport
	/// missions with a live helicopter it plays the soldier success sound.
	/// </summary>
	public bool IsMissionCompleted()
	{	
		bool completed = IsMissionGoalMet();
		if (completed)
		{
			if (frame == 0) // only once per frame
			{
				frame = 1;
				missionCompleteTimer -= Time.deltaTime;
			}
			
			if (missionCompleteTimer <= 0)
			{
				if (!mission.IsAttackMission() && isHeliAlive)
				{
					SoundManager.Instance.PlaySoldierSuccess();
				}
				
                return true;
			}
		}

        return false;
	}

    /// <summary>
    /// Pure goal test for the in-progress state; it doesn't require landing. Example: Deploy with 6
    /// soldiers is met when saved reaches 6.
    /// </summary>
    private bool IsMissionGoalMet()
    {
        if (State == eState.inprogress)
        {
            switch (mission.Mode)
            {
                case Mission.eMissionMode.SearchAndDestroy:
                case Mission.eMissionMode.PrecisionStrike:
                    if (enemies != null && destroyed == enemies.Length)
                    {
                        // On that one mission, meeting the goal also reports an achievement once,
                        // remembered in PlayerPrefs.
                        if (CGame.gameManager.mission.AppLevel == CGame.eApplicationLevel.mission35 && PlayerPrefs.GetInt("WhosTheBoss", 0) != 1 && PluginManager.social != null)
                        {
                            PluginManager.social.ReportAchievement(eAchievement.WhosTheBoss, 100);
                            PlayerPrefs.SetInt("WhosTheBoss", 1);
                        }
                        return true;
                    }
                    break;
                case Mission.eMissionMode.CloseAirSupport:
                    return missionComplete;
                case Mission.eMissionMode.Escort:
                    return missionComplete;
                case Mission.eMissionMode.AttackSupply:
                    return missionComplete;                    
                case Mission.eMissionMode.Deploy:
			    case Mission.eMissionMode.DeployFastRope:
                    // Build is met when the cargos list is empty, so delivery is expected to
                    // remove entries from it.
                    if (soldiers != null && saved == soldiers.Length)
                        return true;
                    break;
                case Mission.eMissionMode.Build:
                    if (cargos != null && cargos.Count == 0)
                        return true;
                    break;
                default:
                    if (soldiers != null)
                    {
                        // The tutorial also needs at least 3 enemies destroyed, counted by
                        // destroyedEnemies.
                        if (CGame.Instance.IsTutorial)
                        {
                            if (saved == soldiers.Length && destroyedEnemies >= 3)
                                return true;
                        }
                        else if (saved == soldiers.Length)
                            return true;
                    }
                    break;
            }
        }

        return false;
    }
    
	
	/// <summary>
	/// When completion changes, every BaseZone is highlighted or unhighlighted and the radar
	/// switches between targets and the landing zone. Otherwise, in transport modes the radar mode
	/// follows the load: full, or carrying everything left, shows the landing zone; partly loaded
	/// alternates. Example: 6 soldiers, 4 saved and 2 aboard gives 6 = 2 + 4, so the landing zone
	/// is shown.
	/// </summary>
	void UpdateRadarMode()
	{
		if (missionCompleted != CGame.gameManager.IsMissionCompleted())
		{
			missionCompleted = CGame.gameManager.IsMissionCompleted();
			
			for (int i = 0; i < safeZones.Length; i++)
			{
				if (safeZones[i].tag == "BaseZone")
					radar.HighLight(safeZones[i].transform, missionCompleted);
			}
			
			if (missionCompleted)
				radar.radarMode = eRadarMode.eRM_ShowLandingZone;
			else
				radar.radarMode = eRadarMode.eRM_ShowTargets;
				
			return;
		}
		
		if (missionCompleted)
			return;
			
		if (mission.Mode == Mission.eMissionMode.Deploy
            || mission.Mode == Mission.eMissionMode.DeployFastRope
			|| mission.Mode == Mission.eMissionMode.Soldier
			|| mission.Mode == Mission.eMissionMode.Cargo) 
		{
			radar.radarMode = eRadarMode.eRM_ShowTargets;
			int carried = helicopter.NumberOfSoldiersAndCargoCarried();
			int fullCapacity = helicopter.NumberOfSoldiersOrCargoCapacity();
			
			if (fullCapacity == carried)
				radar.radarMode = eRadarMode.eRM_ShowLandingZone;
			else if (soldiers.Length == carried + saved)
				radar.radarMode = eRadarMode.eRM_ShowLandingZone;
			else if(carried > 0)
				radar.radarMode = eRadarMode.eRM_Alternating;
		}
		
		if (mission.Mode == Mission.eMissionMode.Build)
		{
			radar.radarMode = eRadarMode.eRM_ShowTargets;
			int carried = helicopter.NumberOfSoldiersAndCargoCarried();
			
			// Build carries one cargo at a time, so one aboard means "go deliver". An empty hook
			// goes back to showing targets.
			if (carried == 1)
				radar.radarMode = eRadarMode.eRM_ShowLandingZone;
			else if (soldiers.Length == carried + saved)
				radar.radarMode = eRadarMode.eRM_ShowLandingZone;
			
			if (carried == 0)
                radar.radarMode = eRadarMode.eRM_ShowTargets;
		}
	}
	
	float myTimer= 0f;
	int frames = 0;
	void LateUpdate()
	{
		// frame is cleared every LateUpdate so IsMissionCompleted can tick its timer once next
		// frame. frames drives the 10-frame HUD refresh.
		frames ++;
		frame = 0;
		if (State == eState.inprogress)
		{
			switch (mission.Mode)
			{
				case Mission.eMissionMode.SearchAndDestroy:
                case Mission.eMissionMode.PrecisionStrike:
					// Success needs every kill plus landing at base. Convoys run in sequence: when
					// the current one is no longer alive it is hidden and the next is shown, and
					// the last one stays.
					if (enemies != null)
					{
						if (destroyed == enemies.Length)
						{
							if (isInBaseZone)
							{
								ChangeState(eState.success);
							}
						}
					
						if (enemiConvoys.Length > 0 && !enemiConvoys[next_EnemyConvoy].IsAlive())
						{
       						if(enemiConvoys.Length-1 > next_EnemyConvoy)
       						{
								enemiConvoys[next_EnemyConvoy].gameObject.SetActive(false);
								enemiConvoys[++next_EnemyConvoy].gameObject.SetActive(true);
							}
						}
					}
					break;
				case Mission.eMissionMode.CloseAirSupport:
				
					// The defence is done once the last convoy is no longer alive. With a single
					// convoy, the first time it isn't alive it is activated and the index moves
					// past it.
					if (next_EnemyConvoy < enemiConvoys.Length && !enemiConvoys[next_EnemyConvoy].IsAlive())
					{
						if (enemiConvoys.Length == 1 && next_EnemyConvoy == 0)
						{
							enemiConvoys[next_EnemyConvoy ++].gameObject.SetActive(true);
						}
						else if (enemiConvoys.Length-1 > next_EnemyConvoy)
						{
							enemiConvoys[next_EnemyConvoy].gameObject.SetActive(false);
							enemiConvoys[++next_EnemyConvoy].gameObject.SetActive(true);
						}
						else
						{
							missionComplete = true;
						}
						
					}				
				    // Losing the defended object fails the mission with its own death type.
				    if (toBeDefended.GetHealth() <= 0)
				    {
						CGame.gameManager.deathType = eDeathType.FriendlyBuildingsDestroyed;
				        ChangeState(eState.failed);
				    }
				    if (missionComplete && isInBaseZone)
					    ChangeState(eState.success);
				    
				break;
				case Mission.eMissionMode.Escort:
					if (!missionComplete)
					{
						
						// Losing any escorted convoy fails the mission. Enemy convoys that die
						// refill, and the escort is done once destroyed equals the kill list
						// length.
						for (int i = 0; i < targetConvoys.Length; i++)
						{
							if (!targetConvoys[i].IsAlive())
							{
								CGame.gameManager.deathType = eDeathType.FriendlyConvoyDestroyed;
								ChangeState(eState.failed);
							}
						}
						
						for (int i = 0; i < enemiConvoys.Length; i++)
						{
							if (!enemiConvoys[i].IsAlive())
								enemiConvoys[i].RespawnNewMembers();
						}
						
					   	if (destroyed == enemies.Length)
					    {
							missionComplete = true;
					    }
					}
					else if (isInBaseZone)
					{
						ChangeState(eState.success);
					}
				break;
				case Mission.eMissionMode.AttackSupply:
					if (!missionComplete)
					{
						
						// Done once no target convoy is alive; then a landing at base gives
						// success.
						bool allTargetDestroyed = true;
						for (int i = 0; i < targetConvoys.Length; i++)
						{
							if (targetConvoys[i].IsAlive())
								allTargetDestroyed = false;
						}

						missionComplete = allTargetDestroyed;
					}
					else if (isInBaseZone)
					{
						ChangeState(eState.success);
					}
					break;
				case Mission.eMissionMode.Deploy:
			    case Mission.eMissionMode.DeployFastRope:
				    if (soldiers != null && saved == soldiers.Length)
				    {
					    if (isInBaseZone)
						    ChangeState(eState.success);
				    }
				    break;
				case Mission.eMissionMode.Build:
				    if (cargos != null && cargos.Count == 0)
				    {
				        if (isInBaseZone)
				            ChangeState(eState.success);
				    }
                    // Build shares the sequential enemy-convoy rule with SearchAndDestroy.
                    if (enemiConvoys.Length > 0 && !enemiConvoys[next_EnemyConvoy].IsAlive())
                    {
                        if (enemiConvoys.Length - 1 > next_EnemyConvoy)
                        {
                            enemiConvoys[next_EnemyConvoy].gameObject.SetActive(false);
                            enemiConvoys[++next_EnemyConvoy].gameObject.SetActive(true);
                        }
                    }
					break;
				default:
				    if (soldiers != null)
				    {
                        if (CGame.Instance.IsTutorial)
                        {
                            if (saved == soldiers.Length && isInBaseZone && destroyedEnemies >= 3)
                            {
                                ChangeState(eState.success);
                            }
                        }
					    else if (saved == soldiers.Length && isInBaseZone)
					    {
						    ChangeState(eState.success);
					    }
				    }
					break;
			}

			if (thunder) // wind simulation
			{
                // The weather effect drifts against the wind and tilts with it: it rolls for rain,
                // or turns about y when it is sand.
                thunder.transform.localPosition = new Vector3(-windSpeed * 0.001f, thunder.transform.localPosition.y, thunder.transform.localPosition.z);

                if (!thunder.sand)
				    thunder.transform.localRotation = Quaternion.Euler(0f, 0f, windSpeed * 0.1f);
                else
                    thunder.transform.rotation = Quaternion.Euler(0f, windSpeed * 0.1f, 0f);
            }
			
			myTimer += Time.deltaTime;
			// Cargo count on the HUD is refreshed every 10 frames rather than every frame.
			if(frames >= 10)
			{
				onHeli = helicopter.NumberOfSoldiersAndCargoCarried();
				hud.SetHeliAct(onHeli);

				frames = 0;
			}

			
			
			UpdateRadarMode();
		}
		
		// Re-arms the take-off auto-turn once landed.
		if(!takeOff)
			takeOff = landed;
	}
	
	/// <summary>
	/// Releases this manager's FMOD events and the helicopter's voices when disabled, so they don't
	/// keep playing after the scene goes.
	/// </summary>
	void OnDisable()
	{
		DestroyVoices();
		DestroyMusic();
	}
	
	/// <summary>
	/// Calls GoToHeli(true) on every soldier that hasn't taken a place yet; each soldier object
	/// needs a Soldier component.
	/// </summary>
	public void SendAllSoldiersToHeli()
	{
		for (int i = 0; i < soldiers.Length; i ++)
		{
			if (!soldiers[i].GetComponent<Soldier>().takePlace)
				soldiers[i].GetComponent<Soldier>().GoToHeli(true);
		}
	}
	
	#region indicator
	/// <summary>
	/// The HUD is created as a child of this manager and initialised before Init reads its Radar.
	/// </summary>
	void InitHUD()
	{
		hud = Instantiate(p_HUD);
		hud.transform.SetParent(transform,false);		
		
		hud.transform.localPosition = new Vector3(0f, 0f, 0f);

		hudCanvas = hud.GetComponent<Canvas>();
		hud.Init();
	}
	
	public void ShowHud(bool show)
    {
		hudCanvas.enabled = show;
	}
	
	#endregion
	
	#region MainMethods
	
	/// <summary>
	/// Sets State first, then does the one-time work for the new state. waitToStart has no case.
	/// </summary>
	public void ChangeState(eState newState)
	{
		State = newState;
		
		switch (State)
		{
		// Start or resume play: the HUD counters are refreshed, the current enemy convoy and the
		// target convoys are activated, Build shows only its first cargo, and wind is rescaled.
		// Reset and ContinueGame also come through here.
		case eState.inprogress:
			
			hud.SetSavedAct(saved);
					
			if (mission.Mode == Mission.eMissionMode.CloseAirSupport && enemiConvoys.Length > next_EnemyConvoy)
				enemiConvoys[next_EnemyConvoy].gameObject.SetActive(true);
				
			if (mission.Mode == Mission.eMissionMode.SearchAndDestroy || mission.Mode == Mission.eMissionMode.PrecisionStrike)
			{
    			if(enemiConvoys.Length > next_EnemyConvoy)
    				enemiConvoys[next_EnemyConvoy].gameObject.SetActive(true);
			}
	
			if (mission.Mode == Mission.eMissionMode.SearchAndDestroy || mission.Mode == Mission.eMissionMode.PrecisionStrike || mission.Mode == Mission.eMissionMode.AttackSupply)
				hud.SetSavedAct(destroyed);

			// For Build this uses next_EnemyConvoy, which Reset may have restored to a later
			// convoy.
			if(mission.Mode == Mission.eMissionMode.Build && enemiConvoys.Length > 0)
				enemiConvoys[next_EnemyConvoy].gameObject.SetActive(true);
			
			if (mission.Mode == Mission.eMissionMode.CloseAirSupport)
			  hud.SetSavedMax((int)toBeDefended.GetFullHealth());
			
			if (mission.Mode == Mission.eMissionMode.AttackSupply || mission.Mode == Mission.eMissionMode.Escort)
			{
				for (int i = 0; i < targetConvoys.Length; i++)
				{
					targetConvoys[i].gameObject.SetActive(true);
					
					if (mission.Mode == Mission.eMissionMode.AttackSupply)
						targetConvoys[i].SetRelation(eRelation.eR_WantedEnemy);
				}	
			}

			// Only the first remaining cargo and its first safe zone are active; the rest stay
			// hidden until it is delivered.
			if (mission.Mode == Mission.eMissionMode.Build && cargos.Count > 0)
            {
                cargos[0].SetActive(true);
                cargos[0].GetComponent<Cargo>().safeZones[0].SetActive(true);

                for (int i = 1; i < cargos.Count; i++)
                {
                    cargos[i].SetActive(false);
                    cargos[i].GetComponent<Cargo>().safeZones[0].SetActive(false);
                }
			}

            hud.CollectAmmoTypes();
			hud.SetHeliAct(onHeli);
            hud.UpdateCoins();

			// Wind limit rescaled from the base. Example: 1000 becomes about 133 for Moonpod and
			// Ufo (4/30) and about 667 for Platform (20/30).
			maxWindSpeed = baseMaxWindSpeed;
			if (helicopter.Type == HelicopterInfo.eType.Moonpod)
				maxWindSpeed *= 4f / 30f; // remare: just documenting the origin of this 7.5f

			if (helicopter.Type == HelicopterInfo.eType.Ufo)
				maxWindSpeed *= 4f / 30f; // remare: just documenting the origin of this 7.5f

			if (helicopter.Type == HelicopterInfo.eType.Platform)
				maxWindSpeed *= 20f / 30f;

			// reposition starts true; LoadCheckpoint sets it to false so the checkpoint position
			// isn't overwritten with the start position.
			if (reposition)
				helicopter.transform.position = helicopter.GetInitialPosition();
			
			break;
		case eState.success:
			if (CGame.popupLayer.IsTutorialOpen())
				CGame.popupLayer.CloseTutorialGUI();
				
			UserAnalytics.MissionSuccessEvent(mission.AppLevel);
				
			ShowHud(false);
			
			// Stars: 1 for finishing, plus 1 within the time limit, plus 1 with no continues.
			// Example: inside the limit after one checkpoint reload gives 2.
			Result result = new Result();
			result.mission = mission;
			result.ElapsedTime = elapsedTime;
			result.rewardStars = 1; // 1star once mission is completed
						
			if (result.ElapsedTime <= mission.TimeLimit)
			    result.rewardStars++; // 2stars in mission is completed and the time is less then required
            
			if (continues == 0) 
                result.rewardStars++; // 3stars the same as above plus no heli on land
                		
			// Replaying an earlier level doesn't advance progress.
			if (mission.Level == User.ActLevel)
            {
			    User.ActLevel++;
                User.LastLevelPlayed = User.ActLevel;
            }
				

		    // Bit 1 of the level's rewards means completed before, read before this run sets any
		    // bits. Bits 2 and 4 record the time and no-continue stars.
		    bool completedBefore = (User.Missionrewards[mission.Level] & 1) == 1;
		    result.completedBefore = completedBefore;

            //if not tutorial
            if (mission.AppLevel != CGame.eApplicationLevel.tutorial)
            {
                User.Missionrewards[mission.Level] |= 1;
                User.CurrentMissionrewards = 1;

                if (result.ElapsedTime <= mission.TimeLimit)
                {
                    User.Missionrewards[mission.Level] |= 2;
                    User.CurrentMissionrewards |= 2;
                }

                if (continues == 0)
                {
                    User.Missionrewards[mission.Level] |= 4;
                    User.CurrentMissionrewards |= 4;
                }
            }

            User.CompleteMission(mission.Level, result.ElapsedTime);

			// Replays pay RewardComplete times the replay multiplier, rounded up. Example: 250 ×
			// 0.5 = 125. Collected coins are added on top; the tutorial pays collected coins only.
			int completeReward = Mathf.CeilToInt (mission.RewardComplete * (completedBefore ? CGame.Instance.MissionRewardMultiplier : 1));

            if (mission.AppLevel != CGame.eApplicationLevel.tutorial)
            {
                result.coins = completeReward;
                User.RegisterCoin(collectedCoins + Mathf.CeilToInt(mission.RewardComplete * (completedBefore ? CGame.Instance.MissionRewardMultiplier : 1)));
            }
            else
            {
                result.coins = 0;
                User.RegisterCoin(collectedCoins);
            }

			// Progress is saved before the best time is read back, so BestTime includes this run.
			User.Save(true);

			result.BestTime = User.GetMissionTime(mission.Level);					
			
		    User.gamestartend = true;


            if (PluginManager.social != null)
            {
                User.CheckStarAchi();
            }

			// Finishing a combat mission in a cargo helicopter earns an achievement.
			if (helicopter.Purpose == HelicopterInfo.ePurpose.Cargo && mission.Mode != Mission.eMissionMode.Build 
                && mission.Mode != Mission.eMissionMode.Cargo 
                && mission.Mode != Mission.eMissionMode.Deploy 
                && mission.Mode != Mission.eMissionMode.DeployFastRope 
                && mission.Mode != Mission.eMissionMode.Soldier
				 && PluginManager.social != null)
			{
				PluginManager.social.ReportAchievement(eAchievement.CompleteAttackWithCargo, 100f);
			}

			if (mission.Level == 31 && ironbirdachi && PluginManager.social != null)
			{
				PluginManager.social.ReportAchievement(eAchievement.CompleteLastMissionWithoutRespawn, 100f);
			}

            hud.EmptyAmmoAchi();
            DestroyMusic();

            if (PluginManager.social != null && mission.AppLevel != CGame.eApplicationLevel.tutorial)
            {
                // Leaderboards are matched by the level's enum name. Only runs longer than 10
                // seconds are submitted, in milliseconds.
                string levelName = System.Enum.GetName(typeof(CGame.eApplicationLevel), mission.AppLevel);

                if (result.ElapsedTime > 10 && System.Enum.IsDefined(typeof(eLeaderboard), levelName))
                    PluginManager.social.SubmitScore((eLeaderboard)System.Enum.Parse(typeof(eLeaderboard), levelName), System.Convert.ToInt64(result.ElapsedTime * 1000));
            }

			if(mission.AppLevel == CGame.eApplicationLevel.tutorial)
			{
                StartCoroutine(ShowTutorialSuccessGUI(result));
			}
			else
			{
                // Counts down toward the next rating prompt; the results screen opens after a 1 s
                // delay.
                User.nextRateAsk--;
                StartCoroutine(ShowMissionCompleted(result));
			}
			
			break;
			
		case eState.failed:

            if (CGame.popupLayer.IsTutorialOpen())
				CGame.popupLayer.CloseTutorialGUI();

            // Height at failure, which FixedUpdate uses to hold the wreck up.
            failedHeight = helicopter.transform.position.y;
            
			ShowHud(false);
			Result res = new Result();
			res.mission = mission;
			res.deathType = deathType;
			
			ironbirdachi = false;
            User.gamestartend = true;
					
			UserAnalytics.MissionFailedEvent(mission.AppLevel, res.deathType);
            DestroyMusic();
            
            if (TimeManager.Instance)
            {
                // From level 7 onward, when an offer is pending and the play count is a multiple
                // of 5, the offer popup is shown instead of the failure screen. Example: play 10
                // shows the offer. Without a TimeManager neither screen is started here.
                if (mission.Level <= 6 || !TimeManager.Instance.showOfferPopup || (TimeManager.Instance.showOfferPopup && TimeManager.Instance.playTimes % 5 != 0))
                    StartCoroutine(ShowMissionFailed(res));
                else
                {
                    TimeManager.Instance.showOfferPopup = false;
                    StartCoroutine(ShowOfferPopUp(res));       
                }
			}
			
			if (CGame.gameManager.mission.AppLevel == CGame.eApplicationLevel.tutorial && PluginManager.social != null)
            {
                PluginManager.social.ReportAchievement(eAchievement.DestroyHeliInTutorial, 100f);
			}
			
            // Sling ropes are hidden on failure; ResetRopes brings them back on Reset.
            HideRopes();
			break;
		}
	}
	
	/// <summary>
	/// Marks the current level if every checkpoint was touched, then grants the achievement when
	/// levels 2 through 36 are all marked.
	/// </summary>
	public void AllCheckpointAchi()
	{
		bool allOpen = true;
		
		if (touchedcheckp == allcheckp)
			User.allcheckpoints[mission.Level] = true;
		
        for(int i = 2; i < 37; i++)
        {
            if(!User.allcheckpoints[i])
            {
                allOpen = false;
            }
        }
		
		if(allOpen && PluginManager.social != null)
		{		
			PluginManager.social.ReportAchievement(eAchievement.LandOnEveryCheckpoint, 100f);
		}
	}
	
	IEnumerator ShowTutorialSuccessGUI(Result r)
	{
		yield return new WaitForSeconds(1.0f);
		
		CGame.popupLayer.ShowTutorialSuccessGUI(r);
	}
	
	IEnumerator ShowMissionCompleted(Result r)
	{
		yield return new WaitForSeconds(1.0f);
		
		CGame.popupLayer.ShowMissionCompletedGUI(r);
	}
	
	/// <summary>
	/// After 4 seconds the failure screen opens, then the notification prompt if it was requested
	/// before and no lives are left.
	/// </summary>
	IEnumerator ShowMissionFailed(Result r)
	{
		yield return new WaitForSeconds(4.0f);
		
        CGame.popupLayer.ShowMissionFailedGUI(r);

        if(User.askedForNotification && User.Lifes < 1)
        {
            CGame.popupLayer.ShowNotificationGUI();
        }
	}
	
	IEnumerator ShowOfferPopUp(Result r)
	{
		yield return new WaitForSeconds(4.0f);
		
        CGame.popupLayer.ShowOfferGUI(r);
	}	
	
	/// <summary>
	/// Resumes after failure with the user's current helicopter type; it is rebuilt only if the
	/// type differs. The heading is reset to X = 0 (180°) and the music restarted.
	/// </summary>
	public void ContinueGame()
	{
        ChangeHelicopter(User.ActHelicopterType);
        goalX = 0;
        X = 0;
		
		isHeliAlive = true;

		ChangeState(eState.inprogress);
		
		CGame.gameManager.ShowHud(!disableHUD);
		CGame.cameraManager.mCamera.transform.position = helicopter.transform.position + new Vector3(0f, 0f, -3f);
		CGame.cameraManager.tP = Vector3.zero;
		CGame.cameraManager.ResetTarget();
		StartGame();
		InitMusic();
        
        CGame.gameManager.hud.CollectAmmoTypes();
        CGame.gameManager.hud.SetHeliAct(0);
        onHeli = 0;
	}
	
    bool reposition = true;
	/// <summary>
	/// Restores play at the last checkpoint. It increments continues, which costs the no-continue
	/// star, rebuilds the helicopter in place at the checkpoint's x and y with full health and
	/// parts, resets the ropes or hook, restores extra ammo and locks controls for 5 frames.
	/// Heading returns to X = 2 (0°).
	/// </summary>
	public void LoadCheckpoint()
	{
        reposition = false;
        unableControl = 5;

		continues ++;
		helicopter.gameObject.SetActive(true);

		helicopter.destroyed.SetActive(false);
		helicopter.destroyed.transform.parent = helicopter.transform;
        
        helicopter.playable.SetActive(true);
        helicopter.playable.transform.localPosition = Vector3.zero;
        helicopter.playable.transform.localRotation = Quaternion.Euler(0, 0, 0);
		
		helicopter.transform.position = new Vector3(checkPoint.x, checkPoint.y, helicopter.transform.position.z);
		helicopter.transform.parent = transform;
		
		health = helicopter.maxHealth;
		helicopter.SetIsKilled(false);
		helicopter.ResetParts();
		// Sleep clears the Rigidbody's velocity so the helicopter doesn't carry momentum from the
		// crash.
		hR.Sleep();
		
		hR.transform.rotation = Quaternion.Euler(0, 0, 0);
		
		helicopter.ResetWeapons();
		helicopter.velocity = 0;

        if (mission.Mode == Mission.eMissionMode.DeployFastRope && helicopter.Info.Purpose != HelicopterInfo.ePurpose.Attack)
            CreateRopeCollector();
		else if(helicopter.cargoCollector)
			helicopter.cargoCollector.ResetLocalpositions();
        
		GameManager.SavedAmmo();

        helicopter.SetExtraAmmo(saved_ExtraAmmo);
		
        goalX = 2f;
        X = 2f;
		xF = 0f;
		yF = 0f;
		isHeliAlive = true;
        
        CGame.gameManager.ShowHud(!disableHUD);
        CGame.cameraManager.mCamera.transform.position = helicopter.transform.position + new Vector3(0f, 5f, -5f);
        CGame.cameraManager.tP = helicopter.transform.position;
        CGame.cameraManager.ResetTarget();
        CGame.cameraManager.ResetValues();
        StartGame();
        InitMusic();
        helicopter.InitVoices();

        hud.CollectAmmoTypes();
		Cargo.Xs.Clear();
	}
	
	#endregion
	
	public void StartGame()
	{
	}
	
	/// <summary>
	/// Loads the "coin" prefab on each call and places coinNum copies one unit above the parent,
	/// unrotated. Zero or negative counts do nothing.
	/// </summary>
	public static void CreateCoins(int coinNum, Transform _parent)
    {
        if (coinNum > 0)
        {
            GameObject coin_obj = Resources.Load("coin") as GameObject;

            for (int i = 0; i < coinNum; i++)
            {
                GameObject gb = GameObject.Instantiate(coin_obj);
                gb.transform.parent = _parent;
                gb.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                gb.transform.localPosition = Vector3.up;
            }
        }
    }

    void ContinueFromLastCheckpoint()
    {
    }

    #region moving
    /// <summary>
    /// Direct control input. Tap gives instant velocity changes; Hold gives forces five times as
    /// large in value, applied as continuous force. Does nothing once the helicopter is dead.
    /// </summary>
    public void MoveHeli(float x, float y)
    {
        if (isHeliAlive)
        {
            if (control == cMode.Tap)
            {	
                    
                hR.AddTorque(Vector3.forward * x * 0.05f, ForceMode.VelocityChange);
                hR.AddForce(new Vector3(-x * 0.5f, y * 0.5f, 0f), ForceMode.VelocityChange);
                hR.AddRelativeForce(Vector3.up * y * 3f, ForceMode.VelocityChange);
            }
            else if(control == cMode.Hold)
            {
                hR.AddTorque(Vector3.forward * x * 0.25f, ForceMode.Force);
                hR.AddForce(new Vector3(-x * 2.5f, y * 2.5f, 0f), ForceMode.Force);
                hR.AddRelativeForce(Vector3.up * y * 15f, ForceMode.Force);
            }
        }
    }
    #endregion

    #region Ammo
    //Soldiers
    public void SoldierOnHeli()
    {
        // The first soldier aboard switches the music to its combat state (6). Pickups made while
        // airborne are counted for the user's stats.
        hud.SetHeliAct(onHeli);

        CGame.cameraManager.ResetTarget();
   
        SoundManager.Instance.PlayGUISoilderPickUp();

        if (onHeli == 1 && audio_music_param != null)
            audio_music_param.setValue(6);

        if (!helicopter.isLanded)
            User.PickedUpSoldiersWithoutLanding++;
    }

    public void CargoOnHeli()
    {
        hud.SetHeliAct(onHeli);
        CGame.cameraManager.ResetTarget();

        if (onHeli == 1 && audio_music_param != null)
            audio_music_param.setValue(6);
    }

    public List<HeliWeapon> mainWeapons { get { return helicopter.mainWeapons; } set { helicopter.mainWeapons = value; } }
    public List<HeliWeapon> wingInnerWeapons { get { return helicopter.wingInnerWeapons; } set { helicopter.wingInnerWeapons = value; } }
    public List<HeliWeapon> wingMiddleWeapons { get { return helicopter.wingMiddleWeapons; } set { helicopter.wingMiddleWeapons = value; } }
    public List<HeliWeapon> wingOuterWeapons { get { return helicopter.wingOuterWeapons; } set { helicopter.wingOuterWeapons = value; } }

    /// <summary>
    /// Reads soldiers directly, so it needs Init to have filled that array.
    /// </summary>
    public bool oneSoldierLeft { get { return saved == soldiers.Length - 1; } }

    /// <summary>
    /// Counts a delivery. When the helicopter empties, the music returns to calm (1). Each delivery
    /// also reports one step toward the transport achievement.
    /// </summary>
    public void SoldierSaved(Soldier s)
    {
        saved++;
        hud.SetHeliAct(onHeli);
        hud.SetSavedAct(saved);
        
        if(onHeli == 0 && audio_music_param != null)
            audio_music_param.setValue(1);
            
        if (PluginManager.social != null)
        {
            PluginManager.social.ReportAchievement(eAchievement.Transport200Soldiers, 1f);
        }

        User.SavedSoldiers++;
    }

    public void CargoSaved()
    {
        saved++;
        hud.SetHeliAct(onHeli);
        hud.SetSavedAct(saved);
        
        if(onHeli == 0 && audio_music_param != null)
            audio_music_param.setValue(1);
    }

    /// <summary>
    /// Kill bookkeeping per mode. SearchAndDestroy counts every call but updates the HUD only for
    /// non-Player tags, while Close Air Support and Escort update it only for Player tags.
    /// PrecisionStrike counts only required targets. AttackSupply recounts killed members across
    /// target convoys. destroyedEnemies rises on every call, which is what the tutorial checks.
    /// </summary>
    public void EnemyDestroyed(EnemyController c)
    {
        switch (mission.Mode)
		{
			case Mission.eMissionMode.SearchAndDestroy:
				destroyed ++;
				if(c.tag != "Player")
					hud.SetSavedAct(destroyed);
				break;
			case Mission.eMissionMode.CloseAirSupport:
			case Mission.eMissionMode.Escort:
				destroyed ++;
				if (c.tag == "Player")
					hud.SetSavedAct(destroyed);
				break;
            case Mission.eMissionMode.PrecisionStrike:
                if (c.mustBeDestroyed)
                {
                    destroyed++;

                    if (!CGame.Instance.IsTutorial)
                        hud.SetSavedAct(destroyed);
                }
                    break;
			case Mission.eMissionMode.AttackSupply:
                int deadCargos = 0;
				for (int i = 0; i < targetConvoys.Length; i++)
				{
					deadCargos += targetConvoys[i].GetKilledMemberCount();
				}
				destroyed = deadCargos;
                hud.SetSavedAct(deadCargos);
			break;
		}
        
        CGame.cameraManager.RemoveEnemy(c.transform);
        
        destroyedEnemies++;
    }

    /// <summary>
    /// Jeep losses: AttackSupply counts them as kills. In Escort, a Player-tagged jeep reduces the
    /// surviving escort count.
    /// </summary>
    public void EnemyDestroyed(JeepConvoy c)
    {
        if (mission.Mode == Mission.eMissionMode.AttackSupply)
        {
            destroyed++;
            hud.SetSavedAct(destroyed);
        }
        
		if (mission.Mode == Mission.eMissionMode.Escort && c.tag == "Player")
		{
			saved --;
			hud.SetSavedAct(saved);
		}
        CGame.cameraManager.RemoveEnemy(c.transform);
    }
    #endregion

    /// <summary>
    /// Leaving clears the current zone no matter which zone reports it, so overlapping zones leave
    /// none set.
    /// </summary>
    public void InSafeZone(bool inside, SafeZone zone)
    {
        isInSafeZone = inside;

        if (inside) currentSafeZone = zone;
        else currentSafeZone = null;
    }

    public void InBaseZone(bool inside)
    {
    }

    /// <summary>
    /// Example: health 80, max 100 and plus 30 give 100; negative amounts deal damage, floored at
    /// 0.
    /// </summary>
    public void AddHealth(float plus)
    {
        if (infiniteLives) return;
        
        health = Mathf.Clamp(health + plus, 0, maxHealth);
    }

    public float LifeRatio()
    {
        return health / maxHealth;
    }

    /// <summary>
    /// ammos holds every live projectile, and CheckMusic uses its count to detect combat. Enemy
    /// shots and rockets also go into their own lists.
    /// </summary>
    public void AddAmmo(Ammo ammo)
    {
		if (ammo != null)
		{
			ammos.Add(ammo);
			if (ammo.type == WeaponInfo.eType.Enemy_Shot)
				enemyAmmos.Add(ammo);
			
			if (ammo.type == WeaponInfo.eType.Enemy_Rocket)
				enemyRocketAmmos.Add(ammo);
		}
    }

    /// <summary>
    /// Removes the projectile from each list that holds it; ammo not in a list is ignored.
    /// </summary>
    public void RemoveAmmo(Ammo ammo)
    {
        if (ammos.Contains(ammo))
            ammos.Remove(ammo);
        
        if (enemyAmmos.Contains(ammo))
            enemyAmmos.Remove(ammo);
        
        if (enemyRocketAmmos.Contains(ammo))
            enemyRocketAmmos.Remove(ammo);
    }

    // ROPE SAVING

    class RopeSave
    {
        /// <summary>
        /// Snapshot of one rope segment's world position and rotation.
        /// </summary>
        public Transform _object;
        public Vector3 position;
        public Quaternion rotation;
    }

    List<RopeSave> ropes = new List<RopeSave>();

    /// <summary>
    /// Replaces the saved list with the segments under t. A second call drops the first rope's
    /// entries, so after CreateRopeCollector the list holds the second rope's segments.
    /// </summary>
    void CreateRopeSave(Transform t)
    {
       
        ropes.Clear();
        for (int i = 0; i < t.childCount; i++)
        {
            RopeSave r = new RopeSave();
            r._object = t.GetChild(i);
            r.position = r._object.position;
            r.rotation = r._object.rotation;
            ropes.Add(r);
        }
    }

    void SaveRopes()
    {
        for (int i = 0; i < ropes.Count; i++)
            if (ropes[i]._object)
            {
                ropes[i].position = ropes[i]._object.position;
                ropes[i].rotation = ropes[i]._object.rotation;
            }
    }

    /// <summary>
    /// Puts saved segments back, moved to the helicopter's current x so the rope hangs under it,
    /// and shows them. Skipped for fast-rope missions.
    /// </summary>
    void ResetRopes()
    {
        if (mission.Mode != Mission.eMissionMode.DeployFastRope)
        {
            for (int i = 0; i < ropes.Count; i++)
                if (ropes[i]._object)
                {
                    Vector3 pos = ropes[i].position;
                    pos.x = helicopter.transform.position.x;

                    ropes[i]._object.position = pos;
                    ropes[i]._object.rotation = ropes[i].rotation;
                    ropes[i]._object.gameObject.SetActive(true);
                }
        }
    }

    void HideRopes()
    {
        if (mission.Mode != Mission.eMissionMode.DeployFastRope)
        {
            for (int i = 0; i < ropes.Count; i++)
                if (ropes[i]._object)
                {
                    ropes[i]._object.gameObject.SetActive(false);
                }
        }
    }
    #region save between level

    /// <summary>
    /// Builds two fast-rope lines from prefab index 3, with hooks set to side 1 and side -1. A
    /// SoldierCollector is attached to each hook, reusing the helicopter's existing ones when
    /// present, and each hook model takes its collector's tag.
    /// </summary>
    void CreateRopeCollector()
    {
		    int ropeID = 3;
	            rope = Instantiate(ropePrefabs[ropeID], helicopter.transform.position - helicopter.transform.up * 0.8f, this.transform.rotation);
	            helicopter.ropeSoldier1 = rope;

	            Transform hookModel = rope.transform.Find("hook").Find("hookModel");
	            hookModel.parent.GetComponent<CargoCollector>().SetSide(1);
	            hookModel.parent.GetComponent<CargoCollector>().ResetLocalpositions();

                GameObject collector = null;
                if (helicopter.ropeSoldierCollector1 == null)
                    collector = Instantiate(Resources.Load("RopeCollector")) as GameObject;
                else
                {
                    collector = helicopter.ropeSoldierCollector1.gameObject;
                    collector.transform.rotation = Quaternion.Euler(0,0,0);
                }
                
				hookModel.transform.tag = collector.transform.tag;
				collector.transform.parent = hookModel;
	                collector.transform.localPosition = Vector3.zero;
	            helicopter.ropeSoldierCollector1 = collector.GetComponent<SoldierCollector>();
                CreateRopeSave(rope.transform);

                rope = Instantiate(ropePrefabs[ropeID], helicopter.transform.position - helicopter.transform.up * 0.8f, this.transform.rotation);
	            helicopter.ropeSoldier2 = rope;
                 hookModel = rope.transform.Find("hook").Find("hookModel");
                hookModel.parent.GetComponent<CargoCollector>().SetSide(-1);
                hookModel.parent.GetComponent<CargoCollector>().ResetLocalpositions();

                if (helicopter.ropeSoldierCollector2 == null)
                    collector = Instantiate(Resources.Load("RopeCollector")) as GameObject;
                else
                {
                    collector = helicopter.ropeSoldierCollector2.gameObject;
                    collector.transform.rotation = Quaternion.Euler(0, 0, 0);
                }

                hookModel.transform.tag = collector.transform.tag;
				collector.transform.parent = hookModel;
                    collector.transform.localPosition = Vector3.zero;
	            helicopter.ropeSoldierCollector2 = collector.GetComponent<SoldierCollector>();
				CreateRopeSave(rope.transform);
    }

    /// <summary>
    /// When the type matches, the existing helicopter is moved to the start point (0, 1, 0), or to
    /// the checkpoint after a failure; otherwise the helicopter is rebuilt.
    /// </summary>
    public void ResetHelicopterForStart(HelicopterInfo.eType type)
    {
        if (helicopter != null && helicopter.Type == type)
        {
            helicopter.transform.position = new Vector3(0, 1, 0);
            helicopter.transform.rotation = transform.rotation;

            if(State == eState.failed)
                helicopter.transform.position = new Vector3(checkPoint.x, checkPoint.y, helicopter.transform.position.z);

            helicopter.transform.parent = transform;
        }
        else
        {
            ChangeHelicopter(type);
        }
    }    
    
	/// <summary>
	/// Rebuilds the helicopter: the old one and any wreck detached from it are destroyed, the new
	/// one is spawned and reparented, its rope or hook is built, references and tuning are cached,
	/// health is refilled and weapons are refitted. Asking for the current type returns at once.
	/// </summary>
	public void ChangeHelicopter(HelicopterInfo.eType type)
	{
		if (helicopter != null && type == helicopter.Type) return;
		
        // remove the previously choosen helicopter
        if (helicopter != null)
        {
            // destroyed object is instantiated on the previous helicopter, we would need to move it to the new helicopter, so we just remove the prev destroyed object
            if(helicopter.destroyed.transform.parent == null)
            {
                // A wreck with no parent has been detached from the old helicopter, so destroying
                // the helicopter alone would leave it behind.
                Destroy(helicopter.destroyed.gameObject);
            }
            
            Destroy(helicopter.gameObject);
            helicopter = null;
        }

        //Null type can not occure with the new selection method, but it happens, we should care about null heli later, currently a heli is created all the time with fallback to choose Sokol if anything wrong happen
        if (type != HelicopterInfo.eType.None)
        {
            // clone the choosen helicopter
            helicopter = Instantiate(Storage.Instance.GetHelicopterPrefab(type), new Vector3(0f, 1f, 0f), transform.rotation);
            User.ActHelicopterType = type;
            helicopter.transform.position = helicopter.GetInitialPosition();

            // After a failure, the new helicopter spawns at the checkpoint's x and y instead of
            // its start position.
            if (State == eState.failed)
                helicopter.transform.position = new Vector3(checkPoint.x, checkPoint.y, helicopter.transform.position.z);
            
            helicopter.transform.parent = transform;
        }

        // if no heli is chosen or creation of instance failed, fallback to Sokol (should be tested after ChooseHeliLevel selection method implementation)
        if (helicopter == null)
        {
            // If nothing was created (type None or a failed spawn), the method recurses with
            // Sokol, which then takes the normal path.
            type = HelicopterInfo.eType.Sokol;
            ChangeHelicopter(HelicopterInfo.eType.Sokol);
            return;
        }

        helicopter.ExtraAmmo = CGame.gameManager.ExtraAmmoMultiplier;

        if (rope != null)
        {
            Destroy(rope.gameObject);
            rope = null;
        }

        //if Heli is created
        if (mission.Mode == Mission.eMissionMode.Cargo || mission.Mode == Mission.eMissionMode.Build || mission.Mode == Mission.eMissionMode.DeployFastRope)
        {
            // Sling-cargo and Build missions get a single rope from prefab index 1, whose hook is
            // the cargo collector. Fast-rope missions get the two soldier ropes unless the
            // helicopter is an attack type.
            int ropeID = 1;

            if (mission.Mode != Mission.eMissionMode.DeployFastRope)
            {
                rope = Instantiate(ropePrefabs[ropeID], helicopter.transform.position - helicopter.transform.up * 0.8f, this.transform.rotation);
                helicopter.cargoCollector = rope.transform.Find("hook").GetComponent<CargoCollector>();
                helicopter.cargoCollector.ResetLocalpositions();
                CreateRopeSave(rope.transform);
            }
            else if (helicopter.Info.Purpose != HelicopterInfo.ePurpose.Attack)
            {
                CreateRopeCollector();
            }
        }
        
        
        hT = helicopter.transform;
        hR = helicopter.GetComponent<Rigidbody>();
        rT = helicopter.playable.transform;
        
        liftForce = helicopter.liftForce;
        torqueForce = helicopter.torqueForce;
        proTorqueForce = helicopter.proTorqueForce;
        maxRot = helicopter.maxRot;
        maxDeTorque = helicopter.maxDeTorque;
        maxHealth = helicopter.maxHealth;
        
        // Health is refilled on every helicopter change.
        health = maxHealth;
        
        CGame.cameraManager.SetHelicopterParams();

        // Outside the tutorial the user's loadout is fitted, with a door gun for cargo
        // helicopters. The tutorial fits a fixed set.
        if (!CGame.Instance.IsTutorial)
        {
            if (helicopter.Purpose == HelicopterInfo.ePurpose.Cargo)
                ChangeWeapon(User.ActDoorWeaponType);
            else
                ChangeWeapon(User.ActMainWeaponType);

            ChangeWingInnerWeapon(User.ActWingInnerWeaponType);
            ChangeWingMiddleWeapon(User.ActWingMiddleWeaponType);
            ChangeWingOuterWeapon(User.ActWingOuterWeaponType);
        }
        else
        {
            if (helicopter.Purpose == HelicopterInfo.ePurpose.Cargo)
                ChangeWeapon(WeaponInfo.eType.MinimiDoorMounted);
            else
                ChangeWeapon(WeaponInfo.eType.M60);
            
            ChangeWingInnerWeapon(WeaponInfo.eType.None);
            ChangeWingMiddleWeapon(WeaponInfo.eType.Gunpod);
            ChangeWingOuterWeapon(WeaponInfo.eType.Rocket);
        }
        
        // On the first call from Init the HUD doesn't exist yet; Init sets the capacity itself.
        if (CGame.gameManager.hud && helicopter.Purpose != HelicopterInfo.ePurpose.Attack)
        {
            int maxSpace = helicopter.NumberOfSoldiersOrCargoCapacity();
            CGame.gameManager.hud.SetHeliMax(maxSpace);
        }
        
    }
    
    /// <summary>
    /// Replaces the main or door guns: existing ones are destroyed and the list cleared, then one
    /// weapon is placed at each mount if the type is unlocked or this is the tutorial. A null list
    /// returns before RefreshAmmo.
    /// </summary>
    public void ChangeWeapon(WeaponInfo.eType type)
    {
        if (helicopter.MainWeaponPositions.Length > 0)
        {
            if (mainWeapons == null) return;

            for (int i = 0; i < mainWeapons.Count; i++)
                if (mainWeapons[i] != null)
                    GameObject.Destroy(mainWeapons[i].gameObject);
            
            mainWeapons.Clear();
            Vector3 doorGunAngles = new Vector3(0, -90, 0);
            Vector3 mainGunAngles = new Vector3(0, 180, 180);

            if (type != WeaponInfo.eType.None)
            {

                if (User.IsWeaponUnlocked(type) || CGame.Instance.IsTutorial)
                {
                    {
                        WeaponInfo winfo = GameSettings.GetWeaponInfo(type);

                        for (int i = 0; i < helicopter.MainWeaponPositions.Length; i++)
                        {
                            // Door guns alternate sides: even mounts face yaw -90° and odd mounts
                            // +90°. Example: mount 1 gets (0, 90, 0). Main guns use (0, 180, 180).
                            Vector3 ang = helicopter.Purpose == HelicopterInfo.ePurpose.Cargo || helicopter.Purpose == HelicopterInfo.ePurpose.Attack2 ? ((i % 2) == 0 ? doorGunAngles : doorGunAngles + new Vector3(0, 180, 0)) : mainGunAngles;
                            HeliWeapon cloned = Instantiate(Storage.Instance.GetWeaponPrefab(type), helicopter.transform.position + helicopter.MainWeaponPositions[i], Quaternion.Euler(ang));

                            cloned.transform.parent = helicopter.playable.transform;
                            cloned.transform.localPosition = helicopter.MainWeaponPositions[i];
                            cloned.transform.localRotation = Quaternion.Euler(ang);
                            cloned.originalRotation = helicopter.Purpose == HelicopterInfo.ePurpose.Cargo || helicopter.Purpose == HelicopterInfo.ePurpose.Attack2 ? new Vector3(30f, 0f, 0f) : ang;
                            cloned.heli = helicopter;
                            cloned.slot = helicopter.Purpose == HelicopterInfo.ePurpose.Cargo || helicopter.Purpose == HelicopterInfo.ePurpose.Attack2 ? WeaponCard.eWeaponSlot.DoorGun : WeaponCard.eWeaponSlot.Main;
                            mainWeapons.Add(cloned);

                            // Each weapon is loaded, then emptied again in the tutorial.
                            cloned.LoadWeapon();

                            if (CGame.Instance.IsTutorial)
                                cloned.UnloadWeapon();
                        }
                    }
                }
            }
        }
        helicopter.RefreshAmmo();
    }
    
    /// <summary>
    /// Same replace pattern for inner wing mounts; Ufo mounts point along +90° x.
    /// </summary>
    public void ChangeWingInnerWeapon(WeaponInfo.eType type)
    {
        if (helicopter.WingInnerWeaponPositions.Length > 0)
        {
            if (wingInnerWeapons == null) return;

            for (int i = 0; i < wingInnerWeapons.Count; i++)
                if (wingInnerWeapons[i] != null)
                    GameObject.Destroy(wingInnerWeapons[i].gameObject);

            wingInnerWeapons.Clear();

            if (type != WeaponInfo.eType.None)
            {
                if (User.IsWeaponUnlocked(type) || CGame.Instance.IsTutorial)
                {
                    WeaponInfo winfo = GameSettings.GetWeaponInfo(type);

                    for (int i = 0; i < helicopter.WingInnerWeaponPositions.Length; i++)
                    {
                        HeliWeapon cloned = Instantiate(Storage.Instance.GetWeaponPrefab(type), helicopter.transform.position + helicopter.WingInnerWeaponPositions[i], Quaternion.Euler(0, 180, 180));
                        
                        cloned.transform.parent = helicopter.playable.transform;
                        cloned.transform.localPosition = helicopter.WingInnerWeaponPositions[i];
                        if (helicopter.Type == HelicopterInfo.eType.Ufo)
                            cloned.transform.localRotation = Quaternion.Euler(90, 0, 0);
                        else
                        cloned.transform.localRotation = Quaternion.Euler(0, 180, 180);
						
                        cloned.heli = helicopter;
                        cloned.slot = WeaponCard.eWeaponSlot.WingInner;
                        wingInnerWeapons.Add(cloned);

                        cloned.LoadWeapon();

                        if (CGame.Instance.IsTutorial)
                            cloned.UnloadWeapon();
                    }
                }
            }
        }
        helicopter.RefreshAmmo();
    }
    
    /// <summary>
    /// Same replace pattern for middle wing mounts.
    /// </summary>
    public void ChangeWingMiddleWeapon(WeaponInfo.eType type)
    {
        if (helicopter.WingMiddleWeaponPositions.Length > 0)
        {
            if (wingMiddleWeapons == null) return;

            for (int i = 0; i < wingMiddleWeapons.Count; i++)
                if (wingMiddleWeapons[i] != null)
                    GameObject.Destroy(wingMiddleWeapons[i].gameObject);
            
            wingMiddleWeapons.Clear();
            
            if (type != WeaponInfo.eType.None)
            {
                if (User.IsWeaponUnlocked(type) || CGame.Instance.IsTutorial)
                {
                    WeaponInfo winfo = GameSettings.GetWeaponInfo(type);
                    
                    for (int i = 0; i < helicopter.WingMiddleWeaponPositions.Length; i++)
                    {
                        HeliWeapon cloned = Instantiate(Storage.Instance.GetWeaponPrefab(type), helicopter.transform.position + helicopter.WingMiddleWeaponPositions[i], Quaternion.Euler(0, 180, 180));
                        cloned.transform.parent = helicopter.playable.transform;
                        cloned.transform.localPosition = helicopter.WingMiddleWeaponPositions[i];
                        if (helicopter.Type == HelicopterInfo.eType.Ufo)
                            cloned.transform.localRotation = Quaternion.Euler(90, 0, 0);
                        else
                            cloned.transform.localRotation = Quaternion.Euler(0, 180, 180);

                        cloned.heli = helicopter;
                        cloned.slot = WeaponCard.eWeaponSlot.WingMiddle;
                        wingMiddleWeapons.Add(cloned);
                        cloned.LoadWeapon();                        
                        if (CGame.Instance.IsTutorial)
                            cloned.UnloadWeapon();
                    }
                }
            }
        }
        helicopter.RefreshAmmo();
    }
    
    /// <summary>
    /// Same replace pattern for outer wing mounts.
    /// </summary>
    public void ChangeWingOuterWeapon(WeaponInfo.eType type)
    {
        if (helicopter.WingOuterWeaponPositions.Length > 0)
        {
            if (wingOuterWeapons == null) return;

            for (int i = 0; i < wingOuterWeapons.Count; i++)
                if (wingOuterWeapons[i] != null)
                    GameObject.Destroy(wingOuterWeapons[i].gameObject);

            wingOuterWeapons.Clear();
            
            if (type != WeaponInfo.eType.None)
            {
                if (User.IsWeaponUnlocked(type) || CGame.Instance.IsTutorial)
                {
                    WeaponInfo winfo = GameSettings.GetWeaponInfo(type);
                    
                    for (int i = 0; i < helicopter.WingOuterWeaponPositions.Length; i++)
                    {
                        HeliWeapon cloned = Instantiate(Storage.Instance.GetWeaponPrefab(type), helicopter.transform.position + helicopter.WingOuterWeaponPositions[i], Quaternion.Euler(0, 180, 180));
                        cloned.transform.parent = helicopter.playable.transform;
                        cloned.transform.localPosition = helicopter.WingOuterWeaponPositions[i];
                        cloned.transform.localRotation = helicopter.Type == HelicopterInfo.eType.Ufo ? Quaternion.Euler(90, 0, 0) : Quaternion.Euler(0, 180, 180);
                        
                        cloned.heli = helicopter;
                        cloned.slot = WeaponCard.eWeaponSlot.WingOuter;
                        wingOuterWeapons.Add(cloned);
                        cloned.LoadWeapon();
                        if (CGame.Instance.IsTutorial)
                            cloned.UnloadWeapon();
                    }
                }
            }
        }
        helicopter.RefreshAmmo();
    }
    
    #endregion
    #region MusicHandling
    //FOR SETTINGS AND SOUND LOADING
    public void RefreshMusic()
    {
        if (User.IsMusicEnabled)
        {
            if (audio_music == null)
                InitMusic();
        }
        else
        {
            DestroyMusic();
        }

        if (User.IsSoundEnabled)
        {
            DestroyVoices();
            InitVoices();
        }
        else
        {
            DestroyVoices();
        }
    }

    /// <summary>
    /// Starts the ambience for the mission's ambient type, with a Thunder parameter for storms.
    /// Starts the warfare bed with the mission's intensity. Starts the military radio bed after 3
    /// s, but only if sound is still on and no radio event exists.
    /// </summary>
    void InitVoices()
    {
        audio_ambient_thunder = null;
        audio_ambient_flames = null;

        switch(mission.AmbientType)
        {
            case Mission.eAmbient.Day:
                audio_ambient = SoundManager.Instance.GetEvent(SoundManager.eSoundType.AMB_JungleDay);
                break;

            case Mission.eAmbient.Sunset:
                audio_ambient = SoundManager.Instance.GetEvent(SoundManager.eSoundType.AMB_JungleSunset);
                break;

            case Mission.eAmbient.Storm:
                audio_ambient = SoundManager.Instance.GetEvent(SoundManager.eSoundType.AMB_JungleRain);

                if (audio_ambient != null)
                {
                    audio_ambient.getParameter("Thunder", out audio_ambient_thunder);
                    audio_ambient_thunder.setValue(0);
                }

                break;

            default:
                audio_ambient = SoundManager.Instance.GetEvent(SoundManager.eSoundType.AMB_JungleDay);
                break;
        }

        if (audio_ambient != null)
        {
            audio_ambient.start();
        }

        audio_warfare = SoundManager.Instance.GetEvent(SoundManager.eSoundType.AMB_Warfare);
        if (audio_warfare != null)
        {
            audio_warfare.start();
            audio_warfare.getParameter("Distance", out audio_warfare_distance);
            audio_warfare.getParameter("Intensity", out audio_warfare_intensity);
            audio_warfare_intensity.setValue(mission.WarfareIntensity);
        }

        Util.CallWithDelay(delegate {
            if (CGame.gameManager != null && User.IsSoundEnabled && audio_military_radio_bg == null)
            {
                audio_military_radio_bg = SoundManager.Instance.GetEvent(SoundManager.eSoundType.MilitaryRadioBG);
                if (audio_military_radio_bg != null)
                {
                    audio_military_radio_bg.start();
                    audio_military_radio_bg.getParameter("Intensity", out audio_military_radio_bg_intensity);
                    audio_military_radio_bg_intensity.setValue(mission.MilitaryIntensity);
                }
            }

        }, 3.0f);

        if (helicopter != null)
        {
            helicopter.InitVoices();
        }
    }

    /// <summary>
    /// Each event is paused, stopped immediately, released and set to null, so the null checks in
    /// the init methods create new ones next time.
    /// </summary>
    void DestroyVoices()
    {
        if (audio_ambient != null)
        {
            audio_ambient.setPaused(true);
            audio_ambient.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            audio_ambient.release();
            audio_ambient = null;
        }

        if (audio_warfare != null)
        {
            audio_warfare.setPaused(true);
            audio_warfare.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            audio_warfare.release();
            audio_warfare = null;
        }

        if (audio_military_radio_bg != null)
        {
            audio_military_radio_bg.setPaused(true);
            audio_military_radio_bg.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            audio_military_radio_bg.release();
            audio_military_radio_bg = null;
        }

        if (helicopter != null)
        {
            helicopter.DestroyVoices();
        }
    }

    /// <summary>
    /// Switches to the theme for the given number and restarts the track in its calm state. For
    /// None, the current event reference is kept.
    /// </summary>
    public void SwitchMusicTrack(int track)
    {
        switch((Mission.eMusicTheme)track)
        {
            case Mission.eMusicTheme.Desert:
                audio_music = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Music_Ingame_Desert);
                break;

            case Mission.eMusicTheme.Taiga:
                audio_music = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Music_Ingame_Tajga);
                break;

            case Mission.eMusicTheme.Autumn:
                audio_music = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Music_Ingame_Skandinav);
                break;
            
            case Mission.eMusicTheme.None:
                break;
        }

        if (audio_music != null)
        {
            audio_music.start();
            audio_music.getParameter("Attack", out audio_music_param);
            audio_music_param.setValue(1);
            lastIngameMusicState = 1;
        }
    }

    /// <summary>
    /// Starts the mission's theme in its calm state when music is enabled.
    /// </summary>
    public void InitMusic()
    {
		if(User.IsMusicEnabled)
		{
	        switch((Mission.eMusicTheme)mission.MusicTheme)
	        {
	            case Mission.eMusicTheme.Desert:
	                audio_music = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Music_Ingame_Desert);
	                break;

	            case Mission.eMusicTheme.Taiga:
	                audio_music = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Music_Ingame_Tajga);
	                break;

	            case Mission.eMusicTheme.Autumn:
	                audio_music = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Music_Ingame_Skandinav);
	                break;
	            
	            case Mission.eMusicTheme.None:
	                break;
	        }

	        if (audio_music != null)
	        {
	            audio_music.start();
	            audio_music.getParameter("Attack", out audio_music_param);
	            audio_music_param.setValue(1);
	            lastIngameMusicState = 1;
	        }
		}
    }

    /// <summary>
    /// Checked at most once per second of accumulated time. Any live projectile switches the music
    /// to combat (6). It drops back to calm (1) only after 15 seconds without projectiles since the
    /// last switch.
    /// </summary>
    public void CheckMusic()
    {
        if (musicCheckTime >= 1f && audio_music != null)
        {
            if (ammos.Count > 0)
            {
                if (lastIngameMusicState == 1)
                {
                    audio_music_param.setValue(6);
                    lastIngameMusicState = 6;
                    musicCheckTime = 0f;
                }
            }
            else
            {
                if (lastIngameMusicState == 6 && musicCheckTime >= 15f)
                {
                    audio_music_param.setValue(1);
                    lastIngameMusicState = 1;
                    musicCheckTime = 0f;
                }
            }
        }
    }

    public void DestroyMusic()
    {
        if (audio_music != null)
        {
            audio_music.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            audio_music.release();
            audio_music = null;
        }
    }
    #endregion
    #region environmentalSoundHandling

    /// <summary>
    /// Counter kept in PlayerPrefs and saved on every write so it survives restarts.
    /// </summary>
    int InterstitialNumber
    {
        get 
        {
            return PlayerPrefs.GetInt("InterNum", 0);
        }
        set
        {
            PlayerPrefs.SetInt("InterNum", value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Every call advances the counter. An ad is tried on every third call past level 2 for
    /// non-premium users, or whenever anyway is true. If none is ready, one is cached instead. When
    /// no ad attempt was made and the ad SDK isn't initialised yet, its interstitial unit is
    /// initialised.
    /// </summary>
    public void ShowInterstitial(bool anyway = false)
    {
        InterstitialNumber++;
        if (User.ActLevel > 2 && !User.IsPremium() && InterstitialNumber % 3 == 0 || anyway)
        {
            if (PluginManager.ads != null)
            {
                if (PluginManager.ads.IsFullscreenAdAvailable(eAdNetwork.SuperSonic))
                {
                    Logger.Log("interstitial show");
                    PluginManager.ads.ShowFullscreenAd();
                }
                else
                {
                    Logger.Log("interstitial unavaialable");
                    PluginManager.ads.CacheFullscreenAd();
                }
                return;
            }
        }

        if (!User.initinter && PluginManager.ads != null)
        {
            IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY", IronSourceAdUnits.INTERSTITIAL);
        }
    }
    
	/// <summary>
	/// Plays only in progress and at most once every 10 seconds.
	/// </summary>
	public void PlayAlarmSound()
	{
		if (State == eState.inprogress && alarmTime > 10)
		{
			alarmTime = 0;
			SoundManager.Instance.PlayAlarm();
		}
	}

    /// <summary>
    /// Raises the storm's Thunder parameter to 6 and lowers it back to 0 after 2 seconds; it only
    /// does something for storm ambience.
    /// </summary>
    public void PlayThunderSound()
    {
        if (audio_ambient_thunder != null)
        {
            audio_ambient_thunder.setValue(6);
            Util.CallWithDelay(delegate {
                StopThunderSound();
            }, 2.0f);
        }
    }

    public void StopThunderSound()
    {
        if (audio_ambient_thunder != null)
        {
            audio_ambient_thunder.setValue(0);
        }
    }

    /// <summary>
    /// The same 3-second radio start as in InitVoices, without the delay.
    /// </summary>
    void InitMilitaryRadio()
    {
        if (CGame.gameManager != null && User.IsSoundEnabled && audio_military_radio_bg == null)
        {
            audio_military_radio_bg = SoundManager.Instance.GetEvent(SoundManager.eSoundType.MilitaryRadioBG);
            if (audio_military_radio_bg != null)
            {
                audio_military_radio_bg.start();
                audio_military_radio_bg.getParameter("Intensity", out audio_military_radio_bg_intensity);
                audio_military_radio_bg_intensity.setValue(mission.MilitaryIntensity);
            }
        }
    }
	#endregion

	#region caveHandling
	/// <summary>
	/// Sets the cave flag, then has the rotor and every fitted weapon refresh their reverb.
	/// </summary>
	public void EnterCave()
	{
		isInCave = true;
		
		if(helicopter != null)
			helicopter.UpdateRotorReverb();

        for (int i = 0; i < mainWeapons.Count; i++)
            mainWeapons[i].UpdateShootReverb();

        for (int i = 0; i < wingInnerWeapons.Count; i++)
            wingInnerWeapons[i].UpdateShootReverb();

        for (int i = 0; i < wingMiddleWeapons.Count; i++)
            wingMiddleWeapons[i].UpdateShootReverb();

        for (int i = 0; i < wingOuterWeapons.Count; i++)
            wingOuterWeapons[i].UpdateShootReverb();
	}

	/// <summary>
	/// Clears the cave flag, then refreshes the same reverb on the rotor and all weapons.
	/// </summary>
	public void ExitCave()
	{
		isInCave = false;
        
		if(helicopter != null)
			helicopter.UpdateRotorReverb();

        for (int i = 0; i < mainWeapons.Count; i++)
            mainWeapons[i].UpdateShootReverb();

        for (int i = 0; i < wingInnerWeapons.Count; i++)
            wingInnerWeapons[i].UpdateShootReverb();

        for (int i = 0; i < wingMiddleWeapons.Count; i++)
            wingMiddleWeapons[i].UpdateShootReverb();

        for (int i = 0; i < wingOuterWeapons.Count; i++)
            wingOuterWeapons[i].UpdateShootReverb();
    }
    
    public void EnterFlames()
    {
        isInflames = true;
    }
    
    public void ExitFlames()
    {
        isInflames = false;
    }
    #endregion
	
	#region Save state

    /// <summary>
    /// Returns the first safe zone within 5 units (squared distance under 25). Example: an offset
    /// of (3, 4) is exactly 25 and doesn't match.
    /// </summary>
    public bool GetCheckpointPosition(Transform t, ref Vector3 position)
    {
        for (int i = 0; i < safeZones.Length; i++)
        {
            if ((t.position - safeZones[i].transform.position).sqrMagnitude < 25)
            {
                position = safeZones[i].transform.position;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checkpoint snapshot written by Save and read back by Reset.
    /// </summary>
    float saved_elapsedTime = 0f;
	int saved_saved = 0;
	int saved_destroyed = 0;
	int saved_next_EnemyConvoy = 0;
	int saved_onHeli = 0;
	bool saved_MissionComplete = false;
	int saved_coins;
	int saved_user_csoins;
	float saved_ExtraAmmo = 1f;
	List<GameObject> saved_cargos;
	List<int> saved_heliCaveIDs = new List<int>();
	
	/// <summary>
	/// Snapshots the mission counters, coins, extra ammo, the remaining cargo objects and the
	/// helicopter's cave IDs. The lists are copied, so later changes to cargos don't alter the
	/// snapshot.
	/// </summary>
	protected override void Save()
	{
		base.Save();
		saved_elapsedTime = elapsedTime;
		saved_saved = saved;
		saved_destroyed = destroyed;
		saved_next_EnemyConvoy = next_EnemyConvoy;
		saved_onHeli = onHeli;
		saved_MissionComplete = missionComplete;
        saved_coins = CGame.gameManager.CollectedCoins;
        saved_user_csoins = User.coins;

        saved_ExtraAmmo = ExtraAmmoMultiplier;

        saved_cargos = new List<GameObject>();
        for (int i = 0; i < cargos.Count; i++)
        {
            saved_cargos.Add(cargos[i]);
        }

        saved_heliCaveIDs.Clear();
        for (int i = 0; i < helicopter.caveIDs.Count; i++)
        {
            saved_heliCaveIDs.Add(helicopter.caveIDs[i]);
        }
	}
	
	/// <summary>
	/// Restores the snapshot. All saved cargos and their safe zones are hidden, then the first
	/// cargo is shown with all of its safe zones. Ropes are reset, the completion delay restarted
	/// and cave IDs restored, and ChangeState(inprogress) re-runs the start-of-play setup.
	/// </summary>
	protected override void Reset()
	{
		base.Reset();
		
		elapsedTime = saved_elapsedTime;
		saved = saved_saved;	
		destroyed = saved_destroyed;
		next_EnemyConvoy = saved_next_EnemyConvoy;
		onHeli = saved_onHeli;
		missionComplete = saved_MissionComplete;

        CGame.gameManager.CollectedCoins = saved_coins;
        User.coins = saved_user_csoins;

        ExtraAmmoMultiplier = saved_ExtraAmmo;

        cargos = new List<GameObject>();
        for (int i = 0; i < saved_cargos.Count; i++)
        {
            cargos.Add(saved_cargos[i]);
            saved_cargos[i].SetActive(false);

            var cargo = saved_cargos[i].GetComponent<global::Cargo>();
            if (cargo)
            {
                for (int j = 0; j < cargo.safeZones.Count; j++)
                {
                    cargo.safeZones[j].gameObject.SetActive(false);
                }
            }
        }

        if (cargos.Count > 0)
        {
            cargos[0].SetActive(true);

            var cargo = saved_cargos[0].GetComponent<global::Cargo>();
            if (cargo)
            {
                for (int j = 0; j < cargo.safeZones.Count; j++)
                {
                    cargo.safeZones[j].gameObject.SetActive(true);
                }
            }
        }

		ResetRopes();

		missionCompleteTimer = 2f;
        
        helicopter.caveIDs.Clear();
        for (int i = 0; i < saved_heliCaveIDs.Count; i++)
        {
            helicopter.caveIDs.Add(saved_heliCaveIDs[i]);
        }

        ChangeState(eState.inprogress);
	}
    
    #endregion

    #region Certain helicopters functionality
    /// <summary>
    /// The getter sums the main weapons' ammo. The setter ignores the assigned value: if any ammo
    /// is left it removes one round from the first non-empty weapon. Example: [0, 5, 3] becomes [0,
    /// 4, 3].
    /// </summary>
    public static int CargoHeliCombinedAmmo
    {
        get
        {
            return GetCombinedAmmo();
        }
        set
        {
            if (GetCombinedAmmo() != 0)
            {
                TakeOneRound();
            }
        }
    }
    
    static int GetCombinedAmmo()
    {
        int ammo = 0;
        for (int i = 0; i < CGame.gameManager.helicopter.mainWeapons.Count; i++)
            ammo += CGame.gameManager.helicopter.mainWeapons[i].CurrentAmmo;
        return ammo;
    }
    
    static void TakeOneRound()
    {
        for (int i = 0; i < CGame.gameManager.helicopter.mainWeapons.Count; i++)
            if (CGame.gameManager.helicopter.mainWeapons[i].CurrentAmmo != 0)
            {
                CGame.gameManager.helicopter.mainWeapons[i].CurrentAmmo--;
                break;
            }
    }
    
    #endregion
}
