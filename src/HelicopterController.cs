/*
 * Drives an enemy helicopter through a Rigidbody. Each FixedUpdate, Move pushes the body toward a
 * destination that cycles through the checkpoint positions or tracks the player's helicopter,
 * while Update keeps speed, animation counters, cave membership and the movement sound current.
 * Targeting flows from SetShootTarget into the rocket and machine-gun weapons and into the
 * AttackHeli coroutine, which sets attackStarted; that flag changes both Update's branch and
 * Move's steering. When life reaches zero in Update, KillTank swaps in the wreck, spawns soldiers,
 * clears player weapons aimed at it and deactivates the object, after which FixedUpdate stops
 * moving it.
 */
using System.Collections.Generic;
using UnityEngine;

public class HelicopterController : EnemyController
{
    /// <summary>
    /// Inspector-editable pair of a material array and an index; wheelControl and cPControl both
    /// use this shape.
    /// </summary>
    [System.Serializable]
    public class wheel
    {
        [SerializeField]
        public Material[] frameMaterial;
        [SerializeField]
        public int materialID;
    }
    public int coinNum = 3;
    private float min_altitude = 15.0f;

    [SerializeField]
    float MaxSpeed = 20.0f;

    public wheel wheelControl;
    public RocketShooter rocketShooter;
    public EnemyMG enemyMG;
    public wheel cPControl;
    public float speed;

    int wIdx;
    int cpIdx;
    float frameC;
    float frameCp;
    float cpOffset;
    Vector3 mPos;
    Vector3 tPos;
    Quaternion nR;

    [SerializeField]
    List<Transform> Checkpoints;
    [SerializeField]
    bool followPlayer;

    private Vector3 V = new Vector3(1, 1, 1);
    private float maxspeed = 10;
    private bool following = false;
    protected bool attackStarted;

    /// <summary>
    /// Positions copied once in Awake from Checkpoints; null when that list is empty, which Update
    /// and Move treat as having no patrol route.
    /// </summary>
    private Vector3 [] checkpoints;
    /// <summary>
    /// Index into checkpoints of the current patrol target; wherever it is advanced, it wraps from
    /// Length back to 0.
    /// </summary>
    private int nextcp;

    private Vector3 followingPosition;

    /// <summary>
    /// World point that Move steers toward; replaced on checkpoint arrival and, when followPlayer
    /// is set, on every physics step.
    /// </summary>
    [SerializeField]
    private Vector3 destination;
    /// <summary>
    /// Desired velocity from the previous Move step, used to measure how much the desired velocity
    /// changed.
    /// </summary>
    Vector3 prev = Vector3.zero;
    /// <summary>
    /// False makes the next Move step ignore that change, so a jump to a new destination does not
    /// produce a force spike.
    /// </summary>
    bool start = false;

    FMOD.Studio.EventInstance audio_movement;
    FMOD.Studio.ParameterInstance audio_movement_distance;

    /// <summary>
    /// caveID as it was at Start, restored whenever the player's helicopter lists no caves and
    /// again by Reset.
    /// </summary>
    private int savedCaveId;

    protected override void Awake()
    {
        base.Awake();   
        // Only a non-empty list builds the array; otherwise checkpoints stays null.
        if(Checkpoints.Count>0)
        {
            checkpoints = new Vector3[Checkpoints.Count];
            for (int i=0; i<Checkpoints.Count; i++)
            {
                checkpoints[i] = Checkpoints[i].position;
            }
            // The climb's arrival moves on from the last one, so the patrol starts at the first.
            nextcp = checkpoints.Length - 1;
        }
    }

