/*
 * Drives a physics-based convoy vehicle toward the next ConvoyManager waypoint, or toward a target
 * transform when one is set, and destroys it when its life runs out or it tips over. Update picks
 * the heading, ramps actualSpeed and raises goForward; FixedUpdate reads goForward and pushes the
 * Rigidbody to hold that speed. Waypoint triggers advance wpIdx, and a waypoint the manager
 * reports as -1 calls Stop, which may end the mission. KillJeep swaps the alive model for the
 * wreck, spawns soldiers and notifies weapons, radar and game manager. Save and Reset snapshot and
 * restore this state.
 */
using UnityEngine;

public class JeepConvoy : SaveableObject
{
    public EnemyMG enemyMG;
    public SoldierCollector collector;
    /// <summary>
    /// Disabled together with the collector when the jeep dies and a new convoy is spawned.
    /// </summary>
    public SoldierCapturer soldierTrigger;
    /// <summary>
    /// When set, overrides the waypoint as the steering goal; with a collector it is only followed
    /// while the collector is not full.
    /// </summary>
    public Transform target;
    public float maxSpeed = 1.5f;
    /// <summary>
    /// Desired forward speed, ramped in Update; it also scales the turn rate, so a jeep that has
    /// just started turns slowly.
    /// </summary>
    public float actualSpeed;
    /// <summary>
    /// Lowered by projectile hits; at zero or below the jeep is killed on the next frame while the
    /// game is in progress.
    /// </summary>
    public float life;
    public bool randomRotate;
    public GameObject alive;
    public GameObject destroyed;

    private Transform tr;
    private ConvoyManager cM;
    private Transform targetTr;
    /// <summary>
    /// Index into cM.waypoints of the waypoint the jeep is heading for.
    /// </summary>
    private int wpIdx;
    private int wIdx;
    private int cpIdx;
    private float frameC;
    private float frameCp;
    private float cpOffset;
    private Material[] newMats;
    private Vector3 mPos, tPos;
    private Quaternion nR;
    private bool attackStarted;

    private bool go;
    private bool isKilled;
    private FMOD.Studio.EventInstance audio_movement;
    private FMOD.Studio.ParameterInstance audio_movement_distance;
    /// <summary>
    /// Counts consecutive slow physics steps; starting at -100 gives about 100 steps of grace while
    /// the jeep starts moving.
    /// </summary>
    private int stuck = -100;
    /// <summary>
    /// Only waypoints owned by this convoy advance wpIdx, though the index itself always reads
    /// cM.waypoints.
    /// </summary>
    private ConvoyManager myConvoj;
    private Collider collider;

    public int caveID;

    private Vector3 lastPos;
    private int saved_wpIdx;
    private float saved_speed;
    private Transform saved_target;
    private bool saved_go;

    public void SetConvoj(ConvoyManager convoy)
    {
        myConvoj = convoy;
    }

    protected override void Awake()
    {
        base.Awake();

        body = GetComponent<Rigidbody>();

        // Requires a root object named ConvoyManager in the scene; Start and Update read cM, so
        // they depend on this running first.
        cM = GameObject.Find("/ConvoyManager").GetComponent<ConvoyManager>();
        SetConvoj(cM);

        collider = GetComponent<Collider>();
    }

    /// <summary>
    /// Adds the value as given, so a negative value removes life.
    /// </summary>
    public void AddDamage(float value)
    {
        life += value;
    }

    protected override void Start()
    {
        base.Start();
        tr = transform;
        if (randomRotate)
        {
            tr.eulerAngles = new Vector3(tr.eulerAngles.x, Random.Range(0f, 360f), tr.eulerAngles.z);
        }

        go = true;
        wpIdx = 0;
        // Each jeep starts heading for the first waypoint regardless of where it was placed.
        targetTr = cM.waypoints[wpIdx];
        InitVoices();

        if (CGame.gameManager.mission.Mode == Mission.eMissionMode.Escort)
            CGame.gameManager.radar.Add(gameObject, tag == "Player" ? eRelation.eR_Friendly : eRelation.eR_Enemy);
        else
            CGame.gameManager.radar.Add(gameObject, tag == "Player" ? eRelation.eR_Friendly : eRelation.eR_Enemy);
    }

    /// <summary>
    /// Set by Update, read by FixedUpdate; cleared every frame so no force is applied once the jeep
    /// stops, dies or the game leaves the in-progress state.
    /// </summary>
    private bool goForward;
    private Rigidbody body;

