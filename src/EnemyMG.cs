/*
 * Turret machine gun that tracks a target, fires ammo objects taken from ammoBox's children at a
 * fixed interval, and plays an FMOD shot event while attacking. Activate starts or stops attacking
 * and the sound, and SetTarget supplies what to aim at. Update turns toward the target, fires once
 * the interval has passed, and keeps the sound's 3D position and distance parameter current. It
 * also stops the sound during pauses or videos so it can restart afterwards. Health, destruction
 * and save or restore come from EnemyWeapon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LS.P31;

public class EnemyMG : EnemyWeapon
{
    public float rateOfFire = 0;
    public float fireCone = 0;
    public Transform ammoBox = null;
    public Transform muzzleMesh = null;
    public bool isActive = false;
    private Transform tr;
    private GameObject gO;
    private float timer = 0;
    private float rotSpeed = 0;
    private bool firstShot = false;
    private GameObject ammo = null;
    private Quaternion startRot;

    public FMOD.Studio.EventInstance audio_shot;
    public FMOD.Studio.ParameterInstance audio_shot_distance;
    public FMOD.Studio.ParameterInstance audio_shot_reverb;

    protected override void Start()
    {
        base.Start();

        tr = transform;
        gO = gameObject;


        // Turns shots per second into seconds between shots, so 10 becomes 0.1; with 0, the float
        // division gives infinity and the gun never fires.
        rateOfFire = 1 / rateOfFire;
        timer = Time.time;
        // Only the very first Shoot of the object's life becomes a delay, because firstShot is
        // never set again.
        firstShot = true;
        startRot = tr.localRotation;

        muzzleMesh.GetComponent<Renderer>().enabled = false;
    }
    private GameObject target = null;

    bool attacking = false;

    private void Update()
    {
        if (isActive && CGame.gameManager.isHeliAlive && target)
        {
            
            // Turn speed starts at 2 and grows by 1 per second of tracking, reaching the cap of 20
            // after 18 seconds; it drops back to 2 once tracking stops.
            rotSpeed += Time.deltaTime;
            rotSpeed = Mathf.Clamp(rotSpeed, 2, 20);
            if (Time.time > timer + rateOfFire)
            {
                Shoot();
            }
            if (!Fixed)
            {

                tr.rotation = Quaternion.Slerp(tr.rotation, Quaternion.LookRotation(target.transform.position - tr.position, Vector3.up), Time.deltaTime * rotSpeed);
                // Pitch goes through ClampAngle to stay within -60 to 30 degrees, because
                // localEulerAngles reports values from 0 to 360.
                tr.localEulerAngles = new Vector3(ClampAngle(tr.localEulerAngles.x, -60, 30), tr.localEulerAngles.y, tr.localEulerAngles.z);
            }
        }
        else
        {
            rotSpeed = 2;
            // Without an active attack on a live target, the barrel eases back to its starting
            // local rotation.
            tr.localRotation = Quaternion.Slerp(tr.localRotation, startRot, Time.deltaTime * 10);
        }

        if (audio_shot != null)
        {
            audio_shot.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
        }
        if (audio_shot_distance != null)
        {
            // The distance to the main camera, capped at 20, feeds the event's Distance parameter.
            audio_shot_distance.setValue(Mathf.Clamp(Vector3.Distance(tr.position, CGame.mainCamera.position), 0f, 20f));
        }

        if (CGame.gameManager == null || CGame.gameManager.State == GameManager.eState.failed || CGame.gameManager.State == GameManager.eState.success)
        {
            DestroyAudioShot();
        }

        // A pause or video stops the sound and clears activated. While attacking is still true,
        // the first frame after the pause calls Activate(true) again, which also restarts the fire
        // timer.
        if (CGame.popupLayer.HasPauseGUI() || User.watchingvideo)
        {
            if (audio_shot != null)
            {
                audio_shot.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
            activated = false;
        }
        else if (attacking && !activated)
        {
            Activate(attacking);
        }
    }

    bool activated = false;

    public override void Activate(bool active)
    {
        activated = true;
        isActive = active;
        if (active)
        {
            attacking = true;
            // The timer restarts at activation, so the first shot waits one full interval.
            timer = Time.time;

            if (audio_shot == null)
            {
                audio_shot = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Enemy_Shot);
                if (audio_shot != null)
                {
                    audio_shot.getParameter("Distance", out audio_shot_distance);
                    audio_shot.getParameter("Reverb", out audio_shot_reverb);
                }
            }

            if (audio_shot != null && User.IsSoundEnabled)
            {
                audio_shot.start();

                if (audio_shot_reverb != null)
                {
                    // The Reverb parameter is 1 inside a cave and 0 otherwise.
                    audio_shot_reverb.setValue(CGame.gameManager != null && CGame.gameManager.isInCave ? 1 : 0);
                }
            }
            else if (User.IsSoundEnabled == false)
            {
                if (audio_shot != null)
                {
                    audio_shot.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                }
            }
        }
        else
        {
            attacking = false;
            if (audio_shot != null)
            {
                audio_shot.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }
        }
    }

    private void DestroyAudioShot()
    {
        if (audio_shot != null)
        {
            Logger.Log("enemyMG audio_shot stopped " + gameObject.name);
            audio_shot.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            audio_shot.release();
            audio_shot = null;
        }
    }

    void OnDisable()
    {
        DestroyAudioShot();
    }

    private void Shoot()
    {
        // The first call only pushes the timer 0.5 s ahead, so the real first shot comes 0.5 s
        // plus one interval later.
        if (firstShot)
        {
            firstShot = false;
            timer = Time.time + 0.5f;
            return;
        }
        // With no ammo child the timer is not reset, so Shoot is tried again every frame until a
        // child exists.
        int childs = ammoBox.childCount;
        if (childs > 0)
        {
            ammo = ammoBox.GetChild(0).gameObject;
            // Applies a random spread of up to fireCone degrees in pitch and yaw before the ammo
            // is activated.
            ammo.transform.localEulerAngles = new Vector3(UnityEngine.Random.Range(-fireCone, fireCone), UnityEngine.Random.Range(-fireCone, fireCone), 0);
            ammo.SetActive(true);
            timer = Time.time;
            StartCoroutine(Muzzle());
        }
    }

    private IEnumerator Muzzle()
    {

        // A random roll of 0 to 90 degrees varies the flash, which is shown for 0.05 s.
        muzzleMesh.localEulerAngles = new Vector3(muzzleMesh.localEulerAngles.x, muzzleMesh.localEulerAngles.y, Random.Range(0f, 90f));
        muzzleMesh.GetComponent<Renderer>().enabled = true;
        yield return new WaitForSeconds(0.05f);
        muzzleMesh.GetComponent<Renderer>().enabled = false;
    }


    /// <summary>
    /// Clamps an euler angle given in 0 to 360 against a signed range. 330 becomes -30, stays
    /// within -60 to 30 and returns as 330; 280 becomes -80, clamps to -60 and returns as 300.
    /// Angles between 90 and 270 are clamped unconverted, so 100 becomes 30.
    /// </summary>
    private float ClampAngle(float angle, float min, float max)
    {
        if (angle < 90f || angle > 270f)
        {       // if angle in the critic region...
            if (angle > 180f) angle -= 360f;  // convert all angles to -180..+180
            if (max > 180f) max -= 360f;
            if (min > 180f) min -= 360f;
        }
        angle = Mathf.Clamp(angle, min, max);
        if (angle < 0f) angle += 360f;  // if angle negative, convert to 0..360
        return angle;
    }

    public override void SetTarget(GameObject target)
    {
        this.target = target;
    }
}