    protected override void Start()
    {
        // Coins are created against the wreck's transform, which KillTank later detaches and
        // shows.
        GameManager.CreateCoins(coinNum, destroyed.transform);
        base.Start();
        tr = transform;
        InitVoices();

        // Ten units above the player's helicopter, read once at spawn.
        min_altitude = CGame.gameManager.helicopter.transform.position.y+10.0f;


        prev = Vector3.zero;
        // The first aim point is 10 units straight up and has no horizontal part. When checkpoints
        // exist, the first Move step therefore counts it as reached and wraps nextcp from Length-1
        // to 0.
        destination =  body.worldCenterOfMass + Vector3.up * 10;

        // Read once; Move scales its x by 10 and its z by 5 to place this helicopter beside the
        // player when followPlayer is set.
        followingPosition = CGame.gameManager.helicopter.GetFolloingPosition();

        savedCaveId = caveID;

        freezingStuffEnabled = false;
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();

        
            // Tracks the first cave the player's helicopter is in, falling back to the spawn cave
            // when that list is empty.
            caveID = CGame.gameManager.helicopter.caveIDs.Count > 0 ? CGame.gameManager.helicopter.caveIDs[0] : savedCaveId;

        goForward = false;

        // Following needs the option on, the player's helicopter not wrecked, and more than 20
        // units between them; within 20 the checkpoint branch applies.
        if (followPlayer && !CGame.gameManager.helicopter.destroyed.activeSelf && (CGame.gameManager.helicopter.transform.position - transform.position).magnitude > 20)
            following = true;
        else
            following = false;
        
        if (!isKilled)
        {
            if (!attackStarted)
            {
                Vector3 deltaPos = Vector3.zero;
                // Without a live player, or with neither following nor a route, speed decays by 2
                // per second; for example, a speed of 6 reaches 0 after 3 seconds.
                if (CGame.gameManager.isHeliAlive && (following || checkpoints!=null))
                {
                    if(following)
                    {
                        deltaPos = tPos;
                        tPos = CGame.gameManager.helicopter.transform.position + Vector3.forward * 15;
                        // maxspeed only grows here: it takes 1.1 times the player's velocity
                        // whenever that is larger, and the clamp below then allows that speed.
                        maxspeed = Mathf.Max(maxspeed, CGame.gameManager.helicopter.velocity * 1.1f);
                        deltaPos = tPos - deltaPos;
                    }
                    else
                    {
                        tPos = checkpoints[nextcp];
                    }
                }
                else {
                    speed -= Time.deltaTime * 2;
                    actualSpeed = speed;
                }
                // Both speed fields are clamped to 0..maxspeed every frame, whichever branch ran.
                actualSpeed = speed = Mathf.Clamp(speed, 0, maxspeed );
                if (myConvoj)
                {
                    goForward = go != 0;
                }
                else
                {
                }
                // Counters advance by speed times time. wIdx steps each time frameC passes 0.3,
                // and cpIdx each time frameCp passes 0.15, so cpIdx runs about twice as fast.
                frameC += Time.deltaTime * speed;
                frameCp += Time.deltaTime * speed;
                if (frameC > 0.3f)
                {
                    wIdx += 1;
                    frameC = 0;
                }
                if (frameCp > 0.15f)
                {
                    cpIdx += 1;
                    frameCp = 0;
                }
            }
            else
            {
                // During an attack, speed decays only after the player dies; otherwise it is kept
                // and clamped.
                if (!CGame.gameManager.isHeliAlive)
                {                  
                    speed -= Time.deltaTime * 2;
                    actualSpeed = speed;                    
                }
                actualSpeed = speed = Mathf.Clamp(speed, 0, maxspeed);
                if (myConvoj)
                {
                    goForward = go != 0;
                }
                else
                {
                    // mPos is the position at the start of this step, so prevDir is the squared
                    // distance to tPos and never negative.
                    mPos = tr.position;
                    float prevDir = Vector3.Dot(tPos - tr.position, tPos - mPos);
                    tr.position += (tPos - mPos).normalized * Time.deltaTime * speed;
                    // The dot product turns negative once the step carries past tPos, flipping the
                    // sign, and the position is snapped onto tPos. Example: 0.5 units away with a
                    // step of 0.8 would end 0.3 past, so the helicopter lands on tPos and the
                    // route index advances.
                    if (Mathf.Sign((Vector3.Dot(tPos - tr.position, tPos - mPos))) != Mathf.Sign(prevDir))
                    {
                        tr.position = tPos;
                        if (checkpoints!=null)
                        {
                            nextcp++;
                            if (nextcp == checkpoints.Length)
                            {
                                nextcp = 0;
                            }
                        }
                    }
                }
                frameC += Time.deltaTime * speed;
                frameCp += Time.deltaTime * speed;
                if (frameC > 0.3f)
                {
                    wIdx += 1;
                    frameC = 0;
                }
                if (frameCp > 0.15f)
                {
                    cpIdx += 1;
                    frameCp = 0;
                }
            }
            #region audio
            // Sound follows the user setting every frame: it is created when enabled and missing,
            // and released when disabled.
            if (!isKilled)
            {
                if (User.IsSoundEnabled)
                {
                    if (audio_movement == null)
                    {
                        InitVoices();
                    }
                }
                else if (audio_movement != null)
                {
                    DestroyVoices();
                }
            }
            #endregion
            if (life <= 0.0f)
                KillTank();

            // 3D attributes are pushed only when the object moved since the previous frame.
            if (audio_movement != null && transform.position != lastpos)
            {
                FMOD.ATTRIBUTES_3D atributes = FMODUnity.RuntimeUtils.To3DAttributes(gameObject);
                audio_movement.set3DAttributes(atributes);
            }
            //update voices parameters
            if (audio_movement_distance != null)
            {


                // The Distance parameter is the camera distance clamped to 0..20; a helicopter 35
                // units away sends 20.
                audio_movement_distance.setValue(Mathf.Clamp(Vector3.Distance(tr.position, CGame.mainCamera.position), 0, 20));

            }
        }
        // Updated even after death, so the moved check always compares against the previous frame.
        lastpos = transform.position;
    }

