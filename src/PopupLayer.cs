/*
 * Manages the game's popup screens, all parented under this object, where a non-null field means
 * that popup is currently up. Most popups are instantiated fresh from their p_ prefab field on
 * Show and destroyed on Close. The checkpoint, mission failed, mission completed and offer popups
 * are instead created once by Init, kept inactive, and switched on and off, so Init has to run
 * before their Show methods. Several Close methods hand control back to the menu and HUD through
 * ShowMenuGUIs. They also call CloseWaitGUI, which removes the wait popup one second later instead
 * of at once.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PopupLayer : MonoBehaviour
{
    private List< unlockinfo > unlockInfos = new List<unlockinfo>();
    struct unlockinfo
    {
        public string t;
        public HelicopterInfo h;
		public WeaponInfo w;
    } 

    public MissionCompletedGUI p_MissionCompletedGUI;
    public MissionFailedGUI p_MissionFailedGUI;
    public PauseGUI p_PauseGUI;
    public OptionsGUI p_OptionsGUI;
    public CreditsGUI p_CreditsGUI;
    public LoadingGUI p_LoadingGUI;
    public CongratPopupGUI p_CongratPopupGUI;
    public PurchaseLoadingGUI p_PurchaseLoadingGUI;
    public InfoPopupGUI p_InfoPopupGUI;
    public TutorialGUI p_TutorialGUI;
    public TutorialSuccessGUI p_TutorialSuccessGUI;
    public ControlHintGUI p_ControlHintGUI; 
    public CheckpointGUI p_CheckpointGUI;
	public MissionDetailsGUI p_MissionDetailsGUI;
	public ShopPopupGUI p_ShopPopupGUI;    
	public DialogGUI p_dialogGUI;
    public OutOfFuelGUI p_OutOfFuelGUI;
    public WaitGUI p_WaitGUI;

    public IngameOfferGUI p_OfferGUI;
    /// <summary>
    /// Copy created once in Init; offerGUI points at it only while the offer popup is shown.
    /// </summary>
    private IngameOfferGUI offerGUIInstance;
    [HideInInspector]
    public DialogGUI NotificationGUI;
    [HideInInspector]
    public DialogGUI RateGUI;

    public DialogGUI dialogGUI;
    public OutOfFuelGUI outOfFuelGUI;
    ShopPopupGUI shopPopupGUI;
	MissionDetailsGUI mssionDetailsGUI;

    public CheckpointGUI checkpointGUI;
    /// <summary>
    /// Copies created in Init and reused; the matching public fields hold them only while shown.
    /// </summary>
    private CheckpointGUI checkpointGUIInstance;
    private MissionCompletedGUI missionCompletedGUIInstance;
    private MissionFailedGUI missionFailedGUIInstance;

    public MissionCompletedGUI missionCompletedGUI;
    public MissionFailedGUI missionFailedGUI;


    public IngameOfferGUI offerGUI;


    PauseGUI pauseGUI;
    OptionsGUI optionsGUI;
    CreditsGUI creditsGUI;
    WaitGUI waitGUI;
    LoadingGUI loadingGUI;
    public CongratPopupGUI congratPopupGUI;
    PurchaseLoadingGUI purchaseLoadingGUI;    
    InfoPopupGUI infoPopupGUI;

    public TutorialGUI tutorialGUI;
    private bool tutorialOpened = false;
    public TutorialSuccessGUI tutorialSuccessGUI;
    ControlHintGUI controlHintGUI;

    public StartGameGUI StartGameGUI;


    /// <summary>
    /// Each call instantiates new copies and overwrites these fields, deactivating each copy right
    /// after parenting it so it stays hidden until its Show method runs.
    /// </summary>
    public void Init()
    {
        checkpointGUIInstance = Instantiate(p_CheckpointGUI);
        checkpointGUIInstance.transform.SetParent(transform);
        checkpointGUIInstance.gameObject.SetActive(false);
        missionFailedGUIInstance = Instantiate(p_MissionFailedGUI);
        missionFailedGUIInstance.transform.SetParent(transform);
        missionFailedGUIInstance.gameObject.SetActive(false);
		offerGUIInstance = Instantiate(p_OfferGUI);
		offerGUIInstance.transform.SetParent(transform);
		offerGUIInstance.gameObject.SetActive(false);
		missionCompletedGUIInstance = Instantiate(p_MissionCompletedGUI);
		missionCompletedGUIInstance.transform.SetParent(transform);
		missionCompletedGUIInstance.gameObject.SetActive(false);
    }

    public void ShowStoreNotAvaliablePopup()
    {
        // Goes through ShowDialogGUI, so it is dropped silently if another dialog is already open;
        // the empty yes callback and null no button leave a single OK button.
        ShowDialogGUI(Localization.Localize("error"), Localization.Localize("Store_not_available"),
           delegate()
           {
           }, null, Localization.Localize("OK"), null);
    }

    /// <summary>
    /// if there is a notification stuff running
    /// </summary>
    public void ShowNotificationGUI()
    {
        // no notification if other pop up is showing
        if (NotificationGUI != null)
            return;
        
        CloseNotificationGUI();

		NotificationGUI = Instantiate(p_dialogGUI);
        NotificationGUI.transform.SetParent(transform);

		NotificationGUI.InitNotificationAsk();
	}

    /// <summary>
    /// close notification GUI
    /// </summary>
    public void CloseNotificationGUI()
    {
        if (NotificationGUI != null)
            Destroy(NotificationGUI.gameObject);
        NotificationGUI = null;
    }

	public void ShowRateGUI(string button = "")
	{	
		// no notification if other pop up is showing
		if(RateGUI!=null)
			return;
		
		CloseRateGUI();
		
		RateGUI = Instantiate(p_dialogGUI);
		RateGUI.transform.SetParent(transform);
		
		RateGUI.InitRateAsk(button);		
	}
	
	public void CloseRateGUI()
	{
		if(RateGUI!=null)
			Destroy(RateGUI.gameObject);
		RateGUI = null;
	}

    /// <summary>
    /// Only one generic dialog exists at a time: while dialogGUI is non-null, a further call is
    /// dropped without queueing, and its callbacks never run.
    /// </summary>
    public void ShowDialogGUI(string title, string description,
        System.Action yescallback, System.Action nocallback, string yesButtonString, string noButtonString, DialogGUI.eDialogType dialogType = DialogGUI.eDialogType.none)
    {
        // no notification if other pop up is showing
        if (dialogGUI != null)
            return;

        CloseDialogGUI();
        dialogGUI = Instantiate(p_dialogGUI);
        dialogGUI.transform.SetParent(transform);

        dialogGUI.Init(title, description, yescallback, nocallback, yesButtonString, noButtonString, dialogType);
    }

    public void CloseDialogGUI()
    {
        if (dialogGUI != null)
            Destroy(dialogGUI.gameObject);
        dialogGUI = null;
    }
	
	/// <summary>
	/// Unlike the dialog, an open out-of-fuel popup is destroyed and replaced rather than kept.
	/// </summary>
	public void ShowOutOfFuelGUI()
	{
		CloseOutOfFuelGUI();
		outOfFuelGUI = Instantiate(p_OutOfFuelGUI);
		outOfFuelGUI.transform.SetParent(transform);
		outOfFuelGUI.Init();
	}
	
	public void CloseOutOfFuelGUI()
	{
		if (outOfFuelGUI != null)
			Destroy(outOfFuelGUI.gameObject);
		outOfFuelGUI = null;
        // Schedules removal of the wait popup one second from now via the closewait coroutine.
        CloseWaitGUI();
	}

    public void ShowShopPopupGUI()
    {
        // At most one shop popup; hiding the HUD, the menu layer and any open checkpoint popup
        // here is undone by CloseShopPopupGUI.
        if (shopPopupGUI)
            return;
		HideMenuGUIs();
        shopPopupGUI = Instantiate(p_ShopPopupGUI);
        shopPopupGUI.transform.SetParent(transform);
        shopPopupGUI.Init();
        if (checkpointGUI != null)
            checkpointGUI.gameObject.SetActive(false);
    }

    public void CloseShopPopupGUI()
    {
		if(shopPopupGUI != null)
			Destroy(shopPopupGUI.gameObject);
		shopPopupGUI = null;
        // Runs while checkpointGUI may still be set, and ShowMenuGUIs then leaves the HUD hidden,
        // so a checkpoint popup under the shop keeps the HUD off.
        ShowMenuGUIs();

        // checkpoint gui
        if (checkpointGUI != null)
        {
            checkpointGUI.gameObject.SetActive(true);
            checkpointGUI.RefreshButtons();
        }
        CloseWaitGUI();
	}
	
	
	public void ShowMissionDetailsGUI(int level)
	{
        // Ignored while a checkpoint popup is open or a details popup already exists.
        if(checkpointGUI)
            return;
		if(mssionDetailsGUI)
			return;
		// The field is null here, so nothing is destroyed, but the close still runs ShowMenuGUIs
		// (and ShowMainMenuGUI when the tutorial flag is not 1) before HideMenuGUIs hides the HUD
		// and menu layer again.
		CloseMissionDetailsGUI();
		HideMenuGUIs();
        mssionDetailsGUI = Instantiate(p_MissionDetailsGUI);
        mssionDetailsGUI.transform.SetParent(transform);
		mssionDetailsGUI.Init(level);
	}
	
	public void CloseMissionDetailsGUI()
	{
		if(mssionDetailsGUI != null)
			Destroy(mssionDetailsGUI.gameObject);
		mssionDetailsGUI = null;
		// Both branches re-enable the menus; only when the TUTORIAL_PLAYED pref is not 1 is the
		// main menu opened first through the menu layer.
		if (PlayerPrefs.GetInt("TUTORIAL_PLAYED", 0) == 1)
			ShowMenuGUIs();
		else
        {		
			CGame.menuLayer.ShowMainMenuGUI();
			ShowMenuGUIs();
        }
	}

    public void ShowCheckpointGUI(SafeZone sz)
    {
        if(checkpointGUI)
            return;
        // Reuses the copy from Init; Init(sz) runs before activation so the popup is filled before
        // it becomes visible.
        checkpointGUI = checkpointGUIInstance;
        checkpointGUI.Init(sz);        
        checkpointGUI.gameObject.SetActive(true);
    }

    public void CloseCheckpointGUI(bool resetTime = false)
    {
        if (checkpointGUI != null)
        {
            // Puts time scale back to 1 and fixedDeltaTime back to the checkpoint popup's
            // FixedDeltaTime value before hiding it.
            Time.timeScale = 1.0f;
            Time.fixedDeltaTime = checkpointGUI.FixedDeltaTime;
            checkpointGUI.gameObject.SetActive(false);
        }
        // Must be cleared before ShowMenuGUIs, which re-shows the HUD only when checkpointGUI is
        // null.
        checkpointGUI = null;

        ShowMenuGUIs();
        CloseWaitGUI();
    }

    public void ShowMissionCompletedGUI(Result result)
    {
        // Hides any currently shown copy first, then re-inits the same copy with the new result;
        // without Init having run, the instance field is null and the call throws.
        CloseMissionCompletedGUI();
        missionCompletedGUI = missionCompletedGUIInstance;        
        missionCompletedGUI.Init(result);        
        missionCompletedGUI.gameObject.SetActive(true);
    }

    public void CloseMissionCompletedGUI()
    {
        if (missionCompletedGUI != null)
        {
            missionCompletedGUI.gameObject.SetActive(false);
        }
        missionCompletedGUI = null;        
    }

    public void ShowMissionFailedGUI(Result result)
    {
        CloseMissionFailedGUI();
        missionFailedGUI = missionFailedGUIInstance;
        missionFailedGUI.Init(result);
        missionFailedGUI.gameObject.SetActive(true);
    }

    public void CloseMissionFailedGUI()
    {
        if (missionFailedGUI != null)
        {
            missionFailedGUI.gameObject.SetActive(false);
        }
        missionFailedGUI = null;
    }

    public void ShowOfferGUI(Result r)
    {
		// Stored before CloseOfferGUI, so if an offer is already open, the mission failed screen
		// that the close opens uses this new result.
		this.offerResult = r;
        CloseOfferGUI();
        offerGUI = offerGUIInstance;
        offerGUI.gameObject.SetActive(true);
    }

    public void CloseOfferGUI()
    {
        // Only when an offer is actually open does closing it open the mission failed screen;
        // otherwise nothing else is shown.
        if (offerGUI != null)
        {
            offerGUI.gameObject.SetActive(false);
            // Closing an open offer goes on to the mission failed screen with the stored result.
            ShowMissionFailedGUI(offerResult);
        }
        offerGUI = null;
    }

    /// <summary>
    /// Written by ShowOfferGUI and read by CloseOfferGUI.
    /// </summary>
    private Result offerResult;

    public void ShowPauseGUI()
    {
        ClosePauseGUI();
        pauseGUI = Instantiate(p_PauseGUI);
        pauseGUI.transform.SetParent(transform);
        pauseGUI.Init();
    }

    public bool HasPauseGUI()
    {
        return pauseGUI != null;
    }

    public void ClosePauseGUI()
    {
        if (pauseGUI != null)
            Destroy(pauseGUI.gameObject);
        pauseGUI = null;
    }

    public void ShowOptionsGUI()
    {
        CloseOptionsGUI();
        optionsGUI = Instantiate(p_OptionsGUI);
        optionsGUI.transform.SetParent(transform);
        optionsGUI.Init();
    }

    public void CloseOptionsGUI()
    {
        if (optionsGUI != null)
            Destroy(optionsGUI.gameObject);
        optionsGUI = null;
    }

    public void ShowCreditsGUI(bool end = false)
    {
        CloseCreditsGUI();
        creditsGUI = Instantiate(p_CreditsGUI);
        creditsGUI.transform.SetParent(transform);
        creditsGUI.Init(end);
    }

    public void CloseCreditsGUI()
    {
        if (creditsGUI != null)
            Destroy(creditsGUI.gameObject);
        creditsGUI = null;
    }

    public void ShowWaitGUI(string type)
    {
        // Replaces any existing wait popup at once; a countdown already started by CloseWaitGUI
        // keeps running and removes this new popup too when it ends.
        if (waitGUI != null)
            Destroy(waitGUI.gameObject);
        waitGUI = Instantiate(p_WaitGUI);
        waitGUI.transform.SetParent(transform);
        waitGUI.Init(type);
    }
	
	public bool IsWaitGUIOpen()
	{
		return waitGUI!=null;
	}

    public void CloseWaitGUI()
    {
        // Uses the string overloads, which require the coroutine method name to match "closewait"
        // exactly. Stopping first means repeated calls restart the countdown, so removal happens
        // one second after the last call.
        StopCoroutine("closewait");
        StartCoroutine("closewait");
    }

    /// <summary>
    /// Counts one second of unscaled time, so it also finishes while Time.timeScale is 0; at 60 fps
    /// that is about 60 frames, and the do-while waits at least one frame.
    /// </summary>
    IEnumerator closewait()
    {
        float t = 1f;
        do
        {
            t -= Time.unscaledDeltaTime;
            yield return null;
        }
        while (t > 0);
        if (waitGUI != null)
            Destroy(waitGUI.gameObject);
        waitGUI = null;
    }

    public void ShowLoadingGUI()
    {
        CloseLoadingGUI();
        loadingGUI = Instantiate(p_LoadingGUI);
        loadingGUI.transform.SetParent(transform);
        loadingGUI.Init();
    }

    public void CloseLoadingGUI()
    {
        if (loadingGUI != null)
            Destroy(loadingGUI.gameObject);
        loadingGUI = null;
    }

    public void ShowCongratPopupGUI(System.Action onOk)
    {
        CloseCongratPopupGUI();
        congratPopupGUI = Instantiate(p_CongratPopupGUI);
        congratPopupGUI.transform.SetParent(transform);
        congratPopupGUI.Init(onOk);
    }

    public void CloseCongratPopupGUI()
    {
        if (congratPopupGUI != null)
            Destroy(congratPopupGUI.gameObject);
        congratPopupGUI = null;
    }

    public void ShowPurchaseLoadingGUI()
    {
        ClosePurchaseLoadingGUI();
        purchaseLoadingGUI = Instantiate(p_PurchaseLoadingGUI);
        purchaseLoadingGUI.transform.SetParent(transform);
        purchaseLoadingGUI.Init();
    }

    public void ClosePurchaseLoadingGUI()
    {
        if (purchaseLoadingGUI != null)
            Destroy(purchaseLoadingGUI.gameObject);
        purchaseLoadingGUI = null;
    }

    public void ShowInfoPopupGUI(string text)
    {
        CloseInfoPopupGUI();
        infoPopupGUI = Instantiate(p_InfoPopupGUI);
        infoPopupGUI.transform.SetParent(transform);
        infoPopupGUI.Init(text);
    }

    public void CloseInfoPopupGUI()
    {
        if (infoPopupGUI != null)
            Destroy(infoPopupGUI.gameObject);
        infoPopupGUI = null;
    }

    public void ShowTutorialGUI(string title, string desc, int leftTouch, int rightTouch)
    {
		CloseTutorialGUI();
        // The tutorial popup is created once and never destroyed here, so IsTutorialOpen returns
        // true from the first show onward, even after CloseTutorialGUI.
        if (!tutorialGUI)
        {
            tutorialGUI = Instantiate(p_TutorialGUI);
        }
        tutorialGUI.gameObject.SetActive(true);
        tutorialGUI.transform.SetParent(transform);
        tutorialGUI.Init(title, desc, leftTouch, rightTouch);        
        tutorialOpened = true;
    }

    public bool IsTutorialOpen()
    {
        return tutorialGUI != null;
    }

    public void CloseTutorialGUI()
    {
        if (tutorialGUI != null)
        {
			// Clears the popup by re-initialising it with empty text and -1 for both touch
			// arguments; the object stays active and the reference stays set.
			tutorialGUI.Init(string.Empty, string.Empty, -1, -1);
        }
        tutorialOpened = false;
    }


    public bool IsTutorialSuccessOpen()
    {
        return tutorialSuccessGUI != null;
    }

    public void ShowTutorialSuccessGUI(Result result)
    {
        CloseTutorialSuccessGUI();
        tutorialSuccessGUI = Instantiate(p_TutorialSuccessGUI);
        tutorialSuccessGUI.transform.SetParent(transform);
        tutorialSuccessGUI.Init(result);
    }

    public void CloseTutorialSuccessGUI()
    {
        if (tutorialSuccessGUI != null)
            Destroy(tutorialSuccessGUI.gameObject);
        tutorialSuccessGUI = null;
    }

    public void ShowControlHintGUI()
    {
        CloseControlHintGUI();
        controlHintGUI = Instantiate(p_ControlHintGUI);
        controlHintGUI.transform.SetParent(transform);
        controlHintGUI.Init();
    }

    public void CloseControlHintGUI()
    {
        if (controlHintGUI != null)
            Destroy(controlHintGUI.gameObject);
        controlHintGUI = null;
    }

    public static bool HasOpenedPopup()
    {
        return false;
    }

    public static float GetActualPopupZ(Transform x)
    {
        return x.localPosition.z;
    }


    public void RefreshUserCashInfoGUI() { 
    
    }

    public void HideMenuGUIs()
    {
        // The HUD is hidden only when both the game manager and its hud exist; the menu layer is
        // deactivated separately whenever it exists.
        if (CGame.gameManager != null && CGame.gameManager.hud != null)
        {
            CGame.gameManager.ShowHud(false);
        }
        if (CGame.menuLayer != null)
        {
            CGame.menuLayer.gameObject.SetActive(false);
        }
    }

    public void ShowMenuGUIs()
    {
        if (CGame.gameManager != null && CGame.gameManager.hud != null)
        {
			// The HUD comes back only when StartGameGUI is missing or inactive and no checkpoint
			// popup is open; Unity's bool conversion treats a destroyed StartGameGUI as missing.
			if(!this.StartGameGUI || !this.StartGameGUI.gameObject.activeSelf)
			{
				if(checkpointGUI == null)
				CGame.gameManager.ShowHud(true);
			}
        }
        if (CGame.menuLayer != null)
        {
            CGame.menuLayer.gameObject.SetActive(true);
        }
    }
}
