/*
 * Drives a ground enemy vehicle by its transform. Update turns it on the horizontal plane toward
 * its target, accelerates to a speed capped at 2, and translates it forward scaled by go, or
 * leaves movement to the convoy through goForward. SetShootTarget forwards targets to the machine
 * gun and starts the AttackHeli coroutine, which toggles the gun. KillJeep runs when life runs
 * out, when the vehicle tips over, or on contact with a Player-tagged object; it swaps in the
 * wreck, clears player weapons aimed at it and deactivates the object.
 */
using System.Collections;
using UnityEngine;

public class JeepController : EnemyController
{
    public int coinNum = 3;
    public EnemyMG enemyMG;
    public float speed;

    int wIdx;
    int cpIdx;
    int frameC;
    float frameCp;
    float cpOffset;
    Material[] newMats;
    Vector3 mPos;
    Vector3 tPos;
    Quaternion targetRotation;

    /// <summary>
    /// Set and cleared only by AttackHeli, so the gun activates once per attack.
    /// </summary>
    bool attackStarted;

    FMOD.Studio.EventInstance audio_movement;
    FMOD.Studio.ParameterInstance audio_movement_distance;
    protected override void Awake()
    {
        base.Awake();
        // actualSpeed starts at the inspector speed.
        actualSpeed = speed;
    }

    protected override void Start()
    {
        GameManager.CreateCoins(coinNum, destroyed.transform);
        base.Start();
        tr = transform;
        InitVoices();
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
        goForward = false;
        if (!isKilled)
        {
            // Chasing needs a nonzero go, a live player, a target and a jeep that is not
            // stationary; otherwise speed decays by 2 per second.
            if (go != 0 && CGame.gameManager.isHeliAlive && target && !stationary)
            {
                // Both points are flattened to y=0, so the rotation is yaw only.
                tPos = new Vector3(target.transform.position.x, 0, target.transform.position.z);
                mPos = new Vector3(tr.position.x, 0, tr.position.z);
                targetRotation = Quaternion.LookRotation(tPos - mPos);
                // The slerp factor grows with speed, so a stopped jeep does not turn this frame;
                // speed then rises by 1 per second.
                tr.rotation = Quaternion.Slerp(tr.rotation, targetRotation, Time.deltaTime * speed);
                speed += Time.deltaTime;
            }
            else
            {
                speed -= Time.deltaTime * 2;
            }
            if (!stationary)
            {
                // Capped at 2: from rest the jeep reaches full speed after 2 seconds of chasing
                // and stops after 1 second of decay.
                actualSpeed = speed = Mathf.Clamp(speed, 0, 2);
                if (myConvoj)
                {
                    goForward = go != 0;
                }
                else
                {
                    // Movement scales with go, so a go of 0 holds position even at nonzero speed.
                    tr.Translate(Vector3.forward * Time.deltaTime * speed * go);
                }
            }
            // A tipped jeep is also killed: a dot below 0.1 means its up axis leans more than
            // about 84 degrees.
            if (life <= 0 || Vector3.Dot(tr.up, Vector3.up) < 0.1f)
            {
                KillJeep();
            }

            #region audio
            if (!isKilled)
            {
                if (User.IsSoundEnabled)
                {
                    // Sound follows the user setting every frame: it is created when missing and
                    // released when disabled.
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

            if (audio_movement != null && transform.position != lastpos)
            {
                FMOD.ATTRIBUTES_3D atributes = FMODUnity.RuntimeUtils.To3DAttributes(gameObject);
                audio_movement.set3DAttributes(atributes);
            }
            //update voices parameters
            if (audio_movement_distance != null)
            {


                // Camera distance clamped to 0..20 drives the Distance parameter.
                audio_movement_distance.setValue(Mathf.Clamp(Vector3.Distance(tr.position, CGame.mainCamera.position), 0, 20));

            }
        }
        lastpos = transform.position;
    }

    public override System.Collections.IEnumerator AttackHeli(bool attack)
    {
        // Beyond 15 units from z=0, the switch waits half a second.
        if (Mathf.Abs(transform.position.z) > 15.0f)
            yield return new WaitForSeconds(.5f);
        if (attack)
        {
            if (!attackStarted)
            {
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
            if (enemyMG != null)
            {
                enemyMG.Activate(false);
            }
            // Outside a convoy, stopping the attack also zeroes go, which halts the chase in
            // Update.
            go = myConvoj ? go : 0;
            yield return new WaitForSeconds(5);
        }
    }

    void OnCollisionEnter(Collision other)
    {
        // Touching any Player-tagged collider destroys this jeep at once.
        if (other.gameObject.CompareTag("Player"))
            KillJeep();
    }

    void OnDisable()
    {
        // Runs on every deactivation, so camera registration and audio are released even without a
        // kill.
        CGame.cameraManager.RemoveEnemy(transform);
        DestroyVoices();
    }

    void KillJeep()
    {
        if (!isKilled)
        {
            Logger.Log(gameObject.name + " killed!");
            alive.SetActive(false);
            // Detached first, because deactivating this object would otherwise hide the wreck too.
            destroyed.transform.parent = null;
            destroyed.SetActive(true);
            isKilled = true;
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
            DestroyVoices();
            // Stationary jeeps pass 15 to the explosion call, and moving ones pass 25.
            if (stationary)
            {
                SoundManager.Instance.PlayExplosion(tr, 15f);
            }
            else
            {
                SoundManager.Instance.PlayExplosion(tr, 25f);
            }
            target = null;
            if (enemyMG != null)
            {
                enemyMG.SetTarget(null);
                enemyMG.Activate(false);
            }
            // Goes through SetShootTarget, so when the base accepts it, the gun receives null and
            // the stop coroutine starts.
            SetShootTarget(null, float.MaxValue);
            // clean target from weapons
            for (var i = 0; i < CGame.gameManager.mainWeapons.Count; i++)
            {
                // Any player weapon still aimed at this jeep gets KillConfirm; the same check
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

            // Deactivation triggers OnDisable, which unregisters from the camera and finds the
            // audio already released.
            gameObject.SetActive(false);
            CGame.gameManager.radar.Remove(gameObject.transform);

            CGame.gameManager.EnemyDestroyed(this);

            PluginManager.social.ReportAchievement(eAchievement.Desrtoy50OfEveryEnemy, 1);
        }
    }

    void InitVoices()
    {
        // Stationary jeeps never get a movement sound; Update's recreation check calls this each
        // frame with no effect for them.
        if (!stationary)
        {
            audio_movement = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Vehicle_Movement_01);
            if (audio_movement != null)
            {
                audio_movement.start();
                audio_movement.getParameter("Distance", out audio_movement_distance);
            }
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
        
        
        // Adds nothing to the base; its result is returned unchanged.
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
            if (enemyMG != null)
            {
                // The attack coroutine below starts whether or not a gun is assigned.
                enemyMG.SetTarget(target);
            }            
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
}