    public override System.Collections.IEnumerator AttackHeli(bool attack)
    {
        // Beyond 15 units from z=0 in either direction, the switch waits half a second.
        if (Mathf.Abs(transform.position.z)>15.0f)
            yield return new WaitForSeconds(.5f);
        if (attack)
        {
            // attackStarted makes the weapons activate once per attack; repeated true calls do
            // nothing.
            if (!attackStarted)
            {
                if (rocketShooter != null)
                {
                    rocketShooter.Activate(true);
                }
                if (enemyMG != null)
                {
                    enemyMG.Activate(true);
                }
                attackStarted = true;
            }
        }
        else
        {
            attackStarted = false;
            if (rocketShooter != null)
            {

                rocketShooter.Activate(false);
            }
            if (enemyMG != null)
            {
                enemyMG.Activate(false);
            }
            // Outside a convoy, go is reset to 0; a convoy member keeps its value.
            go = myConvoj ? go : 0;
            yield return new WaitForSeconds(5);
        }
    }

    void OnDisable()
    {
        // Runs on every deactivation, not only after a kill, so camera registration and audio are
        // always released.
        CGame.cameraManager.RemoveEnemy(transform);
        DestroyVoices();
    }

    protected virtual void KillTank()
    {
        if (!isKilled)
        {
            Logger.Log(gameObject.name + " killed!");
            alive.SetActive(false);
            // Detached before the object is deactivated, because an inactive parent would hide the
            // wreck too.
            destroyed.transform.parent = null;
            destroyed.SetActive(true);


            isKilled = true;

            DestroyVoices();

            // Two soldiers spawn within one unit on x and z of the wreck unless this object is
            // tagged Player.
            if (gameObject.tag != "Player")
            {
                Vietcong newSoldier = Instantiate(Storage.Instance.p_enemy_soldier);
                newSoldier.transform.position = destroyed.transform.position + new Vector3(Random.Range(-1.0f, 1.0f), 0, Random.Range(-1.0f, 1.0f));
                newSoldier = Instantiate(Storage.Instance.p_enemy_soldier);
                newSoldier.transform.position = destroyed.transform.position + new Vector3(Random.Range(-1.0f, 1.0f), 0, Random.Range(-1.0f, 1.0f));
            }
            else
            {
                Logger.Log("SPAWN FRIENDLIES");
            }

            SoundManager.Instance.PlayExplosion(tr, 35f);
            target = null;
            if (rocketShooter != null)
            {
                rocketShooter.SetTarget(null);
                rocketShooter.Activate(false);
            }
            // This goes through SetShootTarget, so when the base accepts it, the weapons also
            // receive null.
            SetShootTarget(null, float.MaxValue);
            // clean target from weapons
            for (var i = 0; i < CGame.gameManager.mainWeapons.Count; i++)
            {
                // Any player weapon still aimed at this transform gets KillConfirm; the same check
                // repeats for the three wing weapon lists.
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

            // Deactivation also triggers OnDisable, which unregisters from the camera; the audio is
            // already released.
            gameObject.SetActive(false);
            CGame.gameManager.radar.Remove(gameObject.transform);
           
            // Reports the kill, then adds one to the achievement counter.
            CGame.gameManager.EnemyDestroyed(this);

            PluginManager.social.ReportAchievement(eAchievement.Desrtoy50OfEveryEnemy, 1);
        }
    }

    void InitVoices()
    {
        // Requests a movement event; if one is returned, it is started and its Distance parameter
        // handle is kept for Update.
        audio_movement = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Vehicle_Movement_03);
        if (audio_movement != null)
        {
            audio_movement.start();
            audio_movement.getParameter("Distance", out audio_movement_distance);
        }
    }

