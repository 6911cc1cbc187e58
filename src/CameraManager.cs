/*
 * Drives the main camera so it follows a helicopter, and can frame nearby enemies as well.
 * LateUpdate runs each frame and chooses a mode from the game state. While a round is in progress,
 * CameraUpdate either lets TargetCamera frame the helicopter and the farthest qualifying enemy, or
 * builds a chase view behind the craft. Every mode sets a goal position and a goal look-at point,
 * then eases the smoothed Pos and LookAt toward them. SetHelicopterParams must cache the
 * helicopter references before any update runs, and AddEnemy and RemoveEnemy maintain the list
 * that TargetCamera scans.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CameraManager : MonoBehaviour {
	public Transform target;
	public LayerMask groundLayer;
	public float m_distance = 15.0f;
	public float m_xRotationMin = 10f;
	public float m_xRotationMax = 15f;
    public float m_yRotationMultiplier = 2.0f;
    public float distance;
    public float elevation;
	public Camera mCamera;
	/// <summary>
	/// Cached in Start from Camera.main and written by every camera mode.
	/// </summary>
	private Transform camTransform;
	private float HFOV = 72.0f;
	/// <summary>
	/// Shared result of the CheckEdge raycast; CameraUpdate copies its point into last_hit each
	/// frame.
	/// </summary>
	private RaycastHit hit = new RaycastHit();
	private Vector3 hV;
	private Rigidbody hR;
	private Transform hT;
	private Transform rT;
	public Vector3 tP;
	private Vector3 hV2;
	private Vector3 currentPos;
	public List<Transform> enemies = new List<Transform>();
    private Vector3 [] cinematicViews = new Vector3[2] {new Vector3 (2f, -1f, -2f), new Vector3 (-2f, -1f, -2f) };
   
	private float extraZoom;
	public GameObject CameraObject;

	private Vector3 cam_pos = new Vector3();
	private Vector3 cam_pos_goal = new Vector3();
	private Vector3 cam_dir = new Vector3();
	private Vector3 cam_speed = new Vector3();
	private Vector3 goalPos = new Vector3();
	private Vector3 goalLookAt = new Vector3();
	/// <summary>
	/// Pos and LookAt are the smoothed camera position and aim point, chased each frame toward
	/// goalPos and goalLookAt.
	/// </summary>
	private Vector3 Pos = new Vector3();
	private Vector3 LookAt = new Vector3();
	private GameObject gomb;
	private float last_helidir = new float();
	private float SPEED = 0.25f;
	/// <summary>
	/// +1 or -1 after TargetCamera sees goal direction 1 or 3; it stays 0 until then.
	/// </summary>
	private float render_forward = new float();
	/// <summary>
	/// Tangents of half the vertical and horizontal field of view, used to turn a half-extent into
	/// a camera distance.
	/// </summary>
	private float TANFOV;
	private float TANHFOV;
	private Vector3 PosV = new Vector3();
	private Vector3 LookV = new Vector3();
	private Vector3 last_hit = new Vector3();
	/// <summary>
	/// When false, the next CameraUpdate snaps to the goal instead of easing, then sets it true.
	/// </summary>
	private bool INIT;
	private float prevY = 0f;
	private float elevation_factor;
    private bool unloadCargoMode = false;
    private float tempSPEED = 0f;
    private Vector3 cinematicView = new Vector3();
    private Vector3 heliVel = Vector3.zero;
    private Vector3 prevHelipos;
    private float DT;

    void Start () {

        tempSPEED = SPEED;
		mCamera = Camera.main;
		camTransform = mCamera.transform;
        SetHelicopterParams();
        distance =  1f;
        elevation = 6f;
		extraZoom = 0f;
		// TANFOV must be set before GetHorizontalFOV, which reads it.
		TANFOV = Mathf.Tan((mCamera.fieldOfView * Mathf.Deg2Rad) * 0.5f);
		HFOV = GetHorizontalFOV();
		TANHFOV = Mathf.Tan((HFOV * Mathf.Deg2Rad) * 0.5f);
        INIT = !CGame.Instance.IsTutorial;
        prevHelipos = hT.position;
	}

	/// <summary>
	/// VRatio is the screen's image-plane distance in pixels, so HRatio is tan(HFOV/2). Example: a
	/// 60° vertical FOV at 1920x1080 gives VRatio 935.3, HRatio 1.026, and HFOV about 91.5°.
	/// </summary>
	private float GetHorizontalFOV() {
		float VRatio = (Screen.height * 0.5f) / TANFOV;
		float HRatio = (Screen.width * 0.5f) / VRatio;
		return Mathf.Atan2(HRatio,1.0f) * Mathf.Rad2Deg* 2.0f;
	}

	/// <summary>
	/// Casts from goalPos, lowered by the near plane's half-height, along the goal view tilted down
	/// by TANFOV. It returns true when no ground-layer collider is hit, and fills hit otherwise.
	/// </summary>
	private bool CheckEdge() {
		Vector3 dir = ((goalLookAt - goalPos).normalized) - (camTransform.up * TANFOV);
		dir = dir.normalized;
		float near = TANFOV*mCamera.nearClipPlane;
		return !Physics.Raycast(goalPos-(camTransform.up*near),dir,out hit,float.MaxValue, (int)groundLayer);
		
	}

    /// <summary>
    /// Camera position framing the helicopter and the farthest nearby enemy
    /// </summary>
    /// <returns>True if target cam is being used.</returns>
	private bool TargetCamera() {
		float maxHorizDistance = 0f;
		float maxVertDistance = 0f;

		// Cleared on every call, so a target picked by SetTarget lasts only until the next scan.
		target = null;
        bool inTunnel = CGame.gameManager.isInTunnel;
		

		float heliwayside = CGame.gameManager.GetHeliGoalDirection();
		if (last_helidir != heliwayside) {
			if (heliwayside == 1)
				render_forward = 1;
			else if (heliwayside == 3)
				render_forward = -1;
		}
		last_helidir = heliwayside;
		for (int i = 0; i < enemies.Count; i++) {
            
			// Only enemies from `elevation` units below the craft up to its own height qualify.
			if ((rT.position.y - enemies [i].position.y) > elevation)
				continue;
			if (rT.position.y < enemies [i].position.y)
				continue;

			float XDir = enemies [i].position.x - rT.position.x;
            
			// Only enemies behind render_forward count. Unity's Mathf.Sign(0) is 1, so an enemy
			// level in x is treated as being on the positive side.
			if (-Mathf.Sign (render_forward) != Mathf.Sign (XDir))
				continue;
            
			// maxHorizDistance stays signed here, but the farthest enemy is chosen by absolute x
			// distance.
			if (Mathf.Abs (XDir) > Mathf.Abs (maxHorizDistance)) {
				target = enemies [i];
				maxHorizDistance = XDir;
            }

			// The vertical spread covers every enemy that passes the filters, not just the chosen
			// one.
			XDir = enemies [i].position.y - rT.position.y;
			if (Mathf.Abs (XDir) > maxVertDistance)
				maxVertDistance = Mathf.Abs (XDir);
		}
       
		if (!target) {
			return false;
		}

        
		float altitude = Mathf.Min (CGame.gameManager.helicopter.altitude, 20f);
		float factor = Mathf.Min (altitude / 20f, 1f);
        

        // Both the goal and the aim start at the midpoint between the helicopter and the target.
        goalPos = ((target.position - hT.position)*0.5f) + hT.position;
		goalLookAt = goalPos;
        
        goalPos.z = hT.position.z;
        if(!inTunnel)
		    goalPos.y = hT.position.y + 4f;
        else
            goalPos.y = hT.position.y;


        // This is half the horizontal gap to the midpoint plus a 10 unit margin, and it replaces
        // the signed enemy distance.
        maxHorizDistance = Mathf.Abs (goalLookAt.x - hR.position.x)+10f;
        float maxZDist=21;


		if (maxHorizDistance > maxVertDistance) {
			// This is the distance back needed for that half-width to fit the horizontal field of
			// view.
			float u = (-maxHorizDistance / TANHFOV) ;
			// Past the 21 unit cap the enemy cannot fit, so the view slides toward the craft by
			// |heliOffsetX|*(|u|-21)/|u|. Example: u = -29.2, |heliOffsetX| = 10 shifts it about 2.8.
			if(u < -maxZDist)
			{
				float heliOffsetX = hT.position.x-goalLookAt.x;
				float heliDistX = Mathf.Abs(heliOffsetX);
				float ddu = -maxZDist-u;
				float driftX  = (ddu*heliDistX)/u;


				goalLookAt.x -= Mathf.Sign(heliOffsetX)*driftX;
				goalPos.x -= Mathf.Sign(heliOffsetX)*driftX;

			}
			// This sets the world z directly, replacing the helicopter z assigned above, so the
			// camera sits between -21 and -15.
			goalPos.z = Mathf.Clamp(-maxHorizDistance / TANHFOV, -maxZDist, -15f);
		} else {
			// Same drift as the horizontal branch, but u comes from the vertical spread and the
			// vertical field of view.
			float u = (-maxVertDistance / TANFOV) ;
			if(u < -maxZDist)
			{
				float heliOffsetX = hT.position.x-goalLookAt.x;
				float heliDistX = Mathf.Abs(heliOffsetX);
				float ddu = -maxZDist-u;
				float driftX  = (ddu*heliDistX)/u;


				goalLookAt.x -= Mathf.Sign(heliOffsetX)*driftX;
				goalPos.x -= Mathf.Sign(heliOffsetX)*driftX;

			}

			goalPos.z = Mathf.Clamp(-maxVertDistance / TANFOV, -maxZDist, -15f);
		}


        if (!inTunnel)
        {
            // Raises the camera from 0 to 5 units as z goes from -15 to -21. For example, z = -18
            // gives 2.5.
            goalPos.y += Mathf.Abs(goalPos.z + 15f) / 6f * 5f;
        }
            


		// Adding hV keeps pace with the craft. A second, z-only step then pulls z at full rate
		// minus the vertical speed.
		PosV = (((goalPos - Pos) * SPEED)) + hV;
		Pos += PosV*DT;
		PosV = Vector3.zero;
		PosV.z = ((goalPos - Pos).z)-hV.y;
		Pos += PosV*DT;

		LookV = (((goalLookAt - LookAt) * SPEED))+hV;
		LookAt += LookV*DT;

		camTransform.position = Pos;
		camTransform.rotation = Quaternion.LookRotation(LookAt-Pos);
		return true;
	}

    public void SetUnloadCargoMode(bool value)
    {
    }

	private void CameraUpdate() {
        // Uses displacement of the interpolated transform when time runs normally. Otherwise it
        // uses the rigidbody velocity, which avoids dividing by a zero DT. Example: 0.3 units in
        // 0.02 s gives 15 units/s.
        if (Time.timeScale == 1 && DT > 0)
            hV = (hT.position - prevHelipos) / DT;
        else
            hV = hR.velocity;

        prevHelipos = hT.position;
        float heliSpeed = hV.magnitude;
        last_hit = hit.point;
        float altitude = Mathf.Min (CGame.gameManager.helicopter.altitude, 20f);

		// Short-circuit order matters: TargetCamera both positions the camera and decides, so it
		// runs only when the craft is airborne, at or below 20 altitude, and at or below 10 speed.
		if (!CGame.gameManager.landed && CGame.gameManager.helicopter.altitude <= 20f && heliSpeed <= (10f) && !unloadCargoMode && TargetCamera()) {
			prevY = hT.position.y;
			return;
		}


		if (!unloadCargoMode) {
			float velocity_factor = Mathf.Min (heliSpeed / 15.0f, 1f);
			// Only the top is capped, so a fast descent gives a large negative value. Because it
			// is later used through Abs, a vertical speed of -30 lifts both points by 10.
			float vertical_speed_factor = Mathf.Min (hV.y / 15.0f, 1f);
			elevation_factor = Mathf.Min (altitude / 20f, 1f);

			prevY = hT.position.y;
			float cam_distance;

            bool cave = CGame.gameManager.isInCave || CGame.gameManager.isInTunnel;
            if(cave)
            {
                // Inside caves and tunnels the distance runs 10 to 25. Outside it runs 5 to 25;
                // for example, altitude 10 gives 15.
                cam_distance = 10f + (elevation_factor * 15f);
            }
            else
                cam_distance = (elevation_factor * 20f) + 5f; 

			float cam_offset_y = 1f;
			
			// The offset is along world -z, so the view does not rotate with the craft.
			goalPos = (hT.position) - (Vector3.forward * cam_distance) + (Vector3.up * cam_offset_y);
			float helidir = -rT.forward.x;
            

            if (!CGame.gameManager.landed) {

                goalPos.x += (Mathf.Sign (hV.x) * velocity_factor);
            } else {
                goalPos = (hT.position) - (Vector3.forward * 7.5f) + (Vector3.up * cam_offset_y);
            }

			if (!CGame.gameManager.landed) {
                // Aims below the current camera by 55% of altitude, capped at 20. That tilts the
                // view down by up to 11 units.
                goalLookAt = (Pos - (Vector3.up * (altitude * 0.55f)));
			} else {
                goalLookAt = hT.position;
			}
            goalLookAt.z = hT.position.z;
            goalLookAt.y = goalLookAt.y+(5f*Mathf.Abs (vertical_speed_factor));
            goalPos.y = goalPos.y+(5f*Mathf.Abs (vertical_speed_factor));
            if (!CGame.gameManager.landed)
				goalLookAt.x += helidir * velocity_factor * 5f;
			

		} else {
			// x is mirrored by render_forward, so the offset flips with the goal direction.
			goalPos = hT.position + (Vector3.forward * cinematicView.z) + (Vector3.right * cinematicView.x * -render_forward) + (Vector3.up * cinematicView.y);
            goalLookAt = hT.position;
			
		}

		Vector3 cameraForward = camTransform.forward;
		Vector3 cameraRight = camTransform.right;
		

        float mag = Vector3.Dot(cameraForward, hT.position-CGame.mainCamera.position);
        float height = TANHFOV;
        float screenWidth = mag * height;   
               
		if (INIT) {
			
            // Same spring as TargetCamera: about 25% of the gap per second, plus the helicopter's
            // velocity.
            PosV = (((goalPos - Pos) * SPEED)) + hV;
            Pos += PosV*DT;
            LookV = (((goalLookAt - LookAt) * SPEED))+hV;
            LookAt += LookV*DT;
		} else {
            Pos = goalPos;
            LookAt = goalLookAt;
			INIT=true;
		}

        

		camTransform.position = Pos;
		camTransform.rotation = Quaternion.LookRotation(LookAt-Pos);

	}




    /// <summary>
    /// LateUpdate runs after the frame's Update calls, so the camera reads the helicopter's latest
    /// pose.
    /// </summary>
    void LateUpdate () {



        DT = Time.deltaTime;

        if (CGame.gameManager.State == GameManager.eState.waitToStart)
        {
            // Keeps the smoothing state at the camera's current placement, so easing starts from
            // there once play begins.
            goalPos = Pos = camTransform.position;
            return;
        }

            if (hT != null) {
                if (CGame.gameManager.State == GameManager.eState.inprogress) {
                    hV = hR.velocity;
                
                    // Eases elevation toward the game altitude; TargetCamera uses it as its
                    // vertical window.
                    elevation = Mathf.Lerp (elevation, CGame.gameManager.altitude, DT);
                    CameraUpdate ();
                    return;
                } else {
                    if (hR.IsSleeping ())
                        hV = Vector3.zero;
                    else
                        hV = hR.velocity;

                    // Outside play, a close view 5 back and 1 up, eased at half the gap per second
                    // without velocity lead.
                    goalPos = (hT.position + new Vector3 (0, 1, -5));
                    goalLookAt = hT.position;
                    PosV = ((goalPos - Pos)*0.5f); 
                    Pos += PosV*DT;
                    LookV = ((goalLookAt - LookAt)*0.5f);
                    LookAt += LookV*DT;
                    camTransform.position = Pos;
                    camTransform.rotation = Quaternion.LookRotation (LookAt - Pos);
                }
            }
    }

	public void SetHelicopterParams() {
        hT = CGame.gameManager.helicopter.transform;
		hR = CGame.gameManager.helicopter.GetComponent<Rigidbody> ();
        rT = CGame.gameManager.helicopter.playable.transform;
        // Interpolation smooths transform positions between physics steps, and CameraUpdate
        // derives velocity from them.
        hR.interpolation = RigidbodyInterpolation.Interpolate;
		hV = hR.velocity;
	}

	public void AddEnemy(Transform t) {
		// A linear search keeps each transform in the list at most once.
		if (enemies.IndexOf (t) < 0) {
			enemies.Add (t);
		}
	}

	public void RemoveEnemy (Transform t) {
		enemies.Remove (t);
	}
	/// <summary>
	/// Snaps every smoothed and goal point to the current camera and helicopter, so no easing jump
	/// follows. prevHelipos is reset too, keeping the next derived velocity from spiking. The -1
	/// guarantees the next direction check sees a change.
	/// </summary>
	public void ResetValues () {
		Pos = goalPos = camTransform.position;
        prevHelipos = LookAt = goalLookAt = CGame.gameManager.helicopter.transform.position;
		last_helidir = -1f;
		enemies.Clear ();
	}

	public void SetTarget(Transform t) {
		// Transforms tagged Saved, SavedCargo or Flare are never taken.
		if (t.CompareTag ("Saved"))
			return;
		if (t.CompareTag ("SavedCargo"))
			return;
        if (t.CompareTag("Flare"))
            return;
		if (target) {
			// A candidate nearer in x than the current target is rejected outright.
			float candidateDistX = Mathf.Abs (hR.position.x - t.position.x);
			if (candidateDistX < Mathf.Abs (hR.position.x - target.position.x)) {
				return;
			}
			
		}

		if (target) {
			// A farther candidate replaces the current target only if it is a Soldier and the
			// current target is not.
			if ((!target.CompareTag ("Soldier")) && t.CompareTag ("Soldier")) {
				
				target = t;
			}
		} else {
			target = t;
		}

		}
	

	public void ResetTarget () {
		target = null;
	}



}
