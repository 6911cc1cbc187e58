/*
 * Drives an enemy unit that either follows its convoy's waypoint route or heads for a defended
 * object, and that can be rolled back to a saved state. Start records the debris hierarchy under
 * the destroyed object and decides whether the unit sits beneath ground geometry. Update turns
 * colliders and physics on or off depending on whether the helicopter is in the unit's cave.
 * During a frame, candidate targets are offered through SetTarget and SetShootTarget, and
 * LateUpdate then settles movement and resets the nearest-wins distance gates. FixedUpdate applies
 * velocity-correcting forces to convoy members, while Save and Reset snapshot and restore alive or
 * destroyed state, poses, life and waypoint progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LS.P31;
using UnityEngine.SceneManagement;

public class EnemyController : SaveableObject
{
    public bool stationary = false;
    public bool mustBeDestroyed = false;

    public GameObject alive;
    public GameObject destroyed;
    public float life = 0;
    /// <summary>
    /// Copied from life in Awake and used only as the divisor in GetHPRate; if life is 0 at Awake,
    /// that ratio is a float division by zero.
    /// </summary>
    private float max_life = 0;
    protected GameObject target = null;
    protected GameObject shootTarget = null;
    protected bool goingToWaypoint = false;
    public Transform[] waypoints;
    /// <summary>
    /// EnemyConvoyManager.Init sets this to the route length minus the member's place in its route
    /// queue; OnTriggerEnter halts the member at index last_wp_index - 1.
    /// </summary>
    public int last_wp_index;
    protected ConvoyManager myConvoj = null;

    protected float go = 0;
    protected bool isKilled = false;

    public bool IsInCave = false;

    protected Coin[] myCoins;
    protected Rigidbody body;                 // If null, freezing will not happen 
    protected Transform tr;
    public int caveID;
    protected Vector3 lastpos;
    private Collider collider;
    private bool init_material = false;

    /// <summary>
    /// Index of the waypoint currently being headed for; only Waypoint triggers that belong to this
    /// unit's convoy advance it.
    /// </summary>
    private int waypointidx = 0;

    /// <summary>
    /// Local poses of every non-coin descendant of destroyed, captured once in Start and reapplied
    /// by Reset to reassemble the debris.
    /// </summary>
    private List<TransformSave> transform_saves = new List<TransformSave>();

    private class TransformSave
    {
        public Transform _object;
        public Vector3 position;
        public Quaternion rotation;
    }

    protected bool fireAllowd = true;
    protected bool freezingStuffEnabled = true;

    public virtual void SetFireAllowed(bool value)
    {
        fireAllowd = value;
    }

    protected override void Awake()
    {
        base.Awake();

        body = GetComponent<Rigidbody>();
        // A stationary unit loses its Rigidbody at once, so body stays null for it and the
        // body-guarded freezing in Update never runs.
        if (stationary)
        {
            DestroyImmediate(body);
        }

        tr = transform;
        collider = GetComponent<Collider>();

        // Taken after the inspector value is in place, so GetHPRate measures against the starting
        // life.
        max_life = life;
    }

    void OnEnable()
    {
        // Guarded because the manager may not be set yet when the object first enables; Start
        // repeats this registration without the guard.
        if (CGame.gameManager)
        {
            CGame.gameManager.radar.Add(gameObject, mustBeDestroyed ? eRelation.eR_Enemy : eRelation.eR_Neutral);
        }
    }

    /// <summary>
    /// Depth-first walk that records each child's local pose before descending into it; a child
    /// holding a Coin is skipped together with its whole subtree, because ResetCoins repositions
    /// coins separately.
    /// </summary>
    private void GetTransforms(Transform parent)
    {
        for (int i = 0, len = parent.transform.childCount; i < len; i++)
        {
            Transform child = parent.transform.GetChild(i);
            if (child.GetComponent<Coin>())
            {
                continue;
            }

            TransformSave transform_data = new TransformSave();
            transform_data._object = parent.transform.GetChild(i);
            transform_data.position = transform_data._object.localPosition;
            transform_data.rotation = transform_data._object.localRotation;
            transform_saves.Add(transform_data);
            GetTransforms(transform_data._object);
        }
    }

    /// <summary>
    /// Puts every coin found in Start back under destroyed at its origin with zero rotation and
    /// reactivates it; does nothing before Start has filled myCoins.
    /// </summary>
    private void ResetCoins()
    {
        if (myCoins == null)
        {
            return;
        }

        for (int i = 0, len = myCoins.Length; i < len; ++i)
        {
            Coin coin = myCoins[i];
            coin.transform.parent = destroyed.transform;
            coin.transform.localRotation = Quaternion.Euler(0, 0, 0);
            coin.transform.localPosition = Vector3.zero;
            coin.gameObject.SetActive(true);
        }
    }

    protected override void Start()
    {
        base.Start();

        // The true argument includes inactive coins, so coins hidden at load are still found.
        myCoins = destroyed.transform.GetComponentsInChildren<Coin>(true);

        CGame.gameManager.radar.Add(gameObject, mustBeDestroyed ? eRelation.eR_Enemy : eRelation.eR_Neutral);

        GetTransforms(destroyed.transform);

        Transform mTransform = transform;
        RaycastHit hit = new RaycastHit();
        // Casts straight down from 10000 units above through the helicopter's ground layer. The
        // unit counts as in a cave when the ground hit is more than 1 unit above it: a unit at y 5
        // with a hit at y 20 gives 19 > 5, while a hit at y 5.5 gives 4.5 and is not a cave. With
        // no hit, IsInCave keeps its serialized value.
        if (Physics.Raycast(mTransform.position + new Vector3(0, 10000, 0), -Vector3.up, out hit, float.MaxValue, CGame.gameManager.helicopter.groundLayer))
        {
            IsInCave = (hit.point.y - 1) > mTransform.position.y;
        }
    }


    protected virtual void Update()
    {
        if (myConvoj)
        {
            if (CGame.gameManager.State == GameManager.eState.inprogress)
            {
                // Fails the mission when a member of a convoy that does not stop in order heads
                // for index last_wp_index - 1, which is the route's final waypoint when
                // stopInOrder is false; the cast throws if myConvoj is not an EnemyConvoyManager.
                if (CGame.gameManager.mission.Mode == Mission.eMissionMode.AttackSupply && waypointidx == last_wp_index - 1 && !((EnemyConvoyManager)myConvoj).stopInOrder)
                {
                    CGame.gameManager.deathType = GameManager.eDeathType.convoyleft;
                    CGame.gameManager.ChangeState(GameManager.eState.failed);
                }
            }

            if (!init_material)
            {
                init_material = true;
                GetComponent<Collider>().material.staticFriction = 0;
                GetComponent<Collider>().material.dynamicFriction = 0;
                GetComponent<Collider>().material.frictionCombine = PhysicMaterialCombine.Minimum;
            }
        }
        else if (!stationary)
        {
            // Free-moving units outside a convoy are only physical while the helicopter is in
            // their cave; the work below runs only when that state flips, not every frame.
            bool enableColliders = CGame.gameManager.helicopter.caveIDs.Contains(caveID);

            if (enableColliders != collider.enabled)
            {
                collider.enabled = enableColliders;

                if (!collider.enabled)
                {
                    // On leaving the helicopter's cave the body is frozen, and the unit is dropped
                    // from the camera, from both target slots and from the helicopter's target
                    // list.
                    if (body && freezingStuffEnabled)
                    {
                        body.Sleep();
                        body.constraints = RigidbodyConstraints.FreezeAll;
                    }
                    CGame.cameraManager.RemoveEnemy(transform);
                    SetTarget(null, float.MaxValue, null);
                    SetShootTarget(null, float.MaxValue);
                    StartCoroutine(AttackHeli(false));
                    CGame.gameManager.helicopter.RemoveTrarget(transform);
                }
                else
                {
                    if (body && freezingStuffEnabled)
                    {
                        body.constraints = RigidbodyConstraints.None;
                    }
                }
            }
        }

        // Checked every frame after the branches above; while the helicopter is dead this clears
        // the shoot target (when firing is allowed) and stops attacking.
        if (CGame.gameManager.helicopter.IsKilled())
        {
            SetShootTarget(null, float.MaxValue);
            StartCoroutine(AttackHeli(false));
        }
    }

    /// <summary>
    /// Per-frame distance gates. SetTarget and SetShootTarget accept a candidate only if it is
    /// nearer than the last one accepted this frame, and LateUpdate resets both gates to
    /// float.MaxValue. For example, offers at 30, 20 and 40 in one frame accept 30, then 20, and
    /// reject 40.
    /// </summary>
    protected float lastTargetDistance = float.MaxValue;
    protected float lastShootTargetDistance = float.MaxValue;

    /// <summary>
    /// The helicopter is refused outright unless its caveIDs contain this unit's caveID. A null
    /// target is always accepted and stores d, so passing float.MaxValue leaves later candidates in
    /// the same frame eligible.
    /// </summary>
    public virtual bool SetTarget(GameObject target, float d, GameObject shootTarget = null)
    {
        if (target == CGame.gameManager.helicopter.gameObject && !CGame.gameManager.helicopter.caveIDs.Contains(caveID))
        {
            return false;
        }

        if (d < lastTargetDistance || target == null)
        {
            lastTargetDistance = d;
            this.target = target;
            return true;
        }
        return false;
    }

    public virtual bool SetShootTarget(GameObject target, float d)
    {
        // When the helicopter is in another cave, any candidate is turned into a clearing request.
        if (!CGame.gameManager.helicopter.caveIDs.Contains(caveID))
        {
            target = null;
            d = float.MaxValue;
        }

        // Checked after that conversion, so while firing is disallowed even a clearing request is
        // refused and shootTarget keeps its value.
        if (!fireAllowd)
        {
            return false;
        }

        if (d < lastShootTargetDistance || target == null)
        {
            lastShootTargetDistance = d;
            this.shootTarget = target;
            return true;
        }
        return false;
    }

    public void SetGo(float value)
    {
        go = value;
    }

    /// <summary>
    /// stuck starts at -100, so a convoy member must be slow for 101 physics steps before its first
    /// nudge. After a nudge it is -1, so two more slow steps trigger the next one, and a single
    /// step at speed resets it to 0.
    /// </summary>
    private int stuck = -100;
    protected float actualSpeed = 1.75f;

    public virtual IEnumerator AttackHeli(bool attack)
    {
        yield return new WaitForSeconds(0);
    }

    public virtual void AddDamage(float value)
    {
        life += value;
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Projectile" && (this as MultiTankController) == null)
        {
            Ammo ammo = other.gameObject.GetComponent<Ammo>();
            life -= ammo.damage;
        }

        // Only waypoints whose grandparent is this unit's convoy count, so routes of other convoys
        // crossing the path are ignored.
        if (myConvoj && other.gameObject.tag == "Waypoint" && other.transform.parent.parent.gameObject == myConvoj.gameObject)
        {
            // With a 5-waypoint route and last_wp_index 4, reaching indices 1 to 3 heads on at
            // full drive. The trigger that makes the index 4 steps it back to 3 with go 0, so the
            // member halts at its queue slot; any higher index clears the target.
            ++waypointidx;
            if (waypointidx < last_wp_index)
            {
                float d = (transform.position - waypoints[waypointidx].position).magnitude;
                SetTarget(waypoints[waypointidx].gameObject, d);
                StartCoroutine(AttackHeli(true));
                // Mathf.Clamp(100000, -1, 1) is simply 1, meaning full forward drive.
                SetGo(Mathf.Clamp(100000, -1, 1));
                goingToWaypoint = true;
            }
            else if(waypointidx == last_wp_index)
            {
                waypointidx = last_wp_index - 1;
                float d = (transform.position - waypoints[waypointidx].position).magnitude;
                SetTarget(waypoints[waypointidx].gameObject, d);
                StartCoroutine(AttackHeli(true));
                SetGo(0);
                goingToWaypoint = true;
            }
            else
            {
                SetTarget(null, float.MaxValue);
                StartCoroutine(AttackHeli(false));
                SetGo(0);
                goingToWaypoint = false;
            }
        }
    }

    protected bool goForward;

    public void LateUpdate()
    {
        // A target deactivated elsewhere is dropped, so the branch below can choose a new one in
        // the same frame.
        if (target && !target.activeInHierarchy)
        {
            SetTarget(null, float.MaxValue);
        }

        if (!target)
        {
            // The index check keeps convoy members from reading past the route end; once
            // waypointidx reaches waypoints.Length, no waypoint is chosen and the defended object
            // is tried instead, but only while its health is above 0.
            if (myConvoj && waypointidx < waypoints.Length)
            {
                float d = (transform.position - waypoints[waypointidx].position).magnitude;
                SetTarget(waypoints[waypointidx].gameObject, d);
                StartCoroutine(AttackHeli(true));
                SetGo(Mathf.Clamp(100000, -1, 1));
                goingToWaypoint = true;
            }
            else if (CGame.gameManager.toBeDefended && CGame.gameManager.toBeDefended.GetHealth() > 0)
            {
                SetTarget(CGame.gameManager.toBeDefended.gameObject, 100000);
                StartCoroutine(AttackHeli(true));

                SetGo(Mathf.Clamp(100000, -1, 1));
                goingToWaypoint = false;
            }

        }
        else if ((target.transform.position - transform.position).sqrMagnitude <= 1)
        {
            SetTarget(null, float.MaxValue);
            StartCoroutine(AttackHeli(false));
            SetGo(0);
            goingToWaypoint = false;
            goForward = false;
        }

        // Reset after all of this frame's offers, so the nearest-wins comparison starts fresh next
        // frame.
        lastTargetDistance = float.MaxValue;
        lastShootTargetDistance = float.MaxValue;
    }

    void FixedUpdate()
    {
        // Only convoy members are driven here, and body is used without a null check.
        if (!myConvoj)
        {
            return;
        }

        if (goForward)
        {
            // lv and sv are the forward and sideways components of the velocity.
            float lv = Vector3.Dot(body.velocity, tr.forward);
            float sv = Vector3.Dot(body.velocity, tr.right);

            // Slow means below half of actualSpeed, which is 0.875 with the default 1.75.
            if (lv < actualSpeed * 0.5f)
            {
                stuck++;
            }
            else
                stuck = 0;

            float cv = (actualSpeed - lv);
            if (stuck > 0)
            {
                // A stuck member is lifted 0.1 units instead of being pushed on that step.
                transform.position += Vector3.up * 0.1f;
                stuck = -1;
            }
            else
            {
                // Force times fixedDeltaTime divided by mass equals cv, so in one step the default
                // force mode changes forward speed by exactly the shortfall to actualSpeed, before
                // contacts act; lv 1.0 gives cv 0.75. The second force cancels sideways speed the
                // same way.
                body.AddForce(tr.forward * cv * body.mass / Time.fixedDeltaTime);
                body.AddForce(tr.right * (-sv) * body.mass / Time.fixedDeltaTime);
            }
        }
        else
        {
            // Without goForward, the same scaling cancels the whole velocity in one step, braking
            // to a halt.
            body.AddForce(body.velocity * (-(body.mass / Time.fixedDeltaTime)));
        }
    }

    public bool IsGoingWaypoint()
    {
        return goingToWaypoint;
    }

    public void SetConvoj(ConvoyManager value)
    {
        myConvoj = value;
    }

    public bool IsKilled()
    {
        return isKilled;
    }

    protected override void Save()
    {
        // The saved* fields other than the two waypoint counters come from SaveableObject; the
        // parent recorded is that of whichever half, alive or destroyed, is current.
        base.Save();
        saved_active = gameObject.activeInHierarchy;

        savedKilled = isKilled;
        savedTransformPosition = transform.position;
        savedTransformRotation = transform.rotation;

        savedLocalPosition1 = alive.transform.localPosition;
        savedLocalRotation1 = alive.transform.localRotation;

        savedLocalPosition2 = destroyed.transform.localPosition;
        savedLocalRotation2 = destroyed.transform.localRotation;

        if (!savedKilled)
        {
            savedParent = alive.transform.parent;
        }
        else
        {
            savedParent = destroyed.transform.parent;
        }

        savedLife = life;
        saved_waypointidx = waypointidx;
        saved_last_wp_index = last_wp_index;
    }

    private int saved_last_wp_index;
    private int saved_waypointidx;

    protected override void Reset()
    {
        base.Reset();

        isKilled = savedKilled;
        transform.position = savedTransformPosition;
        transform.rotation = savedTransformRotation;

        // An alive snapshot shows the alive half, gathers the coins back and reparents both
        // halves; a killed one leaves this object inactive with the destroyed half placed at the
        // saved root pose.
        if (!savedKilled)
        {
            gameObject.SetActive(true);
            alive.SetActive(true);
            destroyed.SetActive(false);

            ResetCoins();
            alive.transform.parent = savedParent;
            destroyed.transform.parent = savedParent;
        }
        else
        {
            gameObject.SetActive(false);
            alive.SetActive(false);
            destroyed.SetActive(true);

            destroyed.transform.parent = savedParent;
            destroyed.transform.position = savedTransformPosition;
            destroyed.transform.rotation = savedTransformRotation;
        }

        alive.transform.localPosition = savedLocalPosition1;
        alive.transform.localRotation = savedLocalRotation1;

        destroyed.transform.localPosition = savedLocalPosition2;
        destroyed.transform.localRotation = savedLocalRotation2;

        // Re-poses and reactivates every recorded debris piece, undoing any scattering since
        // Start.
        for (int i = 0; i < transform_saves.Count; ++i)
        {
            transform_saves[i]._object.localPosition = transform_saves[i].position;
            transform_saves[i]._object.localRotation = transform_saves[i].rotation;
            transform_saves[i]._object.gameObject.SetActive(true);
        }

        // StartCoroutine needs an active object, hence the activeInHierarchy check.
        if (!isKilled && gameObject.activeInHierarchy)
        {
            StartCoroutine(AttackHeli(false));
        }

        life = savedLife;
        last_wp_index = saved_last_wp_index;
        waypointidx = saved_waypointidx;

        if (!isKilled && saved_active)
        {
            CGame.gameManager.radar.Add(gameObject, eRelation.eR_Enemy);
        }
        else
        {
            CGame.gameManager.radar.Remove(gameObject.transform);
        }

        ReInit();
    }

    /// <summary>
    /// Clears targets and drive, and resets a RocketShooter found anywhere below (inactive ones
    /// included), so a restored unit starts from rest.
    /// </summary>
    private void ReInit()
    {
        target = null;
        shootTarget = null;
        goingToWaypoint = false;
        go = 0;

        RocketShooter rocketShooter = transform.GetComponentInChildren<RocketShooter>(true);
        if (rocketShooter)
        {
            rocketShooter.ResetWeapon();
        }
    }

    /// <summary>
    /// Fraction of starting life left; 30 out of 120 gives 0.25.
    /// </summary>
    public override float GetHPRate()
    {
        return life / max_life;
    }
}