    private void FixedUpdate()
    {
        if (goForward)
        {
            // Splits velocity into the part along the jeep's nose and the sideways part.
            var fwdSpeed = Vector3.Dot(body.velocity, tr.forward);
            var rightSpeed = Vector3.Dot(body.velocity, tr.right);

            // Below half the desired speed counts as slow; e.g. actualSpeed 1.5 and fwdSpeed 0.6
            // increments stuck.
            if (fwdSpeed < actualSpeed * 0.5f)
                stuck++;
            else
                stuck = 0;
            
            var fwdDelta = actualSpeed - fwdSpeed;
            // Once past the grace period, a single slow step lifts the jeep 0.1 up; resetting to
            // -1 means two more slow steps trigger the next lift.
            if (stuck > 0)
            {
                transform.position += Vector3.up * 0.1f;
                stuck = -1;
            }
            else
            {
                // Force is mass times the missing speed over one step, so the target speed is
                // reached in one step; e.g. mass 1000, dt 0.02, delta 0.5 gives 25000, applied one
                // unit behind the pivot.
                body.AddForceAtPosition(tr.forward * (fwdDelta * body.mass / Time.fixedDeltaTime), tr.position - tr.forward);
                // Cancels all sideways velocity in one step so the jeep does not drift.
                body.AddForce(tr.right * (-rightSpeed * body.mass / Time.fixedDeltaTime));
            }
        }
    }

    void Update()
    {
        goForward = false;
        if (go && !isKilled)
        {
            if (CGame.gameManager.State == GameManager.eState.inprogress)
            {
                // Falls back to the current waypoint when there is no target or the collector is
                // already full.
                if (collector != null)
                {
                    if (target!= null && !collector.isFull)
                    {
                        targetTr = target;
                    }
                    else
                    {
                        targetTr = cM.waypoints[wpIdx];
                    }
                }
                else
                {
                    if (target != null)
                    {
                        targetTr = target;
                    }
                    else
                    {
                        targetTr = cM.waypoints[wpIdx];
                    }
                }

                // Heights are dropped so the jeep only yaws toward the goal and never pitches.
                tPos = new Vector3(targetTr.position.x, 0, targetTr.position.z);
                mPos = new Vector3(tr.position.x, 0, tr.position.z);
                nR = Quaternion.LookRotation(tPos - mPos);
                tr.rotation = Quaternion.Slerp(tr.rotation, nR, Time.deltaTime * actualSpeed);

                // Speed grows by one unit per second up to maxSpeed; with maxSpeed 1.5 it is
                // reached 1.5 seconds after start.
                actualSpeed += Time.deltaTime;
                actualSpeed = Mathf.Clamp(actualSpeed, 0, maxSpeed);
                goForward = true;

                // A dot product under 0.5 means the jeep is tilted more than 60 degrees, which
                // counts as overturned.
                if (life <= 0 || Vector3.Dot(tr.up, Vector3.up)<0.5f)
                {
                    KillJeep();
                }
            }

            // Sound follows the user setting every frame: the event is created when sound is on
            // and released when it is off.
            if (!isKilled)
            {
                if (User.IsSoundEnabled)
                {
                    if (audio_movement == null)
                        InitVoices();
                }
                else
                {
                    if (audio_movement != null)
                        DestroyVoices();
                }
            }

            // Position is only pushed to FMOD when the jeep moved since the last frame.
            if (audio_movement != null && lastPos != transform.position)
            {
                audio_movement.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            }

            if (audio_movement_distance != null)
            {
                // Distance to the camera is clamped to 0..20 before it drives the sound parameter.
                audio_movement_distance.setValue(Mathf.Clamp(Vector3.Distance(tr.position, CGame.mainCamera.position), 0f, 20f));
            }
        }

        // Runs even when the jeep is stopped or dead, starting a disarm coroutine each frame while
        // the helicopter is dead.
        if (CGame.gameManager.helicopter.IsKilled())
        {
            StartCoroutine(AttackHeli(false));
        }

        lastPos = transform.position;
    }