    void DestroyVoices()
    {
        if (audio_movement != null)
        {
            audio_movement.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            // The handle is cleared after release, so Update's null check recreates the sound
            // when it is enabled again.
            audio_movement.release();
            audio_movement = null;
            audio_movement_distance = null;
        }
    }





    public override bool SetTarget(GameObject target, float d, GameObject shootTarget = null)
    {
        // Adds nothing to the base: its result is passed through unchanged.
        if (base.SetTarget(target, d, shootTarget))
        {                       
            return true;
        }
        return false;
    }

    public override bool SetShootTarget(GameObject target, float d)
    {
        if (base.SetShootTarget(target, d))
        {
            // With no weapon at all, the attack is stopped and false is returned even though the
            // base accepted the target.
            if (enemyMG == null && rocketShooter == null)
            {
                StartCoroutine(AttackHeli(false));
                return false;
            }
            if (rocketShooter != null)
            {
                rocketShooter.SetTarget(target);
            }
            if (enemyMG != null)
            {
                enemyMG.SetTarget(target);
            }            
            // A null target ends the attack and any other starts it; each call starts a new
            // coroutine.
            if (target == null)
            {
                StartCoroutine(AttackHeli(false));
            }
            else
            {
                StartCoroutine(AttackHeli(true));
            }
            return true;
        }
        return false;
    }


    #region CrazyAB
    /// <summary>
    /// Distance to the ground below pos, probing up to 100 units against layer 9 only. With no hit,
    /// the default RaycastHit reports 0, so Move treats the helicopter as at ground level and
    /// raises its aim.
    /// </summary>
    float Altitude(Vector3 pos)
    {
        RaycastHit hit;
        Physics.Raycast(new Ray(pos, Vector3.down), out hit, 100.0f, 1 << 9);
        return hit.distance;
    }

