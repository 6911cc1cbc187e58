/*
 * Turns an enemy rocket launcher toward its target and fires rockets taken from ammoBox. Update
 * yaws the base, pitches rocketHolder within a clamped range and starts Shoot once rateOfFire
 * seconds have passed since timer. Shoot raycasts along rocketHolder, shows the aim line for half
 * a second and activates the first rocket in ammoBox. Activate arms or disarms the launcher and
 * sets up its FMOD event, which is released on disable or when the game ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RocketShooter : EnemyWeapon
{
    public Transform rocketHolder;
    public Transform ammoBox;
    public bool targetLocked;
    public float rotationSpeed = 5f;
    private Transform tr;
    private Vector3 mXPos;
    private Vector3 tXPos;
    private Vector3 mYPos;
    private Vector3 tYPos;
    private Quaternion nXR;
    private Quaternion nYR;

    public float rateOfFire;
    /// <summary>
    /// Time of the last shot or reset; the next shot is due at timer + rateOfFire.
    /// </summary>
    public float timer;
    private bool isActive;
    private GameObject[] rockets;
    private GameObject nextRocket;
    private LineRenderer rHLine;
    private bool isShooting;
    public FMOD.Studio.EventInstance audio_shot;
    public FMOD.Studio.ParameterInstance audio_shot_distance;
    public FMOD.Studio.ParameterInstance audio_shot_reverb;

    private GameObject target;
    private int shotMask;

    protected override void Start()
    {
        base.Start();
        tr = transform;
        timer = Time.time;
        rHLine = rocketHolder.GetComponent<LineRenderer>();
        if (rHLine != null)
            rHLine.enabled = false;
        isShooting = false;
    }

    private void Update()
    {
        if (isActive && CGame.gameManager != null && CGame.gameManager.isHeliAlive && target)
        {
            // Shoot is started each due frame, but its isShooting guard lets only one run at a
            // time.
            if (Time.time > timer + rateOfFire)
            {
                StartCoroutine(Shoot());
            }

            tYPos = new Vector3(target.transform.position.x, 0, target.transform.position.z);
            mYPos = new Vector3(tr.position.x, 0, tr.position.z);
            nYR = Quaternion.LookRotation(tYPos - mYPos);

            // Fixed launchers keep their pose and still fire along the current rocketHolder
            // direction.
            if (!Fixed)
            {
                tr.rotation = Quaternion.Slerp(tr.rotation, nYR, Time.deltaTime * rotationSpeed);
                // Only yaw is kept on the base; pitch goes to rocketHolder, clamped to 300..360
                // local degrees.
                tr.localEulerAngles = new Vector3(0f, tr.localEulerAngles.y, 0f);
                rocketHolder.LookAt(target.transform);
                rocketHolder.localEulerAngles = new Vector3(ClampAngle(rocketHolder.localEulerAngles.x, 300, 360), 0f, 0f);
            }
        }

        if (CGame.gameManager != null && !CGame.gameManager.isHeliAlive && rHLine != null)
        {
            if (rHLine.enabled == true)
            {
                rHLine.enabled = false;
            }
        }

        if (audio_shot != null)
        {
            audio_shot.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
        }
        if (audio_shot_distance != null)
        {
            audio_shot_distance.setValue(Mathf.Clamp(Vector3.Distance(tr.position, CGame.mainCamera.position), 0f, 20f));
        }

        if (CGame.gameManager == null || CGame.gameManager.State == GameManager.eState.failed || CGame.gameManager.State == GameManager.eState.success)
        {
            DestroyAudioShot();
        }
    }


    /// <summary>
    /// Maps angles near 0 to -180..180 so clamping works across the wrap; e.g. angle 10 with
    /// 300..360 becomes clamp(10, -60, 0) = 0, while 330 becomes -30 and returns 330.
    /// </summary>
    float ClampAngle(float angle, float min, float max)
    {
        if (angle < 90 || angle > 270)
        {       // if angle in the critic region...
            if (angle > 180) angle -= 360;  // convert all angles to -180..+180
            if (max > 180) max -= 360;
            if (min > 180) min -= 360;
        }
        angle = Mathf.Clamp(angle, min, max);
        if (angle < 0) angle += 360;  // if angle negative, convert to 0..360
        return angle;
    }

    /// <summary>
    /// Arming resets timer so the first shot comes one full rateOfFire later; disarming stops the
    /// sound but keeps the event for reuse.
    /// </summary>
    public override void Activate(bool active)
    {
        isActive = active;
        if (active)
        {
            timer = Time.time;
            if (audio_shot == null)
            {
                audio_shot = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Enemy_Rocket);
                if (audio_shot != null)
                {
                    audio_shot.getParameter("Distance", out audio_shot_distance);
                    audio_shot.getParameter("Reverb", out audio_shot_reverb);
                }
            }
        }
        else
        {
            if (rHLine != null)
                rHLine.enabled = false;
            if (audio_shot != null)
                audio_shot.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    private void DestroyAudioShot()
    {
        if (audio_shot != null)
        {
            audio_shot.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            audio_shot.release();
            audio_shot = null;
        }
    }

    /// <summary>
    /// Deactivating the object stops coroutines, so isShooting is cleared here or Shoot could never
    /// run again.
    /// </summary>
    void OnDisable()
    {
        DestroyAudioShot();
        timer = Time.time;
        isShooting = false;
    }

    IEnumerator Shoot()
    {
        if (!isShooting)
        {
            // The layer mask is built once, from the helicopter's ground layers plus Player.
            if (shotMask == 0)
                shotMask = CGame.gameManager.helicopter.groundLayer | LayerMask.GetMask("Player");
            isShooting = true;
            if ( rHLine != null)
                rHLine.enabled = true;
            RaycastHit hit = new RaycastHit();
            // Fires only if the first thing hit within 300 units is tagged Player, so ground
            // between them blocks the shot.
            if (Physics.Raycast(rocketHolder.position, rocketHolder.forward, out hit, 300f, shotMask) && hit.transform.tag == "Player")
            {
                if (ammoBox.childCount > 0)
                {
                    // The first child is the next rocket; the half-second wait with the aim line
                    // on acts as a warning before launch.
                    nextRocket = ammoBox.GetChild(0).gameObject;
                    yield return new WaitForSeconds(0.5f);
                    if (audio_shot != null && User.IsSoundEnabled)
                    {
                        audio_shot.start();
                        if (audio_shot_reverb != null)
                            audio_shot_reverb.setValue(CGame.gameManager != null && CGame.gameManager.isInCave ? 1f : 0f);
                    }
                    if (CGame.gameManager != null)
                        CGame.gameManager.PlayAlarmSound();
                    Ammo ammo = nextRocket.GetComponent<Ammo>();
                    if (ammo != null && targetLocked && target != null)
                        ammo.SetTarget(target.transform);
                    nextRocket.SetActive(true);
                    if (rHLine != null)
                        rHLine.enabled = false;
                    timer = Time.time;
                }
            }
            else { timer = Time.time - 1f; if (rHLine != null) rHLine.enabled = false; }
            isShooting = false;
        }
    }
    public override void SetTarget(GameObject target)
    {
        this.target = target;
    }

    /// <summary>
    /// Restarts the reload wait and clears a stuck shooting flag.
    /// </summary>
    public void ResetWeapon()
    {
        timer = Time.time;
        isShooting = false;
    }
}