    /// <summary>
    /// Arms or disarms the mounted machine gun against the helicopter; attackStarted keeps repeated
    /// arm calls from restarting it.
    /// </summary>
    public System.Collections.IEnumerator AttackHeli(bool attack)
    {
        // Jeeps far from the origin on z wait half a second before acting.
        if (Mathf.Abs(transform.position.z) > 15)
        {
            yield return new WaitForSeconds(0.5f);
        }
        if (enemyMG)
        {
            if (attack)
            {
                if (!attackStarted)
                {
                    enemyMG.Activate(true);
                    enemyMG.SetTarget(CGame.gameManager.helicopter.gameObject);
                    attackStarted = true;
                }
            }
            else
            {
                attackStarted = false;
                enemyMG.Activate(false);
                enemyMG.SetTarget(null);
                yield return new WaitForSeconds(5);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Projectile triggers only cost life; the return keeps them from being tested as
        // waypoints.
        if (other.gameObject.tag == "Projectile")
        {
            var ammo = other.gameObject.GetComponent<Ammo>();
            life -= ammo.damage;
            return;
        }

        if (other.CompareTag("Waypoint"))
        {
            // CheckWPIdx gives the index of the waypoint touched, and the jeep then heads for the
            // one after it.
            if (myConvoj && myConvoj.HasWaypoint(other.gameObject))
            {
                wpIdx = cM.CheckWPIdx(other.transform);
                if (wpIdx != -1)
                {
                    wpIdx++;
                }
                else
                {
                    // Stop clears go, so Update no longer reads cM.waypoints with the -1 index.
                    Stop();
                }
            }
        }
    }

    void OnCollisionEnter(Collision other)
    {
        // Same damage rule as the trigger path, for projectiles with solid colliders.
        if (other.gameObject.tag == "Projectile")
        {
            var ammo = other.collider.gameObject.GetComponent<Ammo>();
            life -= ammo.damage;
        }
    }
    
    void OnDisable()
    {
        DestroyVoices();
    }

    /// <summary>
    /// Guarded by isKilled so the wreck, soldiers, weapon notices and achievement happen once.
    /// </summary>
    private void KillJeep()
    {
        if (!isKilled)
        {
            Logger.Log(gameObject.name + " killed!");
            // Captured soldiers are released only when the manager spawns a new convoy.
            if (collector && cM.SpawnNewConvoy())
            {
                StartCoroutine(collector.EmptySlots(tr));
                collector.gameObject.SetActive(false);
                soldierTrigger.gameObject.SetActive(false);
            }

            // Enemy jeeps drop two soldiers, each within one unit of the wreck on x and z.
            if (gameObject.tag != "Player")
            {
                var soldier = Instantiate(Storage.Instance.p_enemy_soldier);
                soldier.transform.position = destroyed.transform.position + new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f));

                soldier = Instantiate(Storage.Instance.p_enemy_soldier);
                soldier.transform.position  =destroyed.transform.position + new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f));
            }
            else
            {
                Logger.Log("SPAWN FRIENDLIES");
            }


            alive.SetActive(false);
            // The wreck is detached before the jeep object is deactivated below, so it stays
            // visible in the world.
            destroyed.transform.parent = null;
            destroyed.SetActive(true);

            isKilled = true;
            DestroyVoices();

            SoundManager.Instance.PlayExplosion(tr, 25f);

            // Every weapon list is scanned for weapons aimed at this jeep so each can confirm the
            // kill.
            for (var i = 0; i < CGame.gameManager.mainWeapons.Count; i++)
            {
                if (CGame.gameManager.mainWeapons[i].target == tr)
                {
                    CGame.gameManager.mainWeapons[i].KillConfirm();
                }
            }

            for (var i = 0; i < CGame.gameManager.wingInnerWeapons.Count; i++)
            {
                if (CGame.gameManager.wingInnerWeapons[i].target == tr)
                {
                    CGame.gameManager.wingInnerWeapons[i].KillConfirm();
                }
            }

            for (var i = 0; i < CGame.gameManager.wingMiddleWeapons.Count; i++)
            {
                if (CGame.gameManager.wingMiddleWeapons[i].target == tr)
                {
                    CGame.gameManager.wingMiddleWeapons[i].KillConfirm();
                }
            }

            for (var i = 0; i < CGame.gameManager.wingOuterWeapons.Count; i++)
            {
                if (CGame.gameManager.wingOuterWeapons[i].target == tr)
                {
                    CGame.gameManager.wingOuterWeapons[i].KillConfirm();
                }
            }
            if (PluginManager.social!=null)
                PluginManager.social.ReportAchievement(eAchievement.Desrtoy50OfEveryEnemy, 1);
            gameObject.SetActive(false);

