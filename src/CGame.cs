/*
 * Sets up each scene. Awake picks a graphics quality tier from the GPU name (only once, remembered
 * in PlayerPrefs), sets render and frame-rate globals, exposes itself and the shared layers and
 * managers through static fields, and initialises the scene's GameManager if there is one. Start
 * loads the user once. It then branches on the scene build index: the menu, the tutorial, or the
 * mission start screen. ChangeApplicationLevel changes scenes by showing a loading popup and
 * loading after a short unscaled delay. Update nags Android players who have no gamepad, and the
 * rest handles focus loss, multitouch, menu music and purchase callbacks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using FMOD.Studio;

public class CGame : MonoBehaviour
{

    public Soldier soldierPrefab;

    public const int LEVELCOUNT = 41;

#region STATIC MEMBERS

    /// <summary>
    /// Set to this component in Awake, so each newly loaded scene's CGame replaces the previous
    /// one.
    /// </summary>
    public static CGame Instance;

    //used globally
    public static PopupLayer popupLayer; 
    public static MenuLayer menuLayer;
    public static GameManager gameManager;                                                                                                                                                                                                                                                                                                
    public static CameraManager cameraManager;

    [Space(8)]
    public static int width = Screen.width;
    public static int height = Screen.height;

    public static string VERSION = "1.0";

    public static bool IsFree = true;

    public static GameObject vr_guicam = null;
    public static GameObject vr_hudcam = null;

#endregion

    public bool IsTutorial;

    /// <summary>Prefab for popup layer</summary>
    public PopupLayer p_PopupLayer;
    public MenuLayer p_MenuLayer;
    public eLayerType layerType = eLayerType.Game;    
    public TimeManager p_timeManager;

    public float MissionRewardMultiplier = 0.25f;

    private GUILayer LastGUI;

    private static Transform _mainCamera;
    /// <summary>
    /// Caches the main camera's transform lazily. If that camera is destroyed, for example by a
    /// scene load, Unity's overloaded null check makes the next read fetch Camera.main again.
    /// </summary>
    public static Transform mainCamera
    {
        get
        {
            if (_mainCamera == null) 
                _mainCamera = Camera.main.transform;

            return _mainCamera;
        }
    }


    //used locally - avoid exceptions if assigned by inspector :)
    public Material[] materialQueue;

    [NonSerialized]
    public FMOD.Studio.EventInstance audio_menumusic;

    public FMOD.Studio.ParameterInstance audio_menumusic_end;


    #region App Settings

    /// <summary>
    /// The values are used as scene build indices in both directions: cast to int for LoadScene and
    /// cast back from buildIndex in Start. menu is 0, tutorial is 1, mission1 is 2 and so on up to
    /// mission40 at 41, so scene order in the build must match.
    /// </summary>
    public enum eApplicationLevel
    {
        menu = 0,
        tutorial = 1,
        mission1,
        mission2,
        mission3,
        mission4,
        mission5,
        mission6,
        mission7,
        mission8,
        mission9,
        mission10,
        mission11,
        mission12,
        mission13,
        mission14,
        mission15,
        mission16,
        mission17,
        mission18,
        mission19,
        mission20,
        mission21,
        mission22,
        mission23,
        mission24,
        mission25,
        mission26,
        mission27,
        mission28,
        mission29,
        mission30,
        mission31,
        mission32,
        mission33,
        mission34,
        mission35,
        mission36,
        mission37,
        mission38,
        mission39,
        mission40,

        missionDEBUG
    }

    #endregion

    /// <summary>
    /// Runs the full GPU detection again on every call instead of reading User.Quality, so it
    /// reflects the hardware, not the player's saved choice.
    /// </summary>
    public static bool IsSlowDevice() {
        if (CalculateQualityLevelAdroid() == eQuality.low) {
            return true;
        }

         return false;
    }


    private static bool debug_isMainMenuEnabled = true;

    public Tutorial p_Tutorial;

    /// <summary>
    /// Classifies the GPU by substrings of the lowercased device name. Adreno, PowerVR and Mali are
    /// checked in that order, and any other name falls through to low.
    /// </summary>
    private static eQuality CalculateQualityLevelAdroid() {
        string renderingDeviceName = SystemInfo.graphicsDeviceName.ToLower();

        Debug.Log("Graphics device detected: " + renderingDeviceName);

        if (renderingDeviceName.Contains("adreno")) {
            //Adreno gpu family
            string adrenoVersion = String.Empty;
            for (int i = 0; i < renderingDeviceName.Length; i++) {
                if (Char.IsDigit(renderingDeviceName[i])) {
                    adrenoVersion += renderingDeviceName[i];
                }
            }

            // Every digit anywhere in the name is joined in order. For example, "adreno (tm) 330"
            // gives "330", which is below 418, so the result is mid, while 540 passes both checks
            // and depends on screen width.
            int version = int.Parse(adrenoVersion);

            //320 - nexus 7, android 4.4, low end
            if (version < 320) {
                return eQuality.low;
            }

            //418 - nexus 9, android 5.1, low end
            //505, 510 - nexus 6p, android 7, low end
            if (version < 418 || version == 505 || version == 510) {
                return eQuality.mid;
            }

            // if Mobile device and has huge Hi-DPI display with gpu that can probably handle it
            if (Screen.width > 1920) {
                // A screen wider than 1920 pixels caps an otherwise high-tier Adreno at mid.
                return eQuality.mid;
            } else {
                return eQuality.high;
            }
        } 
        
        // A PowerVR name containing "rogue" is mid, or high if it also contains "hood". Any other
        // PowerVR name is low.
        if (renderingDeviceName.Contains("powervr")) {
            //Powervr gpu family
            if(renderingDeviceName.Contains("rogue")) {
                if (renderingDeviceName.Contains("hood")) { //ge8320
                    return eQuality.high;
                }
                return eQuality.mid;
            }

            //series5, series5XT
            return eQuality.low;        
        } 
        
        // Mali names are checked for the high-tier models first, then the mid-tier list. A name
        // that matches neither is low.
        if (renderingDeviceName.Contains("mali")) {                
            if (renderingDeviceName.Contains("t760") 
                || renderingDeviceName.Contains("t860")
                || renderingDeviceName.Contains("t880")
                || renderingDeviceName.Contains("g71")) {
                return eQuality.high;
            }

            if (renderingDeviceName.Contains("t604") 
                || renderingDeviceName.Contains("t658") 
                || renderingDeviceName.Contains("t622") 
                || renderingDeviceName.Contains("t624") 
                || renderingDeviceName.Contains("t628") 
                || renderingDeviceName.Contains("t678") 
                || renderingDeviceName.Contains("t720")) {
                return eQuality.mid;
            }

            //rest
            return eQuality.low;
        }

        return eQuality.low;
    }

    /// <summary>
    /// The detected tier overwrites User.Quality. Awake calls this only while the
    /// QUALITY_AUTODETECTED flag is unset, so a player's later choice is not replaced.
    /// </summary>
    public static void AutodetectQuality() {
        User.Quality = eQuality.high;

        eQuality quality = CalculateQualityLevelAdroid();

        User.Quality = quality;
    }

#region HardwareFix

    private float lightIntensity;
    /// <summary>
    /// The setter pushes the value to the global shader float before storing it. LightIntensityInit
    /// must have cached the property id first.
    /// </summary>
    public float LightIntensity {
        get {
            return lightIntensity;
        }
        set {
            Shader.SetGlobalFloat(propLightIntensity, value);
            lightIntensity = value;
        }
    }

    private int propLightIntensity;
    /// <summary>
    /// Caches the id for the _LightmapInt shader global and resets it to 1, so every scene starts
    /// at full lightmap intensity.
    /// </summary>
    private void LightIntensityInit() {
        lightIntensity = 1.0f;
        propLightIntensity = Shader.PropertyToID("_LightmapInt");
        Shader.SetGlobalFloat(propLightIntensity, lightIntensity);
    }

#endregion

    void Awake()
    {
        LightIntensityInit();

        // The flag makes detection happen on first launch only; later launches just apply the
        // stored User.Quality.
        if (PlayerPrefs.GetInt("QUALITY_AUTODETECTED", 0) == 0) {
            AutodetectQuality();
            PlayerPrefs.SetInt("QUALITY_AUTODETECTED", 1);
        }

        UpdateQualitySettings();

        if (IsSlowDevice()) {
            // Slow devices are limited to shaders with LOD 200 or below, while other devices allow
            // every LOD.
            Shader.globalMaximumLOD = 200;
        } else {
            Shader.globalMaximumLOD = Int32.MaxValue;
        }

        int idx = 0;
        // Non-null materials get consecutive render queues from 3000, in array order, and null
        // slots don't use up a number. For example, [A, null, B] gives A 3000 and B 3001.
        foreach (Material item in materialQueue) {
            if (item) {
                item.renderQueue = 3000 + idx;
                idx++;
            }
        }

        if (User.Version != VERSION) {
            User.Version = VERSION;
        }

        Application.targetFrameRate = 60;

        Instance = this;
        IsMultiTouchEnabled = false;

        // Only build index 1 counts as the tutorial. DelayMapLoad later reads this flag to shorten
        // its wait.
        IsTutorial = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == (int)eApplicationLevel.tutorial;

        InitLayers();

        Storage storage = GameObject.Find("Storage").GetComponent<Storage>();
        storage.Awaken();

        // Only scenes with a root GameManager object get multitouch and manager references. In
        // other scenes the static gameManager and cameraManager keep their previous values.
        GameObject gameManagerGameObject = GameObject.Find("/GameManager");
        if (gameManagerGameObject != null) {
            IsMultiTouchEnabled = true;
            gameManager = gameManagerGameObject.GetComponent<GameManager>();
            cameraManager = gameManagerGameObject.GetComponent<CameraManager>();
            if (gameManager != null) {
                gameManager.Init();
            }
        }
        ControlManager.ControlManagerUpdateInput = false;

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Called from both Awake and Start, because Start may load a different User.Quality.
    /// </summary>
    public void UpdateQualitySettings() {
        switch (User.Quality) {
            case eQuality.high:
                // High quality runs physics at 100 steps per second, and every other tier at 50.
                Time.fixedDeltaTime = 0.01f;
                break;
            default:
                Time.fixedDeltaTime = 0.02f;
                break;
        }

        // The eQuality numeric value is used directly as the Unity quality level index, so the
        // enum order must match the project's quality list.
        QualitySettings.SetQualityLevel((int)User.Quality);
        // Calls PostEffect.Start on the main camera again so it picks up the new quality level.
        // This throws if that camera has no PostEffect.
        CGame.mainCamera.gameObject.GetComponent<PostEffect>().Start();
    }

    private static bool screenSet = false;
    /// <summary>
    /// Runs at most once per application run because of the static flag. A 2560×1440 screen, for
    /// example, becomes 1920×1080 fullscreen.
    /// </summary>
    private void ScreenSetter() {
        if (screenSet) {
            return;
        }
        screenSet = true;

        if (Screen.width > 1920) {
            Screen.SetResolution((int)(Screen.width * 0.75f), (int)(Screen.height * 0.75f), true);
        }
    }

    // Use this for initialization
    void Start()
    {
        // Loading happens only while User.started is false, and it is set true below. If the
        // notification prompt qualifies, it wins over the rate prompt.
        if (!User.started)
        {
            User.Load(false);
            UpdateQualitySettings();
            if (LocalNotification.notifasktimes == 3 && User.askedForNotification)
            {
                popupLayer.ShowNotificationGUI();
            }
            else if (User.rateasktimes == 5 && User.askForRate)
            {
                popupLayer.ShowRateGUI (string.Empty);
            }
            User.started = true;

            if (PluginManager.iap != null)
            {
                PluginManager.iap.RestorePurchase();	
            }
        }

        if (TimeManager.Instance == null) {
            Instantiate(p_timeManager);
        }

        switch ((CGame.eApplicationLevel)UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex)
        {
            case (eApplicationLevel.menu):
                // The menu scene runs at a tenth of normal speed. Other scenes reset the scale to
                // 1.
                Time.timeScale = 0.1f;

                if (User.ShowMissionSelect == false)
                {
                    menuLayer.ShowMainMenuGUI();
                }
                else
                {
                    menuLayer.ShowSelectMissionGUI();
                }
                // The flag is cleared after use, so the mission list is shown only on the next
                // menu load that requests it.
                User.ShowMissionSelect = false;
                InitMenuMusic();
                break;

            case eApplicationLevel.tutorial:
                Time.timeScale = 1.0f;

                gameManager.ShowHud(true);
                gameManager.hud.CollectAmmoTypes();

                gameManager.ChangeState(GameManager.eState.inprogress);
                gameManager.StartGame();
                break;

            default:
                Time.timeScale = 1.0f;

                menuLayer.ShowStartGameGUI();
                break;
        }

        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Menu") {
            RandomHeli();
        }
    }

    HelicopterMenu helicopter;

    /// <summary>
    /// Replaces the menu scene's placeholder helicopter with a random one the player owns, or a
    /// Hind or Moonpod. Those two are accepted whether owned or not.
    /// </summary>
    private void RandomHeli() {
        GameObject oldHeli = GameObject.Find("Helicopter_MLT_01_Hind");

        if (oldHeli != null) {
            Destroy(oldHeli);
        }
        
        HelicopterInfo.eType randomType = HelicopterInfo.eType.None;
        
        while (true) {
            // The int overload of Random.Range excludes its upper bound, so values run from 1 to
            // HelicopterCount minus 1, and None (taken to be 0) is never drawn. The loop only ends
            // once a pick passes the check below.
            int randomNum = UnityEngine.Random.Range(1, (int)HelicopterInfo.eType.HelicopterCount);
            randomType = (HelicopterInfo.eType)randomNum;

            if (User.isHelicopterOwned(randomType) || randomType == HelicopterInfo.eType.Hind || randomType == HelicopterInfo.eType.Moonpod) {
                break;
            }
        }

        helicopter = Instantiate(Storage.Instance.GetHelicopterMenuPrefab(randomType), new Vector3(-2.11f, 1.94f, -8.36f), new Quaternion(0.0f, -0.2f, 0.2f, 1.0f));
    }

    public static void CreateVRGUICamera() {
    }

    /// <summary>
    /// Input buttons are reset even when no IAP plugin exists. Only the handler unsubscription
    /// depends on it.
    /// </summary>
    void OnDestroy() {
        ControlManager.ControlManagerUpdateInput = false;
        ControlManager.ResetButtons();

        if (PluginManager.iap == null) {
          return;
        }

        PluginManager.iap.OnPurchaseSuccess-= OnIAPPurchasedGeneral;
        PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelledGeneral;
        PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailedGeneral;
        PluginManager.iap.OnProductsSet -= OnIAPProductsSet;
    }

    void OnApplicationFocus(bool hasFocus)
    {

        // The parameter is true when focus is gained, so pausing and saving happen when focus is
        // lost.
        if (hasFocus == false && User.watchingvideo == false)
        {
        // The pause popup appears only during an in-progress, non-tutorial mission that isn't
        // already paused. The save below happens on every focus loss unless a video is playing.
        if (gameManager != null && gameManager.State == GameManager.eState.inprogress && gameManager.mission.AppLevel != CGame.eApplicationLevel.tutorial && popupLayer.HasPauseGUI() == false)
        {
        Time.timeScale = 0;
        popupLayer.ShowPauseGUI();
        }
        User.Save(true);
        }
    }

    /// <summary>
    /// Seconds, in unscaled time, before checking for a gamepad. The value -1 stops both the
    /// countdown and the check until the alert is dismissed.
    /// </summary>
    float ControllerDetectTimeout = 3f;

    void LateUpdate()
    {
        ControlManager.UpdateInput();
    }

    /// <summary>
    /// Waits until no finger is down, then assigns the property again so its setter can apply the
    /// stored value to Input.multiTouchEnabled.
    /// </summary>
    IEnumerator SetMultitouch() {
        while (Input.touchCount != 0) {
            yield return new WaitForEndOfFrame();
        }
        IsMultiTouchEnabled = IsMultiTouchEnabled;
    }

    void Update() {
        // Unscaled time keeps the countdown running in the menu at a timescale of 0.1 and while
        // paused at 0.
        if (ControllerDetectTimeout > 0f) {
          ControllerDetectTimeout = Mathf.Clamp(ControllerDetectTimeout - Time.unscaledDeltaTime, 0f, 3f);
        }
        if (ControllerDetectTimeout == 0f && !ControlManager.IsControllerConnected)
        {
	    PlatformTypes? platformType = PlatformChecker.PlatformType;
            // This compares the nullable platform safely: a null PlatformType never matches
            // Android.
            if ((platformType.GetValueOrDefault() == PlatformTypes.ANDROID && platformType.HasValue)) {
                EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClickedEvent;

                string joystickNames = string.Empty;
                string[] toPrint = Input.GetJoystickNames();
                foreach (string name in toPrint)
                {
                    joystickNames = joystickNames + "- '" + name + "' \n"; 
                }
                EtceteraAndroid.showAlert("Gamepad Not Connected", "This game requires a Gamepad. Please connect your gamepad.", "Ok");
              
                // Prevents the alert from firing again every frame. alertButtonClickedEvent
                // restores the timeout when the player answers.
                ControllerDetectTimeout = -1f;
            }
        }
    }

    /// <summary>
    /// Restarts the 3-second countdown so the gamepad check repeats after each dismissal. It also
    /// unsubscribes itself, so the next alert doesn't add a duplicate handler.
    /// </summary>
    public void alertButtonClickedEvent(string str)
    {
        ControllerDetectTimeout = 3f;
        EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClickedEvent;
    }

#region Layer Stuff

    /// <summary>
    /// Both layers are created fresh per scene and stored in the static fields. The popup layer is
    /// only initialised when layerType is Game.
    /// </summary>
    void InitLayers()
    {
        //instantiate popups layer
        popupLayer = Instantiate(p_PopupLayer);
        popupLayer.transform.localPosition = new Vector3(0f, 0f, 1f);

        if (layerType == eLayerType.Game) {
            popupLayer.Init();
        }

        menuLayer = Instantiate (p_MenuLayer);
        menuLayer.transform.localPosition = new Vector3 (0f, 0f, 1f);
    }
#endregion

    /// <summary>
    /// The screen stays awake in every scene except the menu. The loading popup is shown before the
    /// delayed load, so it stays visible during the wait.
    /// </summary>
    public void ChangeApplicationLevel(eApplicationLevel level)
    {
        if (level != eApplicationLevel.menu) {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        } else {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
        popupLayer.ShowLoadingGUI();
        StartCoroutine(DelayMapLoad(level));
    }

    /// <summary>
    /// Stops the game music and then waits in unscaled time, because the timescale may be 0 or 0.1.
    /// After that it loads the scene whose build index equals the enum value.
    /// </summary>
    IEnumerator DelayMapLoad(eApplicationLevel level)
    {
        if (gameManager != null) {
            gameManager.DestroyMusic();
        }

        ControlManager.sleep = 1.0f;
        float t = 0.1f;

        // In the tutorial, t becomes 0.0001, so one frame's unscaled delta takes it below zero and
        // the load happens after a single frame. Otherwise it is about 0.1 seconds, roughly six
        // frames at 60 fps.
        if (IsTutorial) {
            t /= 1000.0f;
        }

        while (t > 0.0f)
        {
            t -= Time.unscaledDeltaTime;
            yield return null;
        }

        UnityEngine.SceneManagement.SceneManager.LoadScene((int)level);

        if (level == eApplicationLevel.menu)
        {
            ControlManager.ResetButtons();
            ControlManager.sleep = 1.0f;
        }
        StopCoroutine(DelayMapLoad(level));
    }


    /// <summary>
    /// Counts medals over every mission. A Gold medal adds to both counters and a Silver only to
    /// the second, so the second counts gold-or-silver missions.
    /// </summary>
    public void CheckMissionsForGameCenter()
    {
        if (User.ActLevel >= LEVELCOUNT)
        {
        }
        float goldCount = 0f;
        float goldOrSilverCount = 0f;
        foreach (Mission item in GameSettings.Missions)
        {
            Mission.eMedal medal= User.GetMedal(item.Level);
            if (medal == Mission.eMedal.Gold)
            {
                goldCount += 1f;
            }
            if (medal == Mission.eMedal.Gold || medal == Mission.eMedal.Silver)
            {
                goldOrSilverCount += 1f;
            }
        }
        if (PluginManager.social != null)
        {
        }
    }

#region Multitouch

    /// <summary>
    /// The setter always stores the value but only applies it to Input.multiTouchEnabled when no
    /// touch is active. A change made mid-touch takes effect only when something assigns the
    /// property again, as SetMultitouch does.
    /// </summary>
    public static bool IsMultiTouchEnabled {
        get {
            return _isMultiTouchEnabled;
        }
        set {
            _isMultiTouchEnabled = value;
            if (Input.touchCount == 0) {
                Input.multiTouchEnabled = value;
            }
        }
    }
    private static bool _isMultiTouchEnabled = false;

#endregion

    /// <summary>
    /// Any previous instance is released first, so calling this again never leaves two menu tracks
    /// playing. The End parameter handle is kept so the track can be steered toward its ending.
    /// </summary>
    public void InitMenuMusic() {
        DestroyMenuMusic();
        audio_menumusic = SoundManager.Instance.GetEvent(SoundManager.eSoundType.Music_Menu_2);
        if (audio_menumusic != null) {
            audio_menumusic.start();
            audio_menumusic.getParameter("End", out audio_menumusic_end);
        }
    }

    /// <summary>
    /// Both fields are nulled after release, which makes repeated calls, such as one from OnDisable
    /// after an explicit one, do nothing.
    /// </summary>
    public void DestroyMenuMusic() {
        if (audio_menumusic != null) {
            audio_menumusic.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            audio_menumusic.release();
            audio_menumusic = null;
            audio_menumusic_end = null;
        }
    }

    void OnDisable() {
        DestroyMenuMusic();
    }

#region GLOBAL I_A_P handling

    /// <summary>
    /// Only closes the loading popup and shows a localized success message. The failure and cancel
    /// handlers below just close the popup.
    /// </summary>
    public void OnIAPPurchasedGeneral(eIAP iapId) {
        bool result = true;

        popupLayer.ClosePurchaseLoadingGUI();

        if (result) {
            popupLayer.ShowInfoPopupGUI(Localization.Localize("GENERAL_purchase_success"));
        }
    }

    public void OnPurchaseFailedGeneral(eIAP iapId, string message) {
        popupLayer.ClosePurchaseLoadingGUI();
    }

    public void OnPurchaseCancelledGeneral(eIAP iapId) {
        popupLayer.ClosePurchaseLoadingGUI();
    }

    private void OnIAPProductsSet() {

    }

#endregion

}
