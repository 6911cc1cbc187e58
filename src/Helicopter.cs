/*
 * Runs a helicopter in a Unity scene. Each frame it reads its speed and its height above the
 * ground, spins the rotors, feeds the FMOD rotor-sound parameters, and drives the dust, thruster
 * particles and landing-gear animation. Physics callbacks turn ground impacts, vehicle collisions
 * and projectile hits into health changes on the shared CGame.gameManager. KillHeli ends the run:
 * it frees the wreck, drops any carried soldiers or cargo, silences the weapons and sets the game
 * state to failed. The four weapon lists (main, inner, middle, outer wing) are always walked
 * together for reloading, resetting, removing targets, saving and ammo totals. Start stores the
 * wreck's rest poses, and ResetParts and OnDestroy later read them.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Helicopter : MonoBehaviour {

	[Space(20f)]
	public HelicopterInfo.eType Type;
	public HelicopterInfo.ePurpose Purpose;

	/// <summary>
	/// Awake overwrites this with the GameSettings entry for Type, so a value set in the inspector
	/// does not survive.
	/// </summary>
	public HelicopterInfo Info;
	
	public Transform rotorMain;
	public Transform rotorSecondary;
	/// <summary>
	/// Update sets this from the rigidbody speed each frame. Rotor spin, the sound parameters and
	/// ground-impact damage all use this last-frame value.
	/// </summary>
	public float velocity;
	/// <summary>
	/// Distance to the ground point found by Update's raycasts. When no ground is found it keeps
	/// its previous value.
	/// </summary>
	public float altitude;

	/// <summary>
	/// These lists are NonSerialized, so each run starts with them empty. Every loop below walks
	/// them in the order main, inner, middle, outer.
	/// </summary>
	[NonSerialized] public List<HeliWeapon> mainWeapons = new List<HeliWeapon>();
	[NonSerialized] public List<HeliWeapon> wingInnerWeapons = new List<HeliWeapon>();
	[NonSerialized] public List<HeliWeapon> wingMiddleWeapons = new List<HeliWeapon>();
	[NonSerialized] public List<HeliWeapon> wingOuterWeapons = new List<HeliWeapon>();
	
	public Vector3[] MainWeaponPositions;
	public Vector3[] WingInnerWeaponPositions = { Vector3.right, Vector3.left };
	public Vector3[] WingMiddleWeaponPositions = { Vector3.right, Vector3.left };
	public Vector3[] WingOuterWeaponPositions = { Vector3.right, Vector3.left };

	public List<ParticleSystem> engineParticles;

	/// <summary>
	/// InitVoices creates these and DestroyVoices releases them. A null rotorSound makes Update and
	/// InitVoices skip or redo the sound setup.
	/// </summary>
	FMOD.Studio.EventInstance rotorSound;
	FMOD.Studio.ParameterInstance rotorDistance;
	FMOD.Studio.ParameterInstance rotorSpeed;
	FMOD.Studio.ParameterInstance rotorReverb;
	FMOD.Studio.ParameterInstance thrower;

	public GameObject glass;
	
	/// <summary>
	/// FixedUpdate pushes half of this upward along the helicopter's own up axis on every physics
	/// step.
	/// </summary>
	public float liftForce;
	public float torqueForce;
	public float proTorqueForce;
	public float maxRot;
	public float maxDeTorque;
	
	
	public GameObject playable;

	public GameObject destroyed;
    public Transform destroyed_transform;
    /// <summary>
    /// Start replaces this array with inactive temporary transforms that hold each wreck
    /// rigidbody's local pose. The order matches GetComponentsInChildren, and ResetParts relies on
    /// that order.
    /// </summary>
    public Transform[] destroyed_rigidbodies;

	[Space(height:8f)] public Animation LandingGear;
	public string anim_wheels_out;
	public string anim_wheels_in;
	/// <summary>
	/// Awake sets this to the wheels-out clip. A helicopter that starts low therefore does not
	/// replay that clip on its first frame.
	/// </summary>
	string last_wheel_anim;

	GameObject enemyCollector;

    //Soldier / Cargo Hooks
    public SoldierCollector soldierCollector;
    public SoldierCollector ropeSoldierCollector1;
    public SoldierCollector ropeSoldierCollector2;
    public GameObject ropeSoldier1;
    public GameObject ropeSoldier2;
    public CargoCollector cargoCollector;

	public ParticleSystem dust;
	public ParticleSystem smoke;
	public ParticleSystem treeHit;

	Color dustColor;

	public LayerMask groundLayer;
	public float maxHealth;

	public List<AwakeTrigger> awakeTriggers;

	/// <summary>
	/// Set true on contact with Ground and false on leaving it. Both changes happen only when
	/// levelN is not 0.
	/// </summary>
	[HideInInspector] public bool isLanded = true;

	/// <summary>
	/// Ten unit directions on the XZ circle, built in Awake and handed out in turn by
	/// GetFolloingPosition.
	/// </summary>
	[HideInInspector] private List<UnityEngine.Vector3> followingPositions;

	public List<int> caveIDs = new List<int>();

    //-------------------------------------------------------------
    public Dictionary<WeaponInfo.eType, int> ammo = new Dictionary<WeaponInfo.eType, int>()  {
        { WeaponInfo.eType.None,0},
        { WeaponInfo.eType.M60 ,0},
        { WeaponInfo.eType.Rocket  ,0},
        { WeaponInfo.eType.Minigun ,0},
        { WeaponInfo.eType.Enemy_Shot  ,0},
        { WeaponInfo.eType.Enemy_Rocket,0},
        { WeaponInfo.eType.TOW,0},
        { WeaponInfo.eType.M60DoorMounted  ,0},
        { WeaponInfo.eType.MinigunDoorMounted,0},
        { WeaponInfo.eType.MinimiDoorMounted  ,0},
        { WeaponInfo.eType.GrenadeLauncherNose,0},
        { WeaponInfo.eType.Gunpod,0},
        { WeaponInfo.eType.GunpodGatling ,0},
        { WeaponInfo.eType.GrenadeLauncherDoorMounted,0},
    };

    private float extraAmmo = 1;
    
    /// <summary>
    /// Setting this reloads every weapon in all four lists and then recomputes the totals.
    /// SetExtraAmmo stores the same field but only recomputes the totals, without reloading.
    /// </summary>
    public float ExtraAmmo {
        get { return extraAmmo; }
        set
        {
            extraAmmo = value;

            for (int i = 0; i < mainWeapons.Count; i++)
            {
                mainWeapons[i].LoadWeapon();
            }

            for (int i = 0; i < wingInnerWeapons.Count; i++)
            {
                wingInnerWeapons[i].LoadWeapon();
            }

            for (int i = 0; i < wingMiddleWeapons.Count; i++)
            {
                wingMiddleWeapons[i].LoadWeapon();
            }

            for (int i = 0; i < wingOuterWeapons.Count; i++)
            {
                wingOuterWeapons[i].LoadWeapon();
            }

            RefreshAmmo();
        }
    }

    /// <summary>
    /// Returns the offset that puts the bottom face of the playable child's box collider at the
    /// origin. It negates the center, then adds half the height. Example: center (0, 0.5, 0.2) and
    /// size.y 3 give (0, -0.5 + 1.5, -0.2) = (0, 1, -0.2). If no child named "playable" exists,
    /// Find returns null and this call throws.
    /// </summary>
    public Vector3 GetInitialPosition() {
        Vector3 position = Vector3.zero;
        BoxCollider box = transform.Find("playable").gameObject.GetComponent<BoxCollider>();
        position = -box.center;
        position.y += box.size.y * 0.5f;
        return position;
    }


    private int followingPosIndex = 0;


    #region ROTATION
    
    private float cameraDistance;
    /// <summary>
    /// Update reuses this for both raycasts, so after the second cast it holds the floor under the
    /// helicopter, not the topmost surface.
    /// </summary>
    [HideInInspector] public RaycastHit hit;

    Transform tr;
    Rigidbody r;
    bool isKilled = false;

    /// <summary>
    /// True while the helicopter is inside a Checkpoint or BaseZone trigger. There, ground impacts
    /// cost damage that grows only linearly with speed.
    /// </summary>
    private bool oncheckpoint = false;

    /// <summary>
    /// OnTriggerEnter sets this for enemy rockets, and the next FixedUpdate uses it once and clears
    /// it. The push is therefore applied during a physics step.
    /// </summary>
    bool hit_by_rocket = false;
    Vector3 hitForce;

    bool buddhaChecked = false;

    public Rigidbody rigidbody {
        get { return r; }
    }

    /// <summary>
    /// Creates a separate EnemyCollector object with a kinematic, gravity-free rigidbody and a
    /// trigger sphere of radius 30. The rigidbody lets the trigger report contacts without physics
    /// moving the object.
    /// </summary>
    void Awake() {
        Info = GameSettings.GetHelicopterInfo(Type);
        last_wheel_anim = anim_wheels_out;
        
		var enemyCollector = new GameObject("EnemyCollector");
		var enemyCollectorComponent = enemyCollector.AddComponent<EnemyCollector>();
		var enemyCollectorRigidBody = enemyCollector.AddComponent<Rigidbody>();
		enemyCollectorRigidBody.isKinematic = true;
		enemyCollectorRigidBody.useGravity = false;
		enemyCollectorComponent.SetHelicopter(transform);

		enemyCollector.transform.localPosition = Vector3.zero;
		var enemyCollectorCollider = enemyCollector.AddComponent<SphereCollider>();
		enemyCollectorCollider.radius = 30;
		enemyCollectorCollider.isTrigger = true;

		this.enemyCollector = enemyCollector;
		ChangeGlassMaterial();

		caveIDs.Add(0);
        
        followingPositions = new List<Vector3>();
        // Angles step by 360/n degrees. For i = 1 the angle is 36°, which gives about (0.81, 0,
        // 0.59).
        int n = 10;
        for (int i = 0; i < n; i++) {
            float angle = (360f / n) * i * Mathf.Deg2Rad;
            followingPositions.Add(new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)));
        }
    }

    /// <summary>
    /// Moves the index forward before reading it. The first call returns entry 1, and entry 0 comes
    /// back on the tenth call after the wrap.
    /// </summary>
    public Vector3 GetFolloingPosition() {
        followingPosIndex += 1;
        if (followingPosIndex >= followingPositions.Count)
            followingPosIndex = 0;

        return followingPositions[followingPosIndex];
    }

    /// <summary>
    /// KillHeli returns at once while this is true. Clearing it allows a new death to be processed.
    /// </summary>
    public void SetIsKilled(bool value) {
        this.isKilled = value;
    }

    public void ResetWeapons() {
        for (int i = 0; i < mainWeapons.Count; i++)
        {
            mainWeapons[i].ResetWeapon();
        }

        for (int i = 0; i < wingInnerWeapons.Count; i++)
        {
            wingInnerWeapons[i].ResetWeapon();
        }

        for (int i = 0; i < wingMiddleWeapons.Count; i++)
        {
            wingMiddleWeapons[i].ResetWeapon();
        }

        for (int i = 0; i < wingOuterWeapons.Count; i++)
        {
            wingOuterWeapons[i].ResetWeapon();
        }
    }

    public void RemoveTrarget(Transform t) {
        for (int i = 0; i < mainWeapons.Count; i++)
        {
            mainWeapons[i].RemoveTarget(t);
        }

        for (int i = 0; i < wingInnerWeapons.Count; i++)
        {
            wingInnerWeapons[i].RemoveTarget(t);
        }

        for (int i = 0; i < wingMiddleWeapons.Count; i++)
        {
            wingMiddleWeapons[i].RemoveTarget(t);
        }

        for (int i = 0; i < wingOuterWeapons.Count; i++)
        {
            wingOuterWeapons[i].RemoveTarget(t);
        }
    }

    void Start()
    {
        // On slow devices, dust, smoke and tree-hit effects are turned off and the glass object is
        // destroyed.
        if (CGame.IsSlowDevice())
		{
			dust.gameObject.SetActive(false);
            smoke.gameObject.SetActive(false);
            treeHit.gameObject.SetActive(false);
            Destroy(glass);
        }

        if (Type == HelicopterInfo.eType.Moonpod || Type == HelicopterInfo.eType.Ufo)
		{
			dust.gameObject.SetActive(false);
		}

        extraLift = 1;

        // Build index 0 is treated as a non-gameplay scene. The soldier collector stays hidden
        // there, and the collision and LateUpdate checks are skipped.
        levelN = SceneManager.GetActiveScene().buildIndex;

        tr = transform;
        r = GetComponent<Rigidbody>();
        // The seat collector is active only in gameplay scenes outside DeployFastRope mode. In
        // that mode, KillHeli works through the two rope collectors instead.
        if (levelN != 0 && CGame.gameManager.mission.Mode != Mission.eMissionMode.DeployFastRope) {
            if (soldierCollector != null) {
                soldierCollector.gameObject.SetActive(true);
            }
        } else {
            if (soldierCollector != null)
            {
                soldierCollector.gameObject.SetActive(false);
            }
        }

        isKilled = false;

        // The original dust color is saved so Update can switch back to it after showing white
        // dust over surfaces not tagged Ground.
        dustColor = dust.startColor;

        InitVoices();

        List<Rigidbody> destroyed_rb = new List<Rigidbody>();
        // The true argument includes inactive children, which matters because the wreck stays
        // hidden until KillHeli activates it.
        destroyed.transform.GetComponentsInChildren<Rigidbody>(true, destroyed_rb);

        destroyed_rigidbodies = new Transform[destroyed_rb.Count];

        for (int i = 0; i < destroyed_rb.Count; i++) {
            // Each snapshot is a new, unparented, inactive GameObject. Only its local position and
            // rotation are used, as stored values.
            destroyed_rigidbodies[i] = new GameObject("transform_temp").transform;
            destroyed_rigidbodies[i].gameObject.SetActive(false);
            destroyed_rigidbodies[i].localPosition = destroyed_rb[i].transform.localPosition;
            destroyed_rigidbodies[i].localRotation = destroyed_rb[i].transform.localRotation;
        }

        destroyed_transform = new GameObject("destroyed_temp").transform;
        destroyed_transform.gameObject.SetActive(false);
        destroyed_transform.localRotation = destroyed.transform.localRotation;
        destroyed_transform.localPosition = destroyed.transform.localPosition;
    }

    void OnDestroy()
    {
        // The snapshot objects were created unparented, so they are not destroyed with the
        // helicopter and are removed here one by one.
        if (destroyed_transform != null) {
            Destroy(destroyed_transform.gameObject);
        }
        for (int i = 0; i < destroyed_rigidbodies.Length; i++) {
            if (destroyed_rigidbodies[i] != null) {
                Destroy(destroyed_rigidbodies[i].gameObject);
            }
        }

        if (ropeSoldierCollector1)
        { }
        if (ropeSoldierCollector2)
        { }
        if (enemyCollector)
			Destroy(enemyCollector);
	}

    /// <summary>
    /// Puts each wreck piece back at the pose recorded in Start. Index i must be the same rigidbody
    /// as in Start, so adding or removing wreck rigidbodies after Start would mismatch the poses.
    /// Sleep clears any motion left from the crash.
    /// </summary>
    public void ResetParts() {

        List<Rigidbody> destroyed_rb = new List<Rigidbody>();
        destroyed.transform.GetComponentsInChildren<Rigidbody>(true, destroyed_rb);

        for (int i = 0; i < destroyed_rb.Count; i++) {
            destroyed_rb[i].transform.localPosition = destroyed_rigidbodies[i].localPosition;
            destroyed_rb[i].transform.localRotation = destroyed_rigidbodies[i].localRotation;
            destroyed_rb[i].Sleep();
        }

        destroyed.transform.localPosition = destroyed_transform.localPosition;
        destroyed.transform.localRotation = destroyed_transform.localRotation;
    }


    void Update()
    {

        velocity = r.velocity.magnitude;
        
        if (rotorSound != null)
        {
            FMOD.ATTRIBUTES_3D attributes = RuntimeUtils.To3DAttributes(gameObject);
            rotorSound.set3DAttributes(attributes);

            if (rotorSpeed != null)
            {
                // Speed is scaled by 0.1 and clamped to 0..1, so it saturates at 10 units/s. For
                // example, velocity 4 gives 0.4.
                rotorSpeed.setValue(Mathf.Clamp(velocity * 0.1f, 0, 1f));
            }

            cameraDistance = Vector3.Distance(tr.position, CGame.mainCamera.position);
            if (rotorDistance != null)
            {
                // The distance parameter stops rising beyond 20 units from the main camera.
                rotorDistance.setValue(Mathf.Clamp(cameraDistance, 0, 20f));
            }
        }

        if(rotorMain)
        {
            // The rotors spin at 1000°/s at rest plus 100°/s per unit of speed, and the secondary
            // rotor turns the opposite way. Velocity 5 gives 1500°/s. Whenever rotorMain is set,
            // rotorSecondary is expected to be set too.
            rotorMain.Rotate(Vector3.up * Time.deltaTime * (velocity * 100f + 1000f));
            rotorSecondary.Rotate(Vector3.up * Time.deltaTime * (-velocity * 100f - 1000f));
        }

        if (Type == HelicopterInfo.eType.Moonpod || Type == HelicopterInfo.eType.Ufo) {
            Vector3 force = CGame.gameManager.ControllerForce();

            float maxStrength = 0f;
            int emittingJets = 0;
            for (int i = 0; i < engineParticles.Count; i++) {
                var main = engineParticles[i].main;
                var particleX = engineParticles[i].transform.position.x - transform.position.x;

                float strength = 0;
                // A jet fires when it sits on the same side as the horizontal input, or every jet
                // fires when there is no horizontal input. Its strength is |up · (force × 10)|.
                if ((particleX < 0 && force.x < 0) || (particleX > 0 && force.x > 0)) {
                    main.startSpeed = strength = Mathf.Abs(Vector3.Dot(transform.up, CGame.gameManager.ControllerForce() * 10));
                } else if (force.x == 0) {
                    main.startSpeed = strength = Mathf.Abs(Vector3.Dot(transform.up, CGame.gameManager.ControllerForce() * 10));
                }

                var emission = engineParticles[i].emission;
                // Jets at or below 0.1 strength stop emitting and do not count toward maxStrength
                // or emittingJets.
                emission.enabled = strength > 0.1f;
                if (emission.enabled) {
                    if (maxStrength < strength) {
                        maxStrength = strength;
                    }
                    emittingJets += 1;
                }
            }

            // Half the value comes from the strongest jet (strength/10, clamped to 1). The other
            // half is added when more than two jets emit. Example: max 6 with three jets gives 0.3
            // + 0.5 = 0.8.
            float thrusterForce = Mathf.Clamp(maxStrength / 10, 0f, 1f) * 0.5f + (emittingJets > 2 ? 0.5f : 0) ;

            if (thrower != null) {
                thrower.setValue(thrusterForce);
            }
        }

       
        // Crash when the helicopter is below 1 unit of altitude, nearly still, and tilted more
        // than 60° from upright, which is when the dot product falls below 0.5.
        if (altitude < 1 && velocity <= 0.3f && Vector3.Dot(tr.up, Vector3.up) < 0.5f) {
            KillHeli(GameManager.eDeathType.crash);
        }

        
            // Casts down from 10000 units above to find the topmost ground. If that surface is
            // above the helicopter, something is overhead, and isInTunnel is set.
            if (Physics.Raycast(tr.position + new Vector3(0, 10000f, 0), -Vector3.up, out hit, float.MaxValue, groundLayer))
            {
                if (hit.point.y < tr.position.y)
                {
                    CGame.gameManager.isInTunnel = false;
                }
                else
                {
                    CGame.gameManager.isInTunnel = true;
                }

                // Because of the short-circuit, the second raycast from the helicopter itself
                // (range 300) runs only when covered. It finds the floor beneath the overhead
                // surface.
                if (hit.point.y < tr.position.y || Physics.Raycast(tr.position, -Vector3.up, out hit, 300f, groundLayer))
                {
                    altitude = Vector3.Distance(transform.position, hit.point);

                    if (altitude < 8 && transform.position.y > -500)
                    {
                        dust.enableEmission = true;
                        // The rate falls as the helicopter climbs: altitude 0 gives 150, and
                        // altitude 4 gives 76. Above altitude 8 no dust is emitted.
                        dust.emissionRate = 150 - 18.5f * altitude;
                    }
                    else
                    {
                        dust.enableEmission = false;
                    }

                    dust.transform.position = hit.point;
                    dust.transform.eulerAngles = new Vector3(270, 0, 0);

                    // Ground-tagged surfaces use the stored dust color, and any other surface uses
                    // white.
                    if (hit.transform.gameObject.tag == "Ground")
                    {
                        dust.startColor = dustColor;
                    }
                    else {
                        dust.startColor = new Color(1f, 1f, 1f);
                    }
                }
                else {
                    dust.enableEmission = false;
                }
            }
            else {
                dust.enableEmission = false;
            }

            if (LandingGear != null) {
                // The threshold is 3 units. last_wheel_anim ensures each cross-fade starts once
                // per change instead of every frame.
                if (altitude < 3 && last_wheel_anim != anim_wheels_out) {
                    LandingGear.CrossFade(anim_wheels_out, 0.1f);
                    last_wheel_anim = anim_wheels_out;
                }
                else if(altitude >= 3 && last_wheel_anim != anim_wheels_in){
                    LandingGear.CrossFade(anim_wheels_in, 0.1f);
                    last_wheel_anim = anim_wheels_in;
                }
            }
        
    }

    void FixedUpdate() {
        r.AddRelativeForce(Vector3.up * 0.5f * liftForce, ForceMode.Force);

        if (hit_by_rocket) {
            // hitForce is the unit direction from the rocket to the helicopter, scaled by mass ×
            // 50. It is applied one unit toward the rocket's side of the center, so the hit both
            // pushes and spins the body.
            r.AddForceAtPosition(hitForce * r.mass * 50, transform.position - hitForce);
            hit_by_rocket = false;
        }
    }

    void LateUpdate() {
        if (levelN != 0) {
            // Smoke grows as life falls. A LifeRatio of 0.25 gives size 0.75 and 15 particles per
            // second.
            float smokeValue = 1 - CGame.gameManager.LifeRatio();
            smoke.startSize = smokeValue;
            smoke.emissionRate = smokeValue * 20;
            CheckRotation();
            CheckTreeHit();

            CheckBuddha();

        }
    }

    void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.tag == "Ground" && levelN != 0)
        {
            // Impacts above speed 3 cost damage. At a checkpoint the damage is 1.6·v, in a cave or
            // tunnel it is 0.8·v², and elsewhere it is 1.6·v². At v = 5 these are 8, 20 and 40.
            if (velocity > 3)
            {
                if (oncheckpoint)
                {
                    float damage = -velocity * 2 * .8f;
                    CGame.gameManager.AddHealth(damage);
                }
                else if (CGame.gameManager.isInCave || CGame.gameManager.isInTunnel)
                {
                    float damage = -velocity * velocity * 2 * .4f;
                    CGame.gameManager.AddHealth(damage);
                }
                else {
                    float damage = -velocity * velocity * 2 * .8f;
                    CGame.gameManager.AddHealth(damage);
                }
            }

            // Health is checked after every Ground contact, even a slow one, so damage taken
            // earlier can end the run on landing.
            if (CGame.gameManager.health <= 0)
            {
                KillHeli(GameManager.eDeathType.crash);

            }
            isLanded = true;
          
        }
        else if (other.gameObject.tag == "Tank")
        {
            KillHeli(GameManager.eDeathType.collideWithTank);
        }
        else if (other.gameObject.tag == "Jeep")
        {
            KillHeli(GameManager.eDeathType.collideWithJeep);
        }
        else if (other.gameObject.tag == "Projectile") {
            // A colliding projectile only plays a sound, checks for death and is deactivated here.
            // Its damage is applied in OnTriggerEnter.
            var bullet = other.gameObject.GetComponent<Ammo>();
            if (bullet && bullet.type != WeaponInfo.eType.Enemy_Rocket)
            {
                SoundManager.Instance.PlayOneShot(SoundManager.eSoundType.BulletHit, tr.position);
            }


            if (CGame.gameManager.health <= 0)
            {
                KillHeli(GameManager.eDeathType.shotDown);

            }

            bullet.StartCoroutine(bullet.Deactivate());
            Logger.Log("Projectile Hit!");
        }
    }

	void OnCollisionExit(Collision other) {
		if (other.gameObject.tag == "Ground" && levelN != 0) {
			isLanded = false;
		}
	}

    /// <summary>
    /// Subtracts the projectile's damage from the shared health. An enemy rocket queues a push for
    /// FixedUpdate instead of playing the bullet-hit sound.
    /// </summary>
    void OnTriggerEnter(Collider other) {
        if (other.gameObject.tag == "Projectile")
        {
            Ammo ammo = other.gameObject.GetComponent<Ammo>();
            CGame.gameManager.AddHealth(-ammo.damage);

            if (ammo.type != WeaponInfo.eType.Enemy_Rocket)
            {
                SoundManager.Instance.PlayOneShot(SoundManager.eSoundType.BulletHit, tr.position);
            }
            else {
                hit_by_rocket = true;
                hitForce = (transform.position - ammo.transform.position).normalized;
            }

            if (CGame.gameManager.health <= 0)
            {
                KillHeli(GameManager.eDeathType.shotDown);
            }

            ammo.StartCoroutine(ammo.Deactivate());
        }

        if (other.gameObject.tag == "Checkpoint" || other.gameObject.tag == "BaseZone")
        {
            Logger.Log("Checkpoint Hit!");
            this.oncheckpoint = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Checkpoint" || other.gameObject.tag == "BaseZone")
        {
            this.oncheckpoint = false;
        }
    }

    void OnDisable() {
        // This also runs when KillHeli deactivates the helicopter, so the rotor sound stops on
        // death.
        DestroyVoices();
    }

    #endregion
    #region EFFECT FUNCTIONS

    /// <summary>
    /// The guard makes death processing happen at most once per life. It is skipped outside the
    /// inprogress state and while infiniteLives is on.
    /// </summary>
    void KillHeli(GameManager.eDeathType deathType) {
        if (isKilled || CGame.gameManager.State != GameManager.eState.inprogress || GameManager.infiniteLives) {
            return;
        }

        //Dead!
        destroyed.transform.parent = null;
        destroyed.SetActive(true);

        if (CGame.gameManager.mission.Mode != Mission.eMissionMode.Cargo &&
            CGame.gameManager.mission.Mode != Mission.eMissionMode.Build &&
            CGame.gameManager.mission.Mode != Mission.eMissionMode.DeployFastRope) {
           
            // In ordinary modes, each seated soldier is ejected and moved under map/entities, so
            // it survives the helicopter's deactivation.
            if (soldierCollector)
            {
                for (int i = 0; i < soldierCollector.slots.Length; i++)
                {
                    
                    if (soldierCollector.slots[i].position.childCount > 0)
                    {
                        Soldier child = soldierCollector.slots[i].position.GetChild(0).GetComponent<Soldier>();
                        child.Eject();
                        child.transform.parent = GameObject.Find("map").transform.Find("entities");
                    }

                }
            }

        }
        else {
            // Cargo is dropped at the wreck only when onHeli is above zero in Cargo or Build mode.
            // The hook is found by its object name.
            if (CGame.gameManager.onHeli > 0 && (CGame.gameManager.mission.Mode == Mission.eMissionMode.Cargo || CGame.gameManager.mission.Mode == Mission.eMissionMode.Build))
            {
                CargoCollector cargo = GameObject.Find("hook").GetComponent<CargoCollector>();
                cargo.DetachOnDeath(destroyed.transform.position);
            }
            else if (CGame.gameManager.mission.Mode == Mission.eMissionMode.DeployFastRope)
            {
                ropeSoldierCollector1.DropSoldiers();
                ropeSoldierCollector2.DropSoldiers();

                if (ropeSoldier1)
                {
                    ropeSoldierCollector1.transform.parent = null;
                    Destroy(ropeSoldier1);
                    ropeSoldier1 = null;
                }
                if (ropeSoldier2)
                {
                    ropeSoldierCollector2.transform.parent = null;
                    Destroy(ropeSoldier2);
                    ropeSoldier2 = null;
                }
               
                // Destroy takes effect at the end of the frame, so removing HeliJoint children
                // here does not shift the indices this loop uses.
                for (int i = 0; i < transform.childCount; i++) {
                    if (transform.GetChild(i).name == "HeliJoint")
                        Destroy(transform.GetChild(i).gameObject);
                }
            }
        }

        foreach (HeliWeapon w in wingInnerWeapons)
            w.StopAudioShoot();
        foreach (HeliWeapon w in wingMiddleWeapons)
            w.StopAudioShoot();
        foreach (HeliWeapon w in wingOuterWeapons)
            w.StopAudioShoot();
        foreach (HeliWeapon w in mainWeapons)
            w.StopAudioShoot();

        SoundManager.Instance.PlayExplosion(tr, 5);
        
        CGame.gameManager.deathType = deathType;
		CGame.gameManager.ChangeState(GameManager.eState.failed);
        
		isKilled = true;

        // The rotation is reset before the object is deactivated.
        tr.eulerAngles = Vector3.zero;

        gameObject.SetActive(false);
    }

    public void SaveAmmos()
    {
        for (int i = 0; i < mainWeapons.Count; i++)
        {
            mainWeapons[i].SaveAmmos();
        }

        for (int i = 0; i < wingInnerWeapons.Count; i++)
        {
            wingInnerWeapons[i].SaveAmmos();
        }

        for (int i = 0; i < wingMiddleWeapons.Count; i++)
        {
            wingMiddleWeapons[i].SaveAmmos();
        }

        for (int i = 0; i < wingOuterWeapons.Count; i++)
        {
            wingOuterWeapons[i].SaveAmmos();
        }
    }

    /// <summary>
    /// Adds a signed amount to the shared health and ends the run with the given death type once
    /// health reaches zero.
    /// </summary>
    public void AddHealth(float extraHealth, GameManager.eDeathType deathType)
	{
		CGame.gameManager.AddHealth(extraHealth);
		if (CGame.gameManager.health <= 0)
		{
			KillHeli(deathType);
		}
	}

	public bool HasFullHealth()
	{
		// Compares the shared game health with this helicopter's own maxHealth.
		return CGame.gameManager.health >= maxHealth;
	}

	/// <summary>
	/// Returns false at the first weapon below its MaxAmmo. With all four lists empty it returns
	/// true.
	/// </summary>
	public bool HasFullWeapons()
	{
		for (int i = 0; i < mainWeapons.Count; i++)
		{
			if (mainWeapons[i].MaxAmmo > mainWeapons[i].CurrentAmmo)
				return false;
		}

		for (int i = 0; i < wingInnerWeapons.Count; i++)
		{
			if (wingInnerWeapons[i].MaxAmmo > wingInnerWeapons[i].CurrentAmmo)
				return false;
		}

		for (int i = 0; i < wingMiddleWeapons.Count; i++)
		{
			if (wingMiddleWeapons[i].MaxAmmo > wingMiddleWeapons[i].CurrentAmmo)
				return false;
		}

		for (int i = 0; i < wingOuterWeapons.Count; i++)
		{
			if (wingOuterWeapons[i].MaxAmmo > wingOuterWeapons[i].CurrentAmmo)
				return false;
		}

		return true;
	}

	public void TreeHit() {
		// Restarts the five-second timer that CheckTreeHit advances.
		_lastTreeHit = 0;
		treeHit.Play();
		SoundManager.Instance.PlaySoldierCollision();
	}

    public void SetAwakeTriggersEnabled(bool enabled) {
        if (awakeTriggers != null) {
            foreach (AwakeTrigger t in awakeTriggers)
                t.gameObject.SetActive(enabled);
        }
    }

	public void InitVoices() {
		// Only runs when no event exists yet. Types are grouped onto shared rotor events, and a
		// type outside the switch leaves rotorSound null, so all sound updates are skipped.
		if (rotorSound == null)
		{
			switch (Type)
			{
				case HelicopterInfo.eType.None:
				case HelicopterInfo.eType.Sokol:
				case HelicopterInfo.eType.Ninja:
					{
						rotorSound = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Chopper_01);
						break;
					}
				case HelicopterInfo.eType.Cobra:
				case HelicopterInfo.eType.NH90:
				case HelicopterInfo.eType.WZ10:
				case HelicopterInfo.eType.Hog:
					{
						rotorSound = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Chopper_02);
						break;
					}
				case HelicopterInfo.eType.Stallion:
				case HelicopterInfo.eType.Apache:
				case HelicopterInfo.eType.Halo:
				case HelicopterInfo.eType.BlockHawk:
					{
						rotorSound = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Chopper_03);
						break;
					}
				case HelicopterInfo.eType.Hind:
				case HelicopterInfo.eType.WarmWind:
					{
						rotorSound = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Chopper_04);
						break;
					}
				case HelicopterInfo.eType.Moonpod:
					{
						rotorSound = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Chopper_05);
						break;
					}
				case HelicopterInfo.eType.Ufo:
					{
						rotorSound = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Chopper_07);
						break;
					}
				case HelicopterInfo.eType.Platform:
					{
						rotorSound = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Chopper_06);
						break;
					}
				default:
					{
					}
					break;
			}
				
			if (rotorSound != null)
			{
				rotorSound.start();
				// The parameter names must match those in the FMOD event. Reverb is set right away
				// for the current cave state.
				rotorSound.getParameter("speed", out rotorSpeed);
				rotorSound.getParameter("Distance", out rotorDistance);
				rotorSound.getParameter("Reverb", out rotorReverb);
				rotorSound.getParameter("Thrower", out thrower);

				UpdateRotorReverb();
			}
		}
	}

	public void DestroyVoices() {
		if (rotorSound != null)
		{
			// The event fades out before it is released, and the fields are nulled so InitVoices
			// can create a new event.
			rotorSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			rotorSound.release();
			rotorSound = null;
			rotorSpeed = null;
			rotorDistance = null;
			thrower = null;
		}
	}

	/// <summary>
	/// Counts the occupied slots across all three soldier collectors, plus one when the cargo hook
	/// holds something.
	/// </summary>
	public int NumberOfSoldiersAndCargoCarried() {
		int n = 0;
		if (soldierCollector) {
			for (int i = 0; i < soldierCollector.slots.Length; ++i)
			{
				n += soldierCollector.slots[i].isTaken ? 1 : 0;
			}
		}
		if (ropeSoldierCollector1)
		{
			for (int i = 0; i < ropeSoldierCollector1.slots.Length; ++i)
			{
				n += ropeSoldierCollector1.slots[i].isTaken ? 1 : 0;
			}
		}
		if (ropeSoldierCollector2)
		{
			for (int i = 0; i < ropeSoldierCollector2.slots.Length; ++i)
			{
				n += ropeSoldierCollector2.slots[i].isTaken ? 1 : 0;
			}
		}

		if (cargoCollector) {
			n += cargoCollector.IsTaken() ? 1 : 0;
		}
		return n;
	}

	/// <summary>
	/// The cargo hook takes priority with capacity 1. Next come the rope collectors' combined
	/// slots, and the seat collector is used only when there are no rope slots. Rope collectors
	/// with 4 and 4 slots return 8 whatever the seat collector holds.
	/// </summary>
	public int NumberOfSoldiersOrCargoCapacity() {
		if (cargoCollector) {
			return 1;
		}
		int n = 0;
		if (ropeSoldierCollector1)
		{
			n += ropeSoldierCollector1.slots.Length;
		}
		if (ropeSoldierCollector2)
		{
			n += ropeSoldierCollector2.slots.Length;
		}
		if (n > 0) {
			return n;
		}
		if (soldierCollector)
		{
			n += soldierCollector.slots.Length;
		}
		return n;
	}

	public void NumberOfWeapons() {
		int n = 0;
		for (int i = 0; i < MainWeaponPositions.Length; ++i)
		{
			n += 1;
		}
		for (int i = 0; i < WingInnerWeaponPositions.Length; ++i)
		{
			n += 1;
		}
		for (int i = 0; i < WingMiddleWeaponPositions.Length; ++i)
		{
			n += 1;
		}
		for (int i = 0; i < WingOuterWeaponPositions.Length; ++i)
		{
			n += 1;
		}
	}

	public bool IsKilled() {
		return isKilled;
	}

	#endregion

	/// <summary>
	/// Reading .materials gives per-renderer material instances. Raising the render queue by 100 on
	/// those that use the named shader makes them draw after materials in the original queue.
	/// </summary>
	void ChangeGlassMaterial()
	{
		var glassShader = Shader.Find("HeliRescue/Transparent-AlphaBlended-Colored");
		var glassRenderers = this.GetComponentsInChildren<MeshRenderer>();

		for (var i = 0; i < glassRenderers.Length; ++i)
		{
			var mats = glassRenderers[i].materials;
			for (var j = 0; j < mats.Length; ++j)
			{
				if (mats[j].shader == glassShader)
					mats[j].renderQueue += 100;
			}	
		}
	}

	private float extraLift;
	private int levelN;

	bool asleep = false;

	/// <summary>
	/// Updates only the totals; the weapons already loaded are not reloaded (compare the ExtraAmmo
	/// setter).
	/// </summary>
	public void SetExtraAmmo(float value)
	{
		extraAmmo = value;
		RefreshAmmo();
	}

	public void CheckBuddha()
	{
		// Sets buddhaChecked once, on the first inprogress frame when the helicopter passes the x
		// threshold tied to the current level index.
		if (CGame.gameManager.State == GameManager.eState.inprogress && !buddhaChecked) {
			if (levelN == 6 && transform.position.x >= 60 || levelN == 12 && transform.position.x >= 180) {
				buddhaChecked = true;
			}
		}
	}

	/// <summary>
	/// A value of -1 means idle. After TreeHit it counts up from 0 and returns to -1 once more than
	/// 5 seconds have passed.
	/// </summary>
	float _lastTreeHit = -1;
	void CheckTreeHit()
	{
		if (CGame.gameManager.State == GameManager.eState.inprogress && _lastTreeHit >= 0) {
			_lastTreeHit += Time.deltaTime;
			if (_lastTreeHit > 5) {
				_lastTreeHit = -1;
			}
		}
	}

	int rotateCounter = 0;
	int actualRotation = 0;
	Vector3 actualEulerAngle = Vector3.zero;
	bool justTurned = false;
	/// <summary>
	/// For the Sokol only, tracks which quadrant the z roll is in, and counts a full roll when the
	/// tracking returns to state 0. Trace: z 120 sets 90, z 200 sets 180, z 300 sets 270, and z 30
	/// counts a roll and resets to 0. Going from 90 straight to z 300 also counts.
	/// </summary>
	void CheckRotation()
	{
		justTurned = false;
		if (CGame.gameManager.State == GameManager.eState.inprogress && Info.Type == HelicopterInfo.eType.Sokol)
		{
			actualEulerAngle = tr.eulerAngles;
			if (actualRotation == 0)
			{
				if (actualEulerAngle.z > 90 && actualEulerAngle.z < 180)
					actualRotation = 90;
				if (actualEulerAngle.z > 180 && actualEulerAngle.z < 270)
					actualRotation = 270;
			}
			else if (actualRotation == 90)
			{
				if (actualEulerAngle.z > 180 && actualEulerAngle.z < 270)
					actualRotation = 180;
				if (actualEulerAngle.z > 270 && actualEulerAngle.z < 360)
				{
					rotateCounter += 1;
					actualRotation = 0;
					justTurned = true;
				}
			}
			else if (actualRotation == 180)
			{
				if (actualEulerAngle.z > 270 && actualEulerAngle.z < 360)
					actualRotation = 270;
				if (actualEulerAngle.z > 0 && actualEulerAngle.z < 90)
					actualRotation = 90;
			}
			else if (actualRotation == 270)
			{
				if (actualEulerAngle.z > 0 && actualEulerAngle.z < 90)
				{
					rotateCounter += 1;
					actualRotation = 0;
					justTurned = true;
				}
				if (actualEulerAngle.z > 90 && actualEulerAngle.z < 180)
					actualRotation = 180;
			}
			if (justTurned)
			{
				if (PluginManager.social != null)
				{
					if (rotateCounter == 2)
					{
					}
					if (soldierCollector != null && soldierCollector.isFull)
					{
					}
				}
			}
		}
	}

	public void UpdateRotorReverb() {
		if (rotorReverb != null) {
			// Sets 1 in a cave and 0 otherwise. A null game manager counts as outside.
			rotorReverb.setValue(CGame.gameManager != null && CGame.gameManager.isInCave ? 1f : 0f);
		}
	}

    /// <summary>
    /// Totals MaxAmmo per weapon type, not current ammo: two M60s with a maximum of 200 each give
    /// ammo[M60] = 400. The reset loop writes every enum value first, so the += below always finds
    /// its key.
    /// </summary>
    public void RefreshAmmo()
    {
        foreach (var weaponType in (WeaponInfo.eType[])Enum.GetValues(typeof(WeaponInfo.eType)))
        {
            ammo[weaponType] = 0;
        }

        for (int i = 0; i < mainWeapons.Count; i++)
        {
            ammo[mainWeapons[i].Type] += mainWeapons[i].MaxAmmo;
        }

        for (int i = 0; i < wingInnerWeapons.Count; i++)
        {
            ammo[wingInnerWeapons[i].Type] += wingInnerWeapons[i].MaxAmmo;
        }

        for (int i = 0; i < wingMiddleWeapons.Count; i++)
        {
            ammo[wingMiddleWeapons[i].Type] += wingMiddleWeapons[i].MaxAmmo;
        }

        for (int i = 0; i < wingOuterWeapons.Count; i++)
        {
            ammo[wingOuterWeapons[i].Type] += wingOuterWeapons[i].MaxAmmo;
        }
    }

    /// <summary>
    /// For each occupied seat, reads the soldier in the first child and highlights every safe zone
    /// listed on that soldier.
    /// </summary>
    public void CheckSoldierCollector()
    {
        if (soldierCollector) {
            for (int i = 0; i < soldierCollector.slots.Length; i++)
            {
                if (soldierCollector.slots[i].position.childCount > 0)
                {
                    Soldier child = soldierCollector.slots[i].position.GetChild(0).GetComponent<Soldier>();
                    if (child) {
                        for (int j = 0; j < child.safeZones.Count; j++)
                        {
                            child.safeZones[j].GetComponent<SafeZone>().SetHighlighted();
                        }

                    }

                }

            }
        }
    }
}