            CGame.gameManager.radar.Remove(gameObject.transform);
            CGame.gameManager.EnemyDestroyed(this);
        }
    }

    /// <summary>
    /// Order matters: a hostage failure changes the state first, so the escort and supply checks
    /// below, which need an in-progress game, are then skipped.
    /// </summary>
    private void Stop()
    {
        go = false;
        if (collector && !collector.isEmpty && CGame.gameManager.State == GameManager.eState.inprogress)
        {
            CGame.gameManager.deathType = GameManager.eDeathType.hostages;
            CGame.gameManager.ChangeState(GameManager.eState.failed);
            // fail because the player was not fast enough to rescue the hostages
        }
        if (CGame.gameManager.State == GameManager.eState.inprogress 
            && CGame.gameManager.mission.Mode == Mission.eMissionMode.Escort)
        {
            CGame.gameManager.missionComplete = true;
        }
        if (CGame.gameManager.State == GameManager.eState.inprogress 
            && CGame.gameManager.mission.Mode == Mission.eMissionMode.AttackSupply)
        {
            CGame.gameManager.deathType = GameManager.eDeathType.convoyleft;
            CGame.gameManager.ChangeState(GameManager.eState.failed);
            // fail the mission because some convoy reached the end of attack patrol (e.g. the convoy survived and the player wasn't fast enough to win)
        }
    }

    /// <summary>
    /// Creates and starts the movement sound and fetches its Distance parameter; if no event is
    /// returned both stay unset and Update skips them.
    /// </summary>
    private void InitVoices()
    {
        audio_movement = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Vehicle_Movement_02);
        if (audio_movement != null)
        {
            audio_movement.start();
            audio_movement.getParameter("Distance", out audio_movement_distance);
        }
    }

    /// <summary>
    /// Stops with fade-out, releases the event and clears the field so InitVoices can create a new
    /// one.
    /// </summary>
    private void DestroyVoices()
    {
        if (audio_movement != null)
        {
            audio_movement.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            audio_movement.release();
            audio_movement = null;
        }
    }

    public bool IsKilled()
    {
        return isKilled;
    }

    /// <summary>
    /// Stores the parent of the wreck when killed, because KillJeep detached it from the jeep.
    /// </summary>
    protected override void Save()
    {
        base.Save();
        saved_active = gameObject.activeInHierarchy;
        savedKilled = isKilled;
        saved_go = go;

        savedTransformPosition = transform.position;
        savedTransformRotation = transform.rotation;

        savedLocalPosition1 = alive.transform.localPosition;
        savedLocalRotation1 = alive.transform.localRotation;

        savedLocalPosition2 = destroyed.transform.localPosition;
        savedLocalRotation2 = destroyed.transform.localRotation;

        if (!savedKilled)
            savedParent = alive.transform.parent;
        else
            savedParent = destroyed.transform.parent;

        savedLife = life;

        saved_wpIdx = wpIdx;

        saved_speed = actualSpeed;

        saved_target = target;
    }

    protected override void Reset()
    {
        base.Reset();
        isKilled = savedKilled;
        go = saved_go;

        transform.position = savedTransformPosition;
        transform.rotation = savedTransformRotation;
        // A living snapshot puts both models back under the saved parent; a dead one reparents
        // only the wreck.
        if (!savedKilled)
        {
            gameObject.SetActive(true);
            alive.SetActive(true);
            destroyed.SetActive(false);
            alive.transform.parent = savedParent;
            destroyed.transform.parent = savedParent;
        }
        else
        {
            gameObject.SetActive(false);
            alive.SetActive(false);
            destroyed.SetActive(true);
            destroyed.transform.parent = savedParent;
        }

        alive.transform.localPosition = savedLocalPosition1;
        alive.transform.localRotation = savedLocalRotation1;

        destroyed.transform.localPosition = savedLocalPosition2;
        destroyed.transform.localRotation = savedLocalRotation2;

        life = savedLife;

        wpIdx = saved_wpIdx;

        // Radar registration is rebuilt to match the restored alive or dead state.
        if (!isKilled && saved_active)
            CGame.gameManager.radar.Add(gameObject, tag == "Player" ? eRelation.eR_Friendly : eRelation.eR_Enemy);
        else
            CGame.gameManager.radar.Remove(gameObject.transform);

        actualSpeed = saved_speed;

        target = saved_target;
    }
}