    void Move()
    {
        // Subtracting velocity plus gravity below means the force works on the gap to the desired
        // velocity and counters gravity.
        Vector3 force = body.velocity + Physics.gravity;
        float altitude = Altitude(body.worldCenterOfMass);
        Vector3 dest = destination;
        // Below 10 units of clearance the aim point is raised by the shortfall; an altitude of 4
        // raises dest.y by 6.
        if (altitude < 10.0f)
            dest.y = dest.y + 10.0f - altitude;
        Vector3 dvel = dest - body.worldCenterOfMass;
        // Points at the destination with its magnitude capped at MaxSpeed: 50 units away gives 20,
        // and 3 units away gives 3.
        dvel = dvel.normalized * Mathf.Min(dvel.magnitude, MaxSpeed);
        Vector3 dacc = dvel - prev;
        if (!start)
        {
            start = true;
            dacc = Vector3.zero;
        }
        // The double minus adds the change in desired velocity, scaled by 1000 times
        // fixedDeltaTime (20 at a 0.02 step).
        Vector3 f = dvel - force - -dacc * 1000 * Time.fixedDeltaTime;
        // The force is applied two units along the body's up axis from the centre of mass, so a
        // sideways force also tilts the body.
        body.AddForceAtPosition(f * body.mass, body.worldCenterOfMass + transform.up * 2);
        prev = dvel;

        // From here on, dvel serves only as a heading, and its horizontal size decides between
        // steering and arrival.
        dvel.y = 0;
        if (attackStarted)
        {
            // While attacking, the heading becomes a vector of length 2 toward the player, so the
            // steering branch runs and checkpoints do not advance.
            dvel = (CGame.gameManager.helicopter.transform.position - body.worldCenterOfMass).normalized * 2;
        }

        // Yaw spin is damped by a torque sized to remove a tenth of it per physics step.
        Vector3 axisSpin = body.transform.up * Vector3.Dot(body.transform.up, body.angularVelocity);
        body.AddTorque(-axisSpin * body.inertiaTensor.y * 0.1f / Time.fixedDeltaTime);

        if (dvel.magnitude > 1)
        {
            Vector3 v = body.GetPointVelocity(body.worldCenterOfMass + transform.forward);
            v.y = 0;
            // When the target is ahead, the nose is pushed by the gap between the desired
            // direction and forward; when it is behind, the turn goes fully toward the side it
            // lies on.
            if (Vector3.Dot(dvel, body.transform.forward) > 0)
            {
                f = dvel.normalized - body.transform.forward;
            }
            else
            {

                if (Vector3.Dot(dvel, body.transform.right) > 0)
                {
                    f = body.transform.right;
                }
                else
                {
                    f = -body.transform.right;
                }
            }
            // Equal and opposite forces at the nose and at the centre of mass form a turning
            // couple with no net push.
            body.AddForceAtPosition(f * body.mass * 5, body.worldCenterOfMass +transform.forward);
            body.AddForce(-f * body.mass * 5);
        }
        else if (checkpoints != null)
        {
            // A horizontal desired speed of 1 or less counts as arrival, as when within one unit
            // horizontally or climbing straight up. The route index wraps, and start is cleared
            // for the new destination.
            nextcp++;
            if (nextcp == checkpoints.Length)
            {
                nextcp = 0;
            }
            destination = checkpoints[nextcp];
            start = false;
        }

        // Following overwrites the destination every step with the player's position plus
        // followingPosition.x·10 to the right and z·5 forward; clearing start each step keeps the
        // acceleration term at zero.
        if (followPlayer)
        {
            Vector3 v = (CGame.gameManager.helicopter.transform.position - body.worldCenterOfMass).normalized;

            destination = CGame.gameManager.helicopter.transform.position + Vector3.right *  followingPosition.x * 10 + Vector3.forward *followingPosition.z * 5;
            start = false;
        }
        // Roll and pitch spin are cancelled by torques sized to remove them in one step, leaving
        // only the tilt from the lift force.
        axisSpin = body.transform.forward * Vector3.Dot(body.transform.forward, body.angularVelocity);
        body.AddTorque(-axisSpin * body.inertiaTensor.z / Time.fixedDeltaTime);

        axisSpin = body.transform.right * Vector3.Dot(body.transform.right, body.angularVelocity);
        body.AddTorque(-axisSpin * body.inertiaTensor.x / Time.fixedDeltaTime);
    }

    void FixedUpdate()
    {
        // Physics stops once killed, and KillTank has deactivated the object by then.
        if (!isKilled)
            Move();
    }
    #endregion
    protected override void Save()
    {
        base.Save();
    }
    protected override void Reset() {
        base.Reset();
        // Restores the spawn cave that Update may have overwritten.
        caveID = savedCaveId;
    }
}
