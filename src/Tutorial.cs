/*
 * Runs a scripted helicopter tutorial as a linear state machine. SetState picks a handler for each
 * state, and Update calls that handler once per frame, after a half-second start delay and once
 * the helicopter has almost stopped. Each handler reads screen-half touches, altitude, position,
 * tilt, radar or tap input, shows localized popups, and calls SetState to advance. Many states
 * freeze play by setting a goal time scale of 0, and Update ramps the real time scale toward that
 * goal in unscaled time, so the game resumes when the player gives the requested input. When both
 * the rescue goal and the destroy goal are met, a played flag is stored in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Start and OnDestroy bracket the tutorial. Start saves and overrides the control difficulty and
/// records the physics step. OnDestroy puts both back and re-enables input.
/// </summary>
public class Tutorial : MonoBehaviour
{
    public static Tutorial instance;

    /// <summary>
    /// Static, so the flag is shared by every user of the class. Handlers rewrite it almost every
    /// frame, and OnDestroy resets it to true so input is left on afterwards.
    /// </summary>
    public static bool isInputEnabled = true;
    /// <summary>
    /// Set by Start and SetState. Comparisons such as &gt; RotateInfo or &gt;= Destroy depend on
    /// the declaration order of eTutorialState.
    /// </summary>
    public Tutorial.eTutorialState currentState;
    /// <summary>
    /// Frame handler chosen by SetState and called from Update. States that have no branch in
    /// SetState keep the previous handler.
    /// </summary>
    private Tutorial.UpdateDelegate UpdateMethod;
    public static bool goBackToMenu;
    public EnemyController turnupTutorialObject;
    /// <summary>
    /// TurnAroundMethodUp spins this indicator each frame while it faces away from the helicopter.
    /// </summary>
    public Transform targetIndicator;
    public Vector3 SoldiersPosition;
    public Vector3 EnemyPosition;
    public Vector3 BasePosition;
    /// <summary>
    /// tutorialSafeZone is the zone the player must reach in RotateInfo, and its checkpoint screen
    /// opens in CheckpointMenu. tutorialBaseZone is the zone whose radar icon is outlined in
    /// RotateInfo2.
    /// </summary>
    public SafeZone tutorialSafeZone;
    public SafeZone tutorialBaseZone;
    public GameObject CPButton;
    public GameObject AmmoButton;
    public GameObject AmmoIndicator;
    /// <summary>
    /// Hidden when CheckpointMenu starts. CheckpointMethod shows them again only while the first
    /// main weapon has ammo.
    /// </summary>
    public GameObject[] TakeOffButtons;
    [HideInInspector]
    public GameObject cargo_capacity;
    /// <summary>
    /// The Soldiers-type awake trigger found in Start. PickUpMethod widens its radius to 15 once
    /// four soldiers are accounted for.
    /// </summary>
    private SphereCollider soldierTrigger;
    /// <summary>
    /// Home position of the tutorial description text, captured once. Start sets x to
    /// float.MaxValue to mark it as not yet captured, and FitDescription with no target moves the
    /// text back here.
    /// </summary>
    private Vector3 defaultDescPos;
    /// <summary>
    /// Physics step recorded in Start before any time scaling. The coroutines multiply it by
    /// Time.timeScale, and OnDestroy restores it.
    /// </summary>
    private float fixedDeltaTime;
    /// <summary>
    /// The player's control difficulty, saved in Start while the tutorial forces amateur and
    /// restored in OnDestroy.
    /// </summary>
    private eControl contDiff;
    /// <summary>
    /// Refreshed by UpdateInputHold: whether a touch is currently on the left half or the right
    /// half of the screen.
    /// </summary>
    public bool leftInputHeld;
    public bool rightInputHeld;
    /// <summary>
    /// Latch that makes Land2 stop coroutines and restore time only on the first frame both sides
    /// are held.
    /// </summary>
    private bool isLand2Tapped;
    private float land2timer;
    private bool checkpoint_opened;
    /// <summary>
    /// Set by ChecckpointDone. CheckpointMethod reads it to close the checkpoint screen and move to
    /// Radar1.
    /// </summary>
    private bool checkpoint_done;
    private bool icons_done;
    private bool ammo_help_done;
    private bool ignore_touch;
    private float deg;
    private float ammo_help_timer;
    /// <summary>
    /// Extra taps to swallow before a prompt may advance. When it is 1, ShowEnemy needs two
    /// accepted taps.
    /// </summary>
    private int wait_touch;
    private int leftHUD_step;
    /// <summary>
    /// The tutorial border currently shown. Each step hides it before switching to another border,
    /// so only one outline is visible.
    /// </summary>
    private GameObject highLight;
    private float travelAltitude;
    private bool rotateLeftDone;
    private bool saved;
    private bool lookingInDirection;
    private bool directionChanged;
    private bool upDirectionOK;
    private float degrees;
    /// <summary>
    /// Up vector for the target indicator in TurnAroundMethodUp, rebuilt each frame from degrees.
    /// </summary>
    private Vector3 UP;
    private bool downDirectionOK;
    /// <summary>
    /// The transform the highlight tracks. It is a radar icon in RotateInfo and RotateInfo2, and
    /// then the nearest enemy once Destroy starts.
    /// </summary>
    private Transform closest;
    private int show_step;
    private GameObject closestRadarObject;
    private bool show;
    /// <summary>
    /// Pending taps, consumed by ToucheCount. Radar1Method does nothing while this is above zero.
    /// </summary>
    private int touch_down;
    private float touch_timer;
    /// <summary>
    /// goalTimeScale is the value Update ramps toward, and currentTimeScale is the last value
    /// applied. scalingTime is the ramp rate in scale units per real second, equal to 1/duration.
    /// </summary>
    private float goalTimeScale = 1f;
    private float currentTimeScale = 1f;
    private float scalingTime = 1f;
    /// <summary>
    /// Real seconds Update waits before any tutorial logic runs.
    /// </summary>
    private float starting = 0.5f;
    private float ammo_help_time = 1e+07f;
    /// <summary>
    /// Starts at -1 so that CheckpointMethod's first frame counts as a click and goes straight to
    /// step 0.
    /// </summary>
    private int ammo_step = -1;
    /// <summary>
    /// Unscaled seconds during which ShowEnemy ignores taps after a new prompt appears.
    /// </summary>
    private float wait_for_touch_time = 1f;
    /// <summary>
    /// Real seconds LeftHUDMethod waits before it reads taps or shows its first panel.
    /// </summary>
    private float wait_hud_timer = 1f;
    /// <summary>
    /// -1 means no tap yet. The first tap in Radar1 moves it to 0 and shows the first radar text.
    /// </summary>
    private int radar1_step = -1;
    /// <summary>
    /// PickUpMethod restores normal time once this many unscaled seconds have passed.
    /// </summary>
    private float restoreTimer = 2f;
    /// <summary>
    /// Counted down by several handlers and reset to 4 or 6 on some transitions.
    /// </summary>
    private float counter = 4f;
    /// <summary>
    /// Scaled seconds RotateLeft waits after the swipe before moving to GoLeft.
    /// </summary>
    private float wait_for_turn = 1f;

    private delegate void UpdateDelegate();

    public enum eDirection
    {
        Left,
        Right,
        Under
    }

    /// <summary>
    /// Order matters. SetState and Update compare states with &gt; and &gt;=, so inserting or
    /// reordering entries changes when auto-turn, the soldier collector and the final radar-mode
    /// logic switch on.
    /// </summary>
    public enum eTutorialState
    {
        TakeOff1,
        Land1,
        Land2,
        TakeOff2,
        RotateLeft,
        GoLeft,
        Restore,
        RotateRight,
        RotateInfo,
        LeftHUD,
        CheckpointMenu,
        Radar1,
        PickUp,
        RotateInfo2,
        Destroy,
        Tilt,
        Land3,
        Rescue,
        TakeOff3,
        RotateUp,
        RotateDown,
        EndMission,
        Nothing
    }

    /// <summary>
    /// The physics step as it was before the tutorial scaled it.
    /// </summary>
    public float OriginalFixedDeltaTime
    {
        get
        {
            return this.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Enters a state. It resets the goal time scale to 1, turns auto-turn on for states after
    /// RotateInfo and the soldier collector on from PickUp onward, then assigns the frame handler
    /// and any setup. Branches that call SetGoalTimeScale(0) freeze the game until the handler sees
    /// the expected input.
    /// </summary>
    private void SetState(Tutorial.eTutorialState state)
    {
        this.currentState = state;
        this.SetGoalTimeScale(1f, 1f);
        // Example: LeftHUD, the entry right after RotateInfo, turns auto-turn on, while
        // RotateRight and RotateInfo itself leave it off.
        CGame.gameManager.SetAutoTurn(state > Tutorial.eTutorialState.RotateInfo);
        CGame.gameManager.helicopter.soldierCollector.gameObject.SetActive(state >= Tutorial.eTutorialState.PickUp);
        // Capture the description's home position the first time the GUI exists, so FitDescription
        // can move it back later.
        if (CGame.popupLayer.tutorialGUI && this.defaultDescPos.x == float.MaxValue)
        {
            this.defaultDescPos = CGame.popupLayer.tutorialGUI.Description.transform.position;
        }
        if (state == Tutorial.eTutorialState.TakeOff1)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.TakeOffMethod);
            // Locks horizontal movement for the first take-off and landing. Land2Method clears
            // this bit after touchdown.
            CGame.gameManager.helicopter.GetComponent<Rigidbody>().constraints |= RigidbodyConstraints.FreezePositionX;
            // 2 is the direction used for take-off. WaitForSwipe treats -1 as no required
            // direction and stops waiting at once.
            CGame.gameManager.SetValidDirection(2f);
            this.SetGoalTimeScale(0f, 1f);
        }
        else if (state == Tutorial.eTutorialState.Land1)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.Land1Method);
        }
        else if (state == Tutorial.eTutorialState.Land2)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.Land2Method);
            this.SetGoalTimeScale(0f, 1f);
        }
        else if (state == Tutorial.eTutorialState.CheckpointMenu)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.CheckpointMethod);
            // Hidden here. CheckpointMethod shows them again only while the first main weapon has
            // ammo.
            for (int i = 0; i < this.TakeOffButtons.Length; i++)
            {
                this.TakeOffButtons[i].SetActive(false);
            }
        }
        else if (state == Tutorial.eTutorialState.TakeOff2)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.TakeOff2Method);
            CGame.gameManager.SetValidDirection(2f);
        }
        else if (state == Tutorial.eTutorialState.TakeOff3)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.TakeOff3Method);
            CGame.gameManager.SetValidDirection(2f);
        }
        else if (state == Tutorial.eTutorialState.Radar1)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.Radar1Method);
            // Reset the tap counter so Radar1Method's touch_down gate is open on entry.
            touch_down = 0;
            CGame.gameManager.SetValidDirection(-1f);
            this.SetGoalTimeScale(0f, 1f);
        }
        else if (state == Tutorial.eTutorialState.Tilt)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.TiltMethod);
        }
        else if (state == Tutorial.eTutorialState.GoLeft)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.GoLeftMethod);
        }
        else if (state == Tutorial.eTutorialState.Restore)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.RestoreMethod);
            this.SetGoalTimeScale(0f, 1f);
        }
        else if (state == Tutorial.eTutorialState.PickUp)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.PickUpMethod);
        }
        else if (state == Tutorial.eTutorialState.LeftHUD)
        {
            // One pending tap for ToucheCount to consume.
            touch_down = 1;
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.LeftHUDMethod);
            CGame.gameManager.radar.HighLight(tutorialSafeZone.transform, false);
            // FindObjectsOfTypeAll also returns inactive objects, so this finds the GUI even when
            // it is hidden. Indexing [0] throws if none exists.
            CGame.popupLayer.tutorialGUI = Resources.FindObjectsOfTypeAll<TutorialGUI>()[0];
        }
        else if (state == Tutorial.eTutorialState.Rescue)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.RescueMethod);
        }
        else if (state == Tutorial.eTutorialState.RotateRight)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.TurnAroundMethodRight);
            CGame.gameManager.SetValidDirection(3f);
            this.SetGoalTimeScale(0f, 1f);
        }
        else if (state == Tutorial.eTutorialState.RotateLeft)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.TurnAroundMethodLeft);
            CGame.gameManager.SetValidDirection(1f);
            this.SetGoalTimeScale(0f, 1f);
        }
        else if (state == Tutorial.eTutorialState.RotateUp)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.TurnAroundMethodUp);
            CGame.gameManager.SetValidDirection(0f);
            this.SetGoalTimeScale(0f, 1f);
        }
        else if (state == Tutorial.eTutorialState.RotateDown)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.TurnAroundMethodDown);
            CGame.gameManager.SetValidDirection(2f);
            this.SetGoalTimeScale(0f, 1f);
        }
        else if (state == Tutorial.eTutorialState.RotateInfo)
        {
            // Points the highlight at the safe zone's radar icon. LookInDirection keeps it there
            // until the helicopter is inside that zone.
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.LookInDirection);
            CGame.gameManager.radar.HighLight(this.tutorialSafeZone.transform, true);
            CGame.gameManager.SetValidDirection(-1f);
            // Hide any other border first so only the generic border is visible.
            if (this.highLight != null && this.highLight != CGame.popupLayer.tutorialGUI.border)
            {
                this.highLight.SetActive(false);
            }
            this.highLight = CGame.popupLayer.tutorialGUI.border;
            this.highLight.transform.localScale = new Vector3(1f, 1f, 1f);
            if (!this.highLight.activeInHierarchy)
            {
                this.highLight.SetActive(true);
            }
            // closest is the safe zone's radar icon. The highlight is moved onto it here and again
            // every frame in LookInDirection.
            this.closest = CGame.gameManager.hud.radar.GetRadarObject(this.tutorialSafeZone.transform).transform;
            this.highLight.transform.position = this.closest.position;
        }
        else if (state == Tutorial.eTutorialState.RotateInfo2)
        {
            // Turn off the safe-zone radar highlight from RotateInfo, because this state tracks
            // the base zone instead.
            CGame.gameManager.radar.HighLight(this.tutorialSafeZone.transform, false);
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.LookInDirection2);
            CGame.gameManager.SetValidDirection(-1f);
            if (this.highLight && this.highLight != CGame.popupLayer.tutorialGUI.border)
            {
                this.highLight.SetActive(false);
            }
            this.highLight = CGame.popupLayer.tutorialGUI.border;
            this.highLight.transform.localScale = new Vector3(1f, 1f, 1f);
            if (!this.highLight.activeInHierarchy)
            {
                this.highLight.SetActive(true);
            }
            this.closest = CGame.gameManager.hud.radar.GetRadarObject(this.tutorialBaseZone.transform).transform;
            this.highLight.transform.position = this.closest.position;
        }
        else if (state == Tutorial.eTutorialState.Destroy)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.DestroyEnemies);
        }
        else if (state == Tutorial.eTutorialState.EndMission)
        {
            this.UpdateMethod = new Tutorial.UpdateDelegate(this.CompleteTutorial);
        }
    }

    /// <summary>
    /// Runs before the first Update. It forces amateur controls, records the physics step and finds
    /// the soldier trigger. The state starts as Nothing so that Update can enter TakeOff1 once the
    /// helicopter has settled.
    /// </summary>
    private void Start()
    {
        this.contDiff = User.ControlDifficulty;
        User.ControlDifficulty = eControl.amateur;
        this.fixedDeltaTime = Time.fixedDeltaTime;
        this.currentState = Tutorial.eTutorialState.Nothing;
        CGame.gameManager.hud.ShowWeaponEmpty(false);
        CGame.gameManager.helicopter.soldierCollector.gameObject.SetActive(false);

        // Takes the first awake trigger of type Soldiers. soldierTrigger stays null when none
        // matches.
        for (var i = 0; i < CGame.gameManager.helicopter.awakeTriggers.Count; i++)
        {
            if (CGame.gameManager.helicopter.awakeTriggers[i].awakeType == AwakeTrigger.tType.Soldiers)
            {
                soldierTrigger = CGame.gameManager.helicopter.awakeTriggers[i].GetComponent<SphereCollider>();
                break;
            }
        }
        // Marks defaultDescPos as not yet captured, for SetState.
        this.defaultDescPos.x = float.MaxValue;
    }

    /// <summary>
    /// Undoes Start's changes and any coroutine's change to the physics step, and turns the shared
    /// input flag back on.
    /// </summary>
    private void OnDestroy()
    {
        User.ControlDifficulty = this.contDiff;
        Time.fixedDeltaTime = this.fixedDeltaTime;
        isInputEnabled = true;
    }

    /// <summary>
    /// Only records the target. Update then moves the time scale there at 1/duration per real
    /// second; for example, value 0 with duration 1 goes from 1 to 0 in one real second.
    /// </summary>
    public void SetGoalTimeScale(float value, float duration = 1f)
    {
        this.goalTimeScale = value;
        this.scalingTime = 1f / duration;
    }

    /// <summary>
    /// Per-frame driver. It waits out starting in real time, enters TakeOff1 once the helicopter's
    /// velocity is under 0.1, runs the current handler, keeps the radar and mission mode in step
    /// during the final phase, and ramps the time scale.
    /// </summary>
    private void Update()
    {
        if (this.starting <= 0f)
        {
            if (this.currentState == Tutorial.eTutorialState.Nothing && CGame.gameManager.helicopter.velocity < 0.1f)
            {
                this.SetState(Tutorial.eTutorialState.TakeOff1);
            }
        }
        else
        {
            this.starting -= Time.deltaTime;
            return;
        }
        // While the helicopter is dead this runs every frame, so Rescue is re-entered and its goal
        // time scale reset to 1 on each frame.
        if (!CGame.gameManager.isHeliAlive)
        {
            this.SetState(Tutorial.eTutorialState.Rescue);
        }
        if (this.UpdateMethod != null)
        {
            this.UpdateMethod();
        }
        // Handlers use tutorialGUI directly, so it is looked up again here whenever it is null.
        if (CGame.popupLayer.tutorialGUI == null)
        {
            CGame.popupLayer.tutorialGUI = Resources.FindObjectsOfTypeAll<TutorialGUI>()[0];
        }
        // Applies from Destroy onward in enum order, and only when nothing is carried. Exactly 3
        // kills points the radar at the landing zone; any other count shows targets and sets the
        // mission to PrecisionStrike.
        if (this.currentState >= Tutorial.eTutorialState.Destroy && CGame.gameManager.helicopter.NumberOfSoldiersAndCargoCarried() == 0)
        {
            if (CGame.gameManager.destroyedEnemies == 3)
            {
                CGame.gameManager.radar.radarMode = eRadarMode.eRM_ShowLandingZone;
            }
            else
            {
                CGame.gameManager.radar.radarMode = eRadarMode.eRM_ShowTargets;
                CGame.gameManager.mission.Mode = Mission.eMissionMode.PrecisionStrike;
            }
        }
        // A pause screen forces the current scale to 0 each frame, so after the pause closes the
        // ramp climbs back from 0 instead of jumping.
        if (CGame.popupLayer.HasPauseGUI())
        {
            this.currentTimeScale = 0f;
        }
        // Ramps in unscaled time so it still moves while the game is frozen. Example: goal 0,
        // current 0.01, rate 1 and a 0.0167 s frame give -0.0067; the sign flips, so the value
        // snaps to 0 instead of overshooting.
        if (this.goalTimeScale != this.currentTimeScale)
        {
            float rampDirection = Mathf.Sign(this.goalTimeScale - this.currentTimeScale);
            this.currentTimeScale += rampDirection * Time.unscaledDeltaTime * this.scalingTime;
            if (Mathf.Sign(this.goalTimeScale - this.currentTimeScale) != rampDirection)
            {
                this.currentTimeScale = this.goalTimeScale;
            }
            TimeScaling.TimeScale(this.currentTimeScale);
        }
        // Runs after the handler, so a tap the handler saw this frame is also counted down here.
        ToucheCount();
    }

    /// <summary>
    /// Maps touches to screen halves using Input.touches only, so mouse input leaves both flags
    /// false. One touch sets its side and clears the other. Two touches set each touch's side
    /// without clearing, so two touches on the left leave rightInputHeld as it was. With three or
    /// more touches only the first is read.
    /// </summary>
    private void UpdateInputHold()
    {
        if (Input.touchCount >= 1)
        {
            Logger.Log("touch count: " + Input.touchCount);
            // Example: on a 1080-wide screen the split is at 540, so x 500 counts as left and x
            // 540 counts as right.
            if (Input.touches[0].position.x < (Screen.width / 2f))
            {
                this.leftInputHeld = true;
                if (Input.touchCount == 1)
                {
                    this.rightInputHeld = false;
                }
            }
            else
            {
                this.rightInputHeld = true;
                if (Input.touchCount == 1)
                {
                    this.leftInputHeld = false;
                }
            }
            if (Input.touchCount == 2)
            {
                if (Input.touches[1].position.x < (Screen.width / 2f))
                {
                    this.leftInputHeld = true;
                }
                else
                {
                    this.rightInputHeld = true;
                }
            }
        }
        else
        {
            this.leftInputHeld = false;
            this.rightInputHeld = false;
        }
    }

    /// <summary>
    /// Coroutine that lerps Time.timeScale from its current value to `to` over `duration` seconds.
    /// t grows by deltaTime / timeScale, which approximates unscaled time: at scale 0.001, a 0.016
    /// s frame reports 0.000016 and adds back 0.016.
    /// </summary>
    public IEnumerator LerpTimescale(float to, float duration)
    {
        float t = 0f;
        float from = Time.timeScale;
        while (t < duration)
        {
            Time.timeScale = Mathf.Lerp(from, to, t / duration);
            // Clamp at the target so a descending lerp never drops below it.
            if (Time.timeScale <= to)
            {
                Time.timeScale = to;
            }
            // The physics step follows the time scale so the number of fixed updates per real
            // second stays constant; for example, 0.02 at scale 0.5 becomes 0.01.
            Time.fixedDeltaTime = this.fixedDeltaTime * Time.timeScale;
            yield return 0;
            t += Time.deltaTime * (1f / Time.timeScale);
        }
        Time.timeScale = to;
        Time.fixedDeltaTime = this.fixedDeltaTime * Time.timeScale;
        yield break;
    }

    /// <summary>
    /// TakeOff1 handler. Holding both halves closes the prompt and ramps time back to 1. Releasing
    /// either half reopens the prompt unless paused and turns input off. Climbing above local y 15
    /// moves to Land1.
    /// </summary>
    private void TakeOffMethod()
    {
        this.UpdateInputHold();
        if (this.leftInputHeld && this.rightInputHeld)
        {
            if (CGame.popupLayer.IsTutorialOpen())
            {
                CGame.popupLayer.CloseTutorialGUI();
                isInputEnabled = true;
                base.StopAllCoroutines();
                this.SetGoalTimeScale(1f, 1f);
            }
        }
        else if (!CGame.popupLayer.IsTutorialOpen() && !CGame.popupLayer.HasPauseGUI())
        {
            CGame.popupLayer.ShowTutorialGUI(Localization.Localize("TUTORIAL_title_1"),Localization.Localize("TUTORIAL_desc_1"), 1, 1);
            isInputEnabled = false;
            base.StopAllCoroutines();
        }
        // Checked every frame regardless of the branch above, so the state can advance even while
        // the prompt is open.
        if (CGame.gameManager.helicopter.transform.localPosition.y > 15f)
        {
            this.SetState(Tutorial.eTutorialState.Land1);
            if (!CGame.popupLayer.HasPauseGUI())
            {
                CGame.popupLayer.ShowTutorialGUI(Localization.Localize("TUTORIAL_title_2"), Localization.Localize("TUTORIAL_desc_2"), 0, 0);
            }
            isInputEnabled = true;
        }
    }

    /// <summary>
    /// Land1 handler. Exactly one side held, using the XOR of the two flags, turns input off; no
    /// sides or both sides turn it back on and stop coroutines. Dropping below local y 10 moves to
    /// Land2.
    /// </summary>
    private void Land1Method()
    {
        UpdateInputHold();
        if (CGame.popupLayer.tutorialGUI == null)
        {
            CGame.popupLayer.tutorialGUI = Resources.FindObjectsOfTypeAll<TutorialGUI>()[0];
        }

        if (leftInputHeld ^ rightInputHeld)
        {
            if (isInputEnabled)
            {
                isInputEnabled = false;
            }
        }
        else if (!isInputEnabled)
        {
            isInputEnabled = true;
            base.StopAllCoroutines();
        }

        if (CGame.gameManager.helicopter.transform.localPosition.y < 10f)
        {
            this.SetState(Tutorial.eTutorialState.Land2);
            if (!CGame.popupLayer.HasPauseGUI())
            {
                CGame.popupLayer.ShowTutorialGUI(Localization.Localize("TUTORIAL_title_3"), Localization.Localize("TUTORIAL_desc_3"), 2, 2);
            }
            base.StopAllCoroutines();
            isInputEnabled = true;
        }
    }

    /// <summary>
    /// Land2 handler. The game is frozen on entry, and the first frame with both sides held
    /// restores time. Any other touch pattern turns input off. Touchdown moves to TakeOff2.
    /// </summary>
    private void Land2Method()
    {
        UpdateInputHold();

        land2timer += Time.unscaledDeltaTime;
        if (land2timer > 0.4f)
        {
            land2timer = 0f;
        }

        if (leftInputHeld && rightInputHeld)
        {
            isInputEnabled = true;
            if (!isLand2Tapped)
            {
                base.StopAllCoroutines();
                SetGoalTimeScale(1f, 1f);
            }
            isLand2Tapped = true;
        }
        else
        {
            isInputEnabled = false;
        }

        if (CGame.gameManager.helicopter.isLanded)
        {
            SetState(Tutorial.eTutorialState.TakeOff2);
            if (!CGame.popupLayer.HasPauseGUI())
            {
                CGame.popupLayer.ShowTutorialGUI(Localization.Localize("TUTORIAL_title_4"), " ", 1, 1);
            }
            isInputEnabled = true;
            // Release the X freeze set in TakeOff1 so the helicopter can move horizontally from
            // now on.
            CGame.gameManager.helicopter.GetComponent<Rigidbody>().constraints&=~RigidbodyConstraints.FreezePositionX;
        }
    }

    /// <summary>
    /// Public hook that marks the checkpoint step as finished. It sets the latch CheckpointMethod
    /// reads on its next frame, arms one extra tap and shows the closing text.
    /// </summary>
    public void ChecckpointDone()
    {
        checkpoint_done = true;
        ammo_help_timer = ammo_help_time;
        wait_touch = 1;
        CGame.popupLayer.tutorialGUI.Description.text = Localization.Localize("TUTORIAL_desc_17");
        ammo_help_timer = ammo_help_time;
        ammo_step++;
    }


    /// <summary>
    /// CheckpointMenu handler, a tap-driven sequence on ammo_step. Step 0 outlines the weapons
    /// panel, step 1 shows the empty-weapon warning, and step 2 opens the checkpoint screen once
    /// and bumps the step to 3. From step 2 until done, the take-off buttons follow the ammo count;
    /// after ChecckpointDone everything closes and Radar1 starts.
    /// </summary>
    private void CheckpointMethod()
    {
        // ammo_step == -1 counts as a click, so the first frame advances to step 0 without a tap.
        bool mouseClick = Input.GetMouseButtonUp(0) || ammo_step == -1 || Input.GetButtonUp("Fire1");
        if (mouseClick)
        {
            ammo_step++;
        }

        // Re-shown every frame but hidden again by the step 2+ block, so the hint is visible only
        // during steps 0 and 1.
        CGame.popupLayer.tutorialGUI.TapToContinue.SetActive(true);

        if (ammo_step == 0 && mouseClick)
        {
            CGame.popupLayer.tutorialGUI.Description.text = Localization.Localize("TUTORIAL_desc_14");
            if ((highLight != null) && (highLight != CGame.popupLayer.tutorialGUI.border_weapons))
            {
                highLight.SetActive(false);
            }
            highLight = CGame.popupLayer.tutorialGUI.border_weapons;
            if (!highLight.activeInHierarchy)
            {
                highLight.SetActive(true);
            }
            isInputEnabled = false;
            FitDescription(CGame.popupLayer.tutorialGUI.border_weapons, TextAnchor.MiddleRight);
        }
        else if (ammo_step == 1 && mouseClick)
        {
            CGame.popupLayer.tutorialGUI.Description.text = Localization.Localize("TUTORIAL_desc_15");
            isInputEnabled = false;
            CGame.gameManager.hud.ShowWeaponEmpty(true);
        }
        else if (ammo_step == 2 && mouseClick)
        {
            CGame.popupLayer.tutorialGUI.Description.text = string.Empty;
            // checkpoint_opened keeps the checkpoint screen from opening twice. The extra
            // increment moves past step 2 so later clicks never re-enter this branch.
            if (!this.checkpoint_opened)
            {
                CGame.popupLayer.ShowCheckpointGUI(tutorialSafeZone);
                this.checkpoint_opened = true;
                ammo_step++;
                if (highLight)
                {
                    highLight.SetActive(false);
                }
            }
        }

        if (!this.checkpoint_done && ammo_step >= 2)
        {
            CGame.popupLayer.tutorialGUI.TapToContinue.SetActive(false);
            // While the CP button is visible, return early and leave the take-off buttons
            // untouched this frame.
            if (CPButton.activeInHierarchy)
            {
                return;
            }
            if (mouseClick)
            {
                // Transform.Find returns null when a name is missing, so these names must match
                // the checkpoint GUI hierarchy.
                CGame.popupLayer.checkpointGUI.transform.Find("lightgray").Find("AmmoPanel").Find("Money.Button").Find("hand").gameObject.SetActive(true);
            }
            for (int i = 0; i < this.TakeOffButtons.Length; i++)
            {
                // Example: with ammo 0 every take-off button is hidden; with ammo 5 all are shown.
                this.TakeOffButtons[i].SetActive(CGame.gameManager.helicopter.mainWeapons[0].CurrentAmmo > 0);
            }
        }

        // Closes the checkpoint screen, the hint and the popup, enters Radar1 (which freezes
        // time), then moves the description back to its home position.
        if (checkpoint_done)
        {
            CGame.popupLayer.CloseCheckpointGUI(false);
            CGame.popupLayer.tutorialGUI.TapToContinue.SetActive(false);

            CGame.popupLayer.CloseTutorialGUI();
            base.StopAllCoroutines();
            isInputEnabled = false;
            this.leftInputHeld = this.rightInputHeld = false;
            SetState(Tutorial.eTutorialState.Radar1);
            FitDescription();
        }
    }

    /// <summary>
    /// With no target, moves the description back to its captured home and aligns it upper-centre.
    /// Otherwise it moves the text onto the target's child named TextHolder with the given
    /// alignment; a target without that child throws.
    /// </summary>
    private void FitDescription(GameObject target = null, TextAnchor align = TextAnchor.MiddleLeft)
    {
        if (!target)
        {
            CGame.popupLayer.tutorialGUI.Description.transform.position = defaultDescPos;
            CGame.popupLayer.tutorialGUI.Description.alignment = TextAnchor.UpperCenter;
        }
        else
        {
            CGame.popupLayer.tutorialGUI.Description.transform.position = target.transform.Find("TextHolder").position;
            CGame.popupLayer.tutorialGUI.Description.alignment = align;
        }
    }

    /// <summary>
    /// LeftHUD handler. After wait_hud_timer runs out in real time, each tap advances leftHUD_step
    /// through the capacity, money, time and mission panels, outlining one and placing the text
    /// inside it. The current step is re-applied every frame, not only on the tap frame. The fourth
    /// tap moves on to CheckpointMenu with an empty popup.
    /// </summary>
    private void LeftHUDMethod()
    {
        // Input stays off for the whole HUD walkthrough.
        isInputEnabled = false;
        if (wait_hud_timer > 0f)
        {
            wait_hud_timer -= Time.unscaledDeltaTime;
            return;
        }
        bool mouseClick = Input.GetMouseButtonUp(0) || Input.GetButtonUp("Fire1");
        if (mouseClick)
        {
            this.leftHUD_step++;
        }
        CGame.popupLayer.tutorialGUI.TapToContinue.SetActive(true);
        if (this.leftHUD_step == 0)
        {
            CGame.popupLayer.tutorialGUI.Description.text = Localization.Localize("TUTORIAL_desc_18");
            if ((highLight != null) && (highLight != CGame.popupLayer.tutorialGUI.border_capacity))
            {
                highLight.SetActive(false);
            }
            highLight = CGame.popupLayer.tutorialGUI.border_capacity;
            if (!highLight.activeInHierarchy)
            {
                highLight.SetActive(true);
            }
            FitDescription(CGame.popupLayer.tutorialGUI.border_capacity);
        }
        else if (this.leftHUD_step == 1)
        {
            CGame.popupLayer.tutorialGUI.Description.text = Localization.Localize("TUTORIAL_desc_19");
            if ((highLight != null) && (highLight != CGame.popupLayer.tutorialGUI.border_money))
            {
                highLight.SetActive(false);
            }
            highLight = CGame.popupLayer.tutorialGUI.border_money;
            if (!highLight.activeInHierarchy)
            {
                highLight.SetActive(true);
            }
            FitDescription(CGame.popupLayer.tutorialGUI.border_money);
        }
        else if (this.leftHUD_step == 2)
        {
            CGame.popupLayer.tutorialGUI.Description.text = Localization.Localize("TUTORIAL_desc_20");
            if ((highLight != null) && (highLight != CGame.popupLayer.tutorialGUI.border_time))
            {
                highLight.SetActive(false);
            }
            highLight = CGame.popupLayer.tutorialGUI.border_time;
            if (!highLight.activeInHierarchy)
            {
                highLight.SetActive(true);
            }
            FitDescription(CGame.popupLayer.tutorialGUI.border_time);
        }
        else if (this.leftHUD_step == 3)
        {
            CGame.popupLayer.tutorialGUI.Description.text = Localization.Localize("TUTORIAL_desc_21");
            if ((highLight != null) && (highLight != CGame.popupLayer.tutorialGUI.border_mission))
            {
                highLight.SetActive(false);
            }
            highLight = CGame.popupLayer.tutorialGUI.border_mission;
            if (!highLight.activeInHierarchy)
            {
                highLight.SetActive(true);
            }
            FitDescription(CGame.popupLayer.tutorialGUI.border_mission);
        }
        else
        {
            this.SetState(Tutorial.eTutorialState.CheckpointMenu);
            if (!CGame.popupLayer.HasPauseGUI())
            {
                CGame.popupLayer.ShowTutorialGUI(" ", " ", -1, -1);
            }
            isInputEnabled = true;
        }
    }

    /// <summary>
    /// Radar1 handler, entered with time ramping to 0, and idle while touch_down is positive. Each
    /// tap advances radar1_step from -1. Step 0 outlines the radar, 1 outlines its left arrow at
    /// 1.5x scale, 2 outlines the first friendly icon, and the next tap starts PickUp. Text and
    /// highlight change only on the tap frame.
    /// </summary>
    private void Radar1Method()
    {
        if (touch_down > 0)
        {
            return;
        }
        bool mouseClick = Input.GetMouseButtonUp(0) || Input.GetButtonUp("Fire1");
        if (mouseClick)
        {
            radar1_step++;
        }
        CGame.popupLayer.tutorialGUI.TapToContinue.SetActive(true);

        if (radar1_step == 0)
        {
            if (mouseClick)
            {
                CGame.popupLayer.tutorialGUI.Description.text = string.Empty;
                // This step writes into Title and clears Description. The later steps write
                // Description, and the PickUp transition sets Title's alignment again.
                CGame.popupLayer.tutorialGUI.Title.text = Localization.Localize("TUTORIAL_desc_22");
                CGame.popupLayer.tutorialGUI.Title.alignment = TextAnchor.MiddleCenter;
                if ((highLight != null) && (highLight != CGame.popupLayer.tutorialGUI.border_radar))
                {
                    highLight.SetActive(false);
                }
                highLight = CGame.popupLayer.tutorialGUI.border_radar;
                if (!highLight.activeInHierarchy)
                {
                    highLight.SetActive(true);
                }
            }
        }
        else if (this.radar1_step == 1)
        {
            if (mouseClick)
            {
                CGame.popupLayer.tutorialGUI.Description.text = Localization.Localize("TUTORIAL_desc_23");
                if ((highLight != null) && (highLight != CGame.popupLayer.tutorialGUI.border))
                {
                    highLight.SetActive(false);
                }
                highLight = CGame.popupLayer.tutorialGUI.border;
                // The border is placed on the radar's leftarrow child and enlarged to 1.5; the
                // next step puts the scale back to 1.
                highLight.transform.position = CGame.gameManager.hud.radar.transform.Find("leftarrow").position;
                highLight.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
                if (!highLight.activeInHierarchy)
                {
                    highLight.SetActive(true);
                }
            }
        }
        else if (this.radar1_step == 2)
        {
            if (mouseClick)
            {
                CGame.popupLayer.tutorialGUI.Description.text = Localization.Localize("TUTORIAL_desc_24");
                if ((highLight != null) && (highLight != CGame.popupLayer.tutorialGUI.border))
                {
                    highLight.SetActive(false);
                }
                highLight = CGame.popupLayer.tutorialGUI.border;
                highLight.transform.position = CGame.gameManager.hud.radar.GetFirstHighlighted(eRelation.eR_Friendly).transform.position;
                highLight.transform.localScale = new Vector3(1f, 1f, 1f);
                if (!highLight.activeInHierarchy)
                {
                    highLight.SetActive(true);
                }
            }
        }
        else if (mouseClick)
        {
            // Leaving Radar1: SetState(PickUp) restores normal time. Input stays off until
            // PickUpMethod turns it on in its next frame.
            CGame.popupLayer.tutorialGUI.TapToContinue.SetActive(false);
            CGame.popupLayer.tutorialGUI.Description.text = string.Empty;
            this.SetState(Tutorial.eTutorialState.PickUp);
            if (!CGame.popupLayer.HasPauseGUI())
            {
                CGame.popupLayer.ShowTutorialGUI(Localization.Localize("TUTORIAL_title_8"),Localization.Localize("TUTORIAL_desc_8"), -1, -1);
            }
            if (CGame.popupLayer.tutorialGUI == null)
            {
                CGame.popupLayer.tutorialGUI = UnityEngine.Resources.FindObjectsOfTypeAll<TutorialGUI>()[0];
            }
            base.StopAllCoroutines();
            isInputEnabled = false;
            CGame.popupLayer.tutorialGUI.Title.alignment = TextAnchor.LowerCenter;
        }
    }

    /// <summary>
    /// TakeOff2 handler. Input is on only while both sides are held, and above local y 2.5 it
    /// starts RotateLeft. WaitForSwipe starts before SetState, so its first direction check uses
    /// take-off direction 2 and later checks use RotateLeft's 1.
    /// </summary>
    private void TakeOff2Method()
    {
        UpdateInputHold();

        if (leftInputHeld && rightInputHeld)
        {
            isInputEnabled = true;
        }
        else
        {
            isInputEnabled = false;
        }

        if (CGame.gameManager.helicopter.transform.localPosition.y > 2.5f)
        {
            if (highLight)
            {
                this.highLight.SetActive(false);
            }
            base.StartCoroutine(this.WaitForSwipe());
            this.SetState(Tutorial.eTutorialState.RotateLeft);
            if (!CGame.popupLayer.HasPauseGUI())
            {
                CGame.popupLayer.ShowTutorialGUI(Localization.Localize("TUTORIAL_title_10"), Localization.Localize("TUTORIAL_desc_10_b"), -3, 0);
            }
            this.rotateLeftDone = true;
        }
    }

    /// <summary>
    /// TakeOff3 handler. It works like TakeOff2 but leads to RotateUp and activates
    /// turnupTutorialObject, the enemy whose death TurnAroundMethodUp waits for.
    /// </summary>
    private void TakeOff3Method()
    {
        UpdateInputHold();

        if (leftInputHeld && rightInputHeld)
        {
            isInputEnabled = true;
        }
        else
        {
            isInputEnabled = false;
        }

        if (CGame.gameManager.helicopter.transform.localPosition.y > 2.5f)
        {
            base.StartCoroutine(this.WaitForSwipe());
            if (!CGame.popupLayer.HasPauseGUI())
            {
                CGame.popupLayer.ShowTutorialGUI(Localization.Localize("TUTORIAL_title_10"), Localization.Localize("TUTORIAL_desc_10_c"), -4, 0);
            }
            this.SetState(Tutorial.eTutorialState.RotateUp);
            turnupTutorialObject.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Tilt handler. Only a lone left hold turns input on, and each switch between on and off stops
    /// running coroutines. A local z rotation strictly between 30 and 200 degrees freezes Y
    /// position, records the altitude and moves to GoLeft.
    /// </summary>
    private void TiltMethod()
    {
        UpdateInputHold();

        if (this.leftInputHeld && !this.rightInputHeld)
        {
            if (!isInputEnabled)
            {
                base.StopAllCoroutines();
            }
            isInputEnabled = true;
        }
        else
        {
            if (isInputEnabled)
            {
                base.StopAllCoroutines();
            }
            isInputEnabled = false;
        }
        // localEulerAngles.z lies in [0, 360), so the upper bound separates a positive tilt such
        // as 35 from a negative one, which reads near 360 (-35 reads as 325).
        if (CGame.gameManager.helicopter.transform.localEulerAngles.z > 30f)
        {
            if (CGame.gameManager.helicopter.transform.localEulerAngles.z < 200f)
            {
                CGame.gameManager.helicopter.GetComponent<Rigidbody>().constraints|=RigidbodyConstraints.FreezePositionY;
                this.SetState(Tutorial.eTutorialState.GoLeft);
                if (!CGame.popupLayer.HasPauseGUI())
                {
                    CGame.popupLayer.ShowTutorialGUI(Localization.Localize("TUTORIAL_title_6"), Localization.Localize("TUTORIAL_desc_6"), 1, 1);
                }
                base.StopAllCoroutines();
                isInputEnabled = false;
                this.travelAltitude = CGame.gameManager.helicopter.transform.position.y;
            }
        }
    }

    /// <summary>
    /// GoLeft handler. Holding only the left side runs the game and turns input on; any other
    /// pattern freezes time. Changes apply only when the pattern switches, so time ramps are not
    /// restarted every frame. Passing local x -50 moves to Restore.
    /// </summary>
    private void GoLeftMethod()
    {
        UpdateInputHold();
        if (this.leftInputHeld && !this.rightInputHeld)
        {
            if (!isInputEnabled)
            {
                base.StopAllCoroutines();
                this.SetGoalTimeScale(1f, 1f);
            }
            isInputEnabled = true;
        }
        else
        {
            if (isInputEnabled)
            {
                base.StopAllCoroutines();
                SetGoalTimeScale(0f, 1f);
            }
            isInputEnabled = false;
        }
        if (CGame.gameManager.helicopter.transform.localPosition.x < -50f)
        {
            this.SetState(Tutorial.eTutorialState.Restore);
            if (!CGame.popupLayer.HasPauseGUI())
            {
                CGame.popupLayer.ShowTutorialGUI(Localization.Localize("TUTORIAL_title_7"), Localization.Localize("TUTORIAL_desc_7"), 0, 1);
            }
            isInputEnabled = false;

            base.StopAllCoroutines();
        }
    }

    /// <summary>
    /// Restore handler, the mirror of GoLeft for the right side alone. It ends once the tilt is
    /// below 10 or above 260, which with wrapping covers -100 to 10 degrees. RotateRight then
    /// starts and WaitForSwipe turns input on.
    /// </summary>
    private void RestoreMethod()
    {
        UpdateInputHold();
        if (!this.leftInputHeld && this.rightInputHeld)
        {
            if (!isInputEnabled)
            {
                base.StopAllCoroutines();
                SetGoalTimeScale(1f, 1f);
            }
            isInputEnabled = true;
        }
        else
        {
            if (isInputEnabled)
            {
                base.StopAllCoroutines();
                SetGoalTimeScale(0f, 1f);
            }
            isInputEnabled = false;
        }
        if (CGame.gameManager.helicopter.transform.localEulerAngles.z < 10f || CGame.gameManager.helicopter.transform.localEulerAngles.z > 260f)
        {
            if (!CGame.popupLayer.HasPauseGUI())
            {
                CGame.popupLayer.ShowTutorialGUI(Localization.Localize("TUTORIAL_title_10"), Localization.Localize("TUTORIAL_desc_10"), 0, -3);
            }
            // SetState runs before WaitForSwipe here, so the coroutine's first check already uses
            // RotateRight's direction 3.
            this.SetState(Tutorial.eTutorialState.RotateRight);
            base.StartCoroutine(this.WaitForSwipe());
        }
    }

    /// <summary>
    /// Slows time to 0.001 over 0.65 s, waits, turns input on, then ramps back to 1 over about 3
    /// real seconds. WaitForSeconds counts scaled time, so the default 2 gives 0.002 scaled
    /// seconds, about 2 real seconds at scale 0.001.
    /// </summary>
    public IEnumerator WaitBeforWipeInfoMethod(float wait = 2f)
    {
        yield return StartCoroutine(LerpTimescale(0.001f, 0.65f));
        yield return new WaitForSeconds(wait * 0.001f);
        isInputEnabled = true;
        float duration = 3f;
        float t = 0f;
        float from = Time.timeScale;
        float to = 1f;
        while (t < duration)
        {
            Time.timeScale = Mathf.Lerp(from, to, t / duration);
            Time.fixedDeltaTime = this.fixedDeltaTime * Time.timeScale;
            yield return 0;
            t += Time.deltaTime * (1f / Time.timeScale);
        }
        UpdateInputHold();
        Time.timeScale = to;
        Time.fixedDeltaTime = this.fixedDeltaTime * Time.timeScale;
        yield break;
    }

    /// <summary>
    /// Turns input on, then waits until the game manager reports a direction change, the goal
    /// direction already equals the valid one, or the valid direction is -1. It runs synchronously
    /// up to its first yield, so if any of these already holds it finishes inside StartCoroutine.
    /// </summary>
    public IEnumerator WaitForSwipe()
    {
        isInputEnabled = true;
        while (!CGame.gameManager.GetDirectionChanged() && (CGame.gameManager.GetHeliGoalDirection() != CGame.gameManager.GetValidDirection() && CGame.gameManager.GetValidDirection() != -1))
        {
            yield return 0;
        }
        UpdateInputHold();
        yield break;
    }

    /// <summary>
    /// Short scaled wait, then turns input on and ramps time back to 1 over about one real second,
    /// scaling the physics step with it.
    /// </summary>
    public IEnumerator WaitBeforPickupMethod()
    {
        yield return new WaitForSeconds(0.002f);
        isInputEnabled = true;
        float duration = 1f;
        float t = 0f;
        float from = Time.timeScale;
        float to = 1f;
        while (t < duration)
        {
            Time.timeScale = Mathf.Lerp(from, to, t / duration);
            Time.fixedDeltaTime = this.fixedDeltaTime * Time.timeScale;
            yield return 0;
            t += Time.deltaTime * (1f / Time.timeScale);
        }
        UpdateInputHold();
        Time.timeScale = to;
        Time.fixedDeltaTime = this.fixedDeltaTime * Time.timeScale;
        yield break;
    }

    /// <summary>
    /// PickUp handler. After restoreTimer's two real seconds, time is set back to normal. When
    /// saved soldiers plus those on board reach 4, it shows the drop-off hint, moves to RotateInfo2
    /// and widens the soldier trigger. The highlight follows the first friendly radar icon each
    /// frame, so highLight must already be set.
    /// </summary>
    private void PickUpMethod()
    {
        isInputEnabled = true;
        UpdateInputHold();
        restoreTimer -= Time.unscaledDeltaTime;
        if (restoreTimer < 0f)
        {
            SetGoalTimeScale(1f, 1f);
        }
        // Example: 1 saved and 3 on board gives 4 and ends the step; 2 saved and 1 on board keeps
        // waiting.
        if (CGame.gameManager.saved + CGame.gameManager.helicopter.NumberOfSoldiersAndCargoCarried() == 4)
        {
            if (!CGame.popupLayer.HasPauseGUI())
            {
                CGame.popupLayer.ShowTutorialGUI(string.Empty, Localization.Localize("TUTORIAL_desc_11_b"), -1, -1);
            }
            this.SetState(Tutorial.eTutorialState.RotateInfo2);
            this.soldierTrigger.radius = 15f;
        }
        highLight.transform.position = CGame.gameManager.hud.radar.GetFirstHighlighted(eRelation.eR_Friendly).transform.position;
    }

    /// <summary>
    /// Rescue handler: keeps input on and the hold flags current while in Rescue.
    /// </summary>
    private void RescueMethod()
    {
        isInputEnabled = true;
        UpdateInputHold();
        if (CGame.gameManager.helicopter.altitude > 3f)
        {
        }
    }

    /// <summary>
    /// RotateRight handler. directionChanged latches the first reported change; then the popup
    /// switches to the next hint and RotateInfo starts with counter at 6.
    /// </summary>
    private void TurnAroundMethodRight()
    {
        isInputEnabled = true;
        UpdateInputHold();
        if (!this.directionChanged)
        {
            this.directionChanged = CGame.gameManager.GetDirectionChanged();
        }
        if (this.directionChanged)
        {
            CGame.popupLayer.CloseTutorialGUI();
            if (!CGame.popupLayer.HasPauseGUI())
            {
                CGame.popupLayer.ShowTutorialGUI(string.Empty, Localization.Localize("TUTORIAL_desc_11_c"), -1, -1);
            }
            this.SetState(Tutorial.eTutorialState.RotateInfo);
            this.counter = 6f;
        }
    }

    /// <summary>
    /// RotateLeft handler. A reported direction change sets lookingInDirection, restores time and
    /// closes the popup. wait_for_turn then counts down in scaled time, and at 0 the state moves to
    /// GoLeft. These handlers never clear lookingInDirection, and LookInDirection and
    /// LookInDirection2 act only while it is true.
    /// </summary>
    private void TurnAroundMethodLeft()
    {
        isInputEnabled = true;
        UpdateInputHold();
        counter -= Time.unscaledDeltaTime;
        if (CGame.gameManager.GetDirectionChanged())
        {
            lookingInDirection = true;
            SetGoalTimeScale(1f, 1f);
            CGame.popupLayer.CloseTutorialGUI();
        }
        if (lookingInDirection)
        {
            if (this.wait_for_turn <= 0f)
            {
                SetState(Tutorial.eTutorialState.GoLeft);
                counter = 4f;
                if (!CGame.popupLayer.HasPauseGUI())
                {
                    CGame.popupLayer.ShowTutorialGUI(Localization.Localize("TUTORIAL_title_6"), Localization.Localize("TUTORIAL_desc_6"), 1, 0);
                }
            }
            this.wait_for_turn -= Time.deltaTime;
        }
    }

    /// <summary>
    /// RotateUp handler. It spins the indicator about its line of sight away from the helicopter by
    /// turning the up vector at 2 radians per scaled second, one turn about every 3.14 s. The first
    /// direction change hides the swipe-up image and restores time. Once turnupTutorialObject is
    /// killed, it starts RotateDown.
    /// </summary>
    private void TurnAroundMethodUp()
    {
        UP.x = Mathf.Sin(degrees);
        UP.y = Mathf.Cos(degrees);
        degrees += Time.deltaTime * 2f;
        targetIndicator.transform.rotation = Quaternion.LookRotation((targetIndicator.transform.position - CGame.gameManager.helicopter.transform.position).normalized, UP.normalized);
        isInputEnabled = true;
        UpdateInputHold();
        counter -= Time.unscaledDeltaTime;
        if (!upDirectionOK)
        {
            upDirectionOK = CGame.gameManager.GetDirectionChanged();
            if (upDirectionOK)
            {
                CGame.popupLayer.tutorialGUI.SwipeupImage.SetActive(false);
                SetGoalTimeScale(1f, 1f);
            }
        }

        if (upDirectionOK)
        {
            if (turnupTutorialObject.IsKilled())
            {
                lookingInDirection = true;
                // Valid direction -1 makes WaitForSwipe finish at once and turn input on;
                // SetState(RotateDown) then sets direction 2.
                CGame.gameManager.SetValidDirection(-1f);
                lookingInDirection = true;
                base.StartCoroutine(this.WaitForSwipe());
                if (!CGame.popupLayer.HasPauseGUI())
                {
                    CGame.popupLayer.ShowTutorialGUI(Localization.Localize("TUTORIAL_title_10"), Localization.Localize("TUTORIAL_desc_10_d"), 0, -4);
                }
                SetState(Tutorial.eTutorialState.RotateDown);
            }
        }
    }

    /// <summary>
    /// RotateDown handler. After the first direction change, it frees the direction, restores time,
    /// highlights enemies on the radar, activates the child named enemies and stores the one
    /// nearest in x as closest for ShowEnemy.
    /// </summary>
    private void TurnAroundMethodDown()
    {
        isInputEnabled = true;
        UpdateInputHold();
        counter -= Time.unscaledDeltaTime;
        if (!downDirectionOK)
        {
            downDirectionOK = CGame.gameManager.GetDirectionChanged();
        }
        if (downDirectionOK)
        {
            lookingInDirection = true;
            SetGoalTimeScale(1f, 1f);
            CGame.gameManager.SetValidDirection(-1f);
            if (!CGame.popupLayer.HasPauseGUI())
            {
                CGame.popupLayer.ShowTutorialGUI(Localization.Localize("TUTORIAL_title_12"), Localization.Localize("TUTORIAL_desc_12"), -1, -1);
            }
            this.SetState(Tutorial.eTutorialState.Destroy);
            counter = 4f;
            CGame.gameManager.hud.radar.HighlightEnemies();
            CGame.gameManager.hud.radar.radarMode = eRadarMode.eRM_ShowTargets;
            Transform enemiesTransform = this.gameObject.transform.Find("enemies");
            enemiesTransform.gameObject.SetActive(true);
            // Only enemies within 10000 units in x can be picked; with none, closest keeps its
            // previous value. Example: with the helicopter at x 0 and children at 40 and -25, the
            // one at -25 is picked.
            float closestDistance = 10000;
            for (int i = 0; i < enemiesTransform.childCount; i++)
            {
                float dist = Mathf.Abs(enemiesTransform.GetChild(i).transform.position.x - CGame.gameManager.helicopter.transform.position.x);
                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closest = enemiesTransform.GetChild(i).transform;
                }
            }
        }
    }

    /// <summary>
    /// RotateInfo handler. Once lookingInDirection is set, reaching tutorialSafeZone moves to
    /// LeftHUD, and the highlight keeps following the safe zone's radar icon.
    /// </summary>
    private void LookInDirection()
    {
        isInputEnabled = true;
        UpdateInputHold();
        if (lookingInDirection)
        {
            counter -= Time.deltaTime;
            if (CGame.gameManager.GetCurrentSafeZone() == this.tutorialSafeZone)
            {
                SetState(Tutorial.eTutorialState.LeftHUD);
                CGame.popupLayer.CloseTutorialGUI();
            }
            highLight.transform.position = this.closest.position;
        }
    }

    private void LookInDirection2()
    {
        // Input is off while inside the base zone; the branch below turns it back on once nothing
        // is carried.
        isInputEnabled = !CGame.gameManager.isInBaseZone;
        UpdateInputHold();
        if (lookingInDirection)
        {
            counter -= Time.deltaTime;
            // Nothing on board means the soldiers were dropped. Destroy then starts the same way
            // RotateDown starts it, and the highlight is hidden.
            if (CGame.gameManager.helicopter.NumberOfSoldiersAndCargoCarried()==0)
            {
                isInputEnabled = true;
                if (!CGame.popupLayer.HasPauseGUI())
                {
                    CGame.popupLayer.ShowTutorialGUI(Localization.Localize("TUTORIAL_title_12"), Localization.Localize("TUTORIAL_desc_12"), -1, -1);
                }
                this.SetState(Tutorial.eTutorialState.Destroy);
                counter = 4f;
                CGame.gameManager.hud.radar.HighlightEnemies();
                CGame.gameManager.hud.radar.radarMode = eRadarMode.eRM_ShowTargets;
                Transform enemiesTransform = this.gameObject.transform.Find("enemies");
                enemiesTransform.gameObject.SetActive(true);
                float closestDistance = 10000;
                for (int i = 0; i < enemiesTransform.childCount; i++)
                {
                    float dist = Mathf.Abs(enemiesTransform.GetChild(i).transform.position.x - CGame.gameManager.helicopter.transform.position.x);
                    if (dist < closestDistance)
                    {
                        closestDistance = dist;
                        closest = enemiesTransform.GetChild(i).transform;
                    }
                }
                if (highLight)
                {
                    highLight.SetActive(false);
                }
            }
            highLight.transform.position = this.closest.position;
        }
    }

    /// <summary>
    /// Called each Destroy frame to introduce at most two enemies. When closest has a radar icon
    /// and is within 30 units in x, it shows a tap prompt (12_b first, then 12_c), outlines the
    /// icon and freezes time. After the one-second lockout the first tap is swallowed by
    /// wait_touch; the second moves closest to the first wanted enemy and restores time.
    /// </summary>
    private void ShowEnemy()
    {
        // Looked up before the show_step check, so it stays current even after both introductions.
        closestRadarObject = CGame.gameManager.radar.GetRadarObject(closest);
        if (this.show_step > 1)
        {
            return;
        }

        if (closest && Mathf.Abs(closest.position.x - CGame.gameManager.helicopter.transform.position.x) < 30f)
        {
            if (closestRadarObject)
            {
                if (!this.show)
                {
                    CGame.popupLayer.tutorialGUI.TapToContinue.SetActive(true);
                    CGame.popupLayer.tutorialGUI.Description.text = this.show_step == 0 ? Localization.Localize("TUTORIAL_desc_12_b") : Localization.Localize("TUTORIAL_desc_12_c");
                    wait_touch = 1;
                    CGame.popupLayer.tutorialGUI.Title.gameObject.SetActive(false);
                    if ((highLight != null) && (highLight != CGame.popupLayer.tutorialGUI.border))
                    {
                        highLight.SetActive(false);
                    }
                    highLight = CGame.popupLayer.tutorialGUI.border;
                    highLight.transform.localScale = new Vector3(1f, 1f, 1f);
                    if (!highLight.activeInHierarchy)
                    {
                        highLight.SetActive(true);
                    }
                }
                // The one-second tap lockout restarts only on the first frame of a showing.
                if (!show)
                {
                    this.wait_for_touch_time = 1f;
                }
                show = true;
            }
        }
        else
        {
            show = false;
        }

        bool mouseClick = Input.GetMouseButtonUp(0) || Input.GetButtonUp("Fire1");
        // Taps during the lockout are dropped. The timer keeps counting down even while nothing is
        // shown.
        if (this.wait_for_touch_time > 0f)
        {
            mouseClick = false;
        }
        this.wait_for_touch_time -= Time.unscaledDeltaTime;
        if (show && mouseClick)
        {
            // Example: the prompt appears with wait_touch 1. After one second the first tap drops
            // it to 0, and the second hides the prompt and bumps show_step.
            if (this.wait_touch == 0)
            {
                CGame.popupLayer.tutorialGUI.TapToContinue.SetActive(false);
                closest = CGame.gameManager.radar.GetFirstGameObjectByRelation(eRelation.eR_WantedEnemy).transform;
                show = false;
                show_step++;
                wait_for_touch_time = 1f;
                SetGoalTimeScale(1f);
                if (highLight)
                {
                    highLight.SetActive(false);
                }
            }
            else
            {
                wait_touch--;
            }
        }
        else if (show)
        {
            SetGoalTimeScale(0f);
        }
        // Keeps the outline on closest's radar icon every frame. GetRadarObject must return an
        // object for closest here.
        highLight.transform.position = CGame.gameManager.hud.radar.GetRadarObject(closest).transform.position;
    }

    /// <summary>
    /// Destroy handler. It runs ShowEnemy and keeps input on. Once at least 3 enemies are
    /// destroyed, it switches the mission to Soldier mode, shows an empty popup with its
    /// description hidden, and enters EndMission.
    /// </summary>
    private void DestroyEnemies()
    {
        counter -= Time.deltaTime;
        ShowEnemy();
        isInputEnabled = true;
        UpdateInputHold();
        if (CGame.gameManager.destroyedEnemies >= 3)
        {
            CGame.gameManager.mission.Mode = Mission.eMissionMode.Soldier;
            if (!CGame.popupLayer.HasPauseGUI())
            {
                CGame.popupLayer.ShowTutorialGUI(string.Empty, string.Empty, -1, -1);
            }
            this.SetState(Tutorial.eTutorialState.EndMission);
            CGame.popupLayer.tutorialGUI.Description.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// EndMission handler. Once 4 soldiers are saved and at least 3 enemies destroyed, it writes
    /// TUTORIAL_PLAYED = 1 to PlayerPrefs; the saved latch limits this to a single write.
    /// </summary>
    private void CompleteTutorial()
    {
        isInputEnabled = true;
        UpdateInputHold();
        if (CGame.gameManager.saved == 4 && CGame.gameManager.destroyedEnemies >= 3)
        {
            if (!this.saved)
            {
                PlayerPrefs.SetInt("TUTORIAL_PLAYED", 1);
            }
            this.saved = true;
        }
    }

    /// <summary>
    /// Returns Under on every call.
    /// </summary>
    private Tutorial.eDirection WhereAreSoldiers()
    {
        return Tutorial.eDirection.Under;
    }

    /// <summary>
    /// Consumes one pending tap from touch_down for each release of mouse button 0 or Fire1 and
    /// clamps the count at 0. This class only ever decreases touch_timer, so every tap counts after
    /// the first frame.
    /// </summary>
    private void ToucheCount()
    {
        touch_timer -= Time.deltaTime;
        if (touch_timer < 0f)
        {
            touch_down = touch_down - ((Input.GetMouseButtonUp(0) || Input.GetButtonUp("Fire1")) ? 1 : 0);
        }
        if (touch_down < 0)
        {
            touch_down = 0;
        }
    }
}
