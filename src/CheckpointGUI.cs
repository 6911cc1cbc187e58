/*
 * Runs the checkpoint popup shown at a SafeZone. There the player can spend coins or watch a video
 * ad to refill ammo and health, mark the checkpoint for saving, or buy in-app products that make
 * these free. Init must run first: it captures the physics step, localizes text, hooks ad events
 * and calls RefreshButtons, which works out prices and button states from the game manager.
 * OnCheckpointButton opens the panel and pauses time; takeOff restores time and closes the popup.
 * The shared savedOnThisCheckpoint flag decides whether OnTakeoff or CheckCheckpointSave calls
 * SafeZone.SaveState.
 */
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CheckpointGUI : GUIPopup
{
    public Text coins;
    public Text Lifes;
    public Text LifesTimer;
    public Text buyAllCheckpointsPrice;
    public Text buyAllCheckpointSavePrice;
    public Text hp_percent;
    public Text ammo_percent;
	/// <summary>
	/// The SafeZone given to Init. The refill and save calls go to it, and most handlers do nothing
	/// while it is null.
	/// </summary>
	private SafeZone safeZone;
	public LocalizedData[] LocalizableTexts;

	[Space(8)]
    public GameObject Panel;
    public Button CPButton;

	[Space(8)]
	public GameObject cp_ok;
	public GameObject ammo_ok;
	public GameObject ammo_unarmed;
	public GameObject hp_ok;

	[Space(8)]
	public Button btn_cp_free;
    public Text lbl_cp_free;
	public Button btn_cp_coin;
	public Text lbl_cp_coin;
	public Button btn_cp_video;
	public Text lbl_cp_video;

	public Button btn_ammo_coin;
	public Text lbl_ammo_coin;
	public Button btn_ammo_video;
	public Text lbl_ammo_video;

	public Button btn_health_coin;
	public Text lbl_health_coin;

	/// <summary>
	/// Base coin prices. Ammo and health are scaled by how much is missing; the checkpoint price is
	/// charged as is.
	/// </summary>
	public int ammoPrice = 100;
	public int healthPrice = 100;
    public int checkpointPrice = 100;
    public Animator[] CoinAnims = new Animator[0];
    public GameObject IAP_Button_freeservice;
    public GameObject IAP_Button_freesave;
    public GameObject AutosaveIcon;
    public GameObject[] TakeOFFButtons;
    /// <summary>
    /// Tells OnVideoFinished which reward to grant: 1 and 2 refill ammo and health, 3 marks the
    /// checkpoint saved, and 0 means no ad is pending.
    /// </summary>
    private int videoRequestType = 0;
    /// <summary>
    /// Set by any paid, free, video or purchased save. It hides the save buttons, shows cp_ok, and
    /// makes OnTakeoff and CheckCheckpointSave persist the state.
    /// </summary>
    private bool savedOnThisCheckpoint = false;
    /// <summary>
    /// Average ammo fill from 0 to 100, as set by RefreshButtons. At 100 the calls to AddAmmo are
    /// skipped.
    /// </summary>
    private float ammo_percentage;
    /// <summary>
    /// Coin cost to refill all ammo types, summed per type by RefreshButtons.
    /// </summary>
    private float endAmmoPrice;
    /// <summary>
    /// Coin cost of the missing health. It is recomputed on each refresh, so the charge matches the
    /// label.
    /// </summary>
    private float endHealthPrice;
    /// <summary>
    /// Last ad availability seen by Update. A change in User.rewardvideoavailable against this
    /// value triggers a refresh.
    /// </summary>
    private bool adAvailable;
    /// <summary>
    /// Coin total last shown by Update, so the label is rewritten only when the total changes.
    /// </summary>
    private int currentCoins;
    private int currentLifes;
    [HideInInspector]
    public float FixedDeltaTime = 0.02f;
    public void Init(SafeZone sz)
	{
        // Resets the save flag, because one popup instance can be reused at different safe zones.
        savedOnThisCheckpoint = false;
        // Must be read before anything pauses time, so takeOff can restore the real step.
        FixedDeltaTime = Time.fixedDeltaTime;
        Panel.SetActive(false);
        CPButton.gameObject.SetActive(!User.HasIAP_UnlockCheckpoints);
		// Passing true also includes inactive children, so hidden panels get the localized font as
		// well.
		Text[] texts = this.GetComponentsInChildren<Text>(true);
		for (int i = 0; i < texts.Length; i++)
		{
			texts[i].font = Localization.GetFont();
			// Point filtering and no anisotropy keep the font texture sharp instead of blurred.
			texts[i].font.material.mainTexture.filterMode = FilterMode.Point;
			texts[i].font.material.mainTexture.anisoLevel = 0;
		}
		foreach (LocalizedData loc in LocalizableTexts)
			loc.textObject.text = Localization.Localize(loc.ID);

        safeZone = sz;
        // The coin display always shows permanent coins plus those collected in the current
        // mission.
        coins.text = (User.coins + CGame.gameManager.CollectedCoins).ToString();
        if (PluginManager.ads != null)
        {
            PluginManager.ads.OnVideoFinished += OnVideoFinished;
            PluginManager.ads.OnVideoCancelled += OnVideoCancelled;
        }
        // Runs before the auto-save block because it sets ammo_percentage, which that block reads.
        RefreshButtons();     

        // Owners of the unlock purchase get an automatic refill and save at real checkpoints,
        // without pressing anything. Ammo is not refilled during the tutorial.
        if (User.HasIAP_UnlockCheckpoints && safeZone.isCheckpoint)
        {
            savedOnThisCheckpoint = true;
			if (!CGame.Instance.p_Tutorial && ammo_percentage<100)
				safeZone.AddAmmo();
			safeZone.AddHealth();
            safeZone.SaveState();
            CGame.gameManager.HasSavedOnCheckpoint = true;
            if (AutosaveIcon != null)
                AutosaveIcon.SetActive(true);
        }

		// In the tutorial the checkpoint button is always shown, and its buttons are handed to the
		// tutorial so it can point at them.
		if (CGame.Instance.p_Tutorial)
		{
			CPButton.gameObject.SetActive(true);
			CGame.Instance.p_Tutorial.CPButton = CPButton.gameObject;
			CGame.Instance.p_Tutorial.AmmoButton = btn_ammo_coin.gameObject;
			CGame.Instance.p_Tutorial.TakeOffButtons = TakeOFFButtons;
		}
        if (PluginManager.iap != null) {
            IAPProduct product = PluginManager.iap.GetIAPProduct(eIAP.Checkpoint);
            if (product != null) {
                // A space is added only after multi-character currency codes. For example, "$"
                // with 0.99 gives "$0.99", while a three-letter code gives the code, a space, then
                // 0.99.
                buyAllCheckpointsPrice.text = product.currency + (product.currency.Length > 1 ? " " : string.Empty) + product.price;
            } else {
                buyAllCheckpointsPrice.text = Localization.Localize("error");
            }
            product = PluginManager.iap.GetIAPProduct(eIAP.CheckpoinSave);
            if (product != null) {
                buyAllCheckpointSavePrice.text = product.currency + (product.currency.Length > 1 ? " " : string.Empty) + product.price;
            } else {
                buyAllCheckpointSavePrice.text = Localization.Localize("error");
            }
		} else {
            buyAllCheckpointsPrice.text = Localization.Localize("error");
            buyAllCheckpointSavePrice.text = Localization.Localize("error");
        }

        // Lives colour: 0 is red, 1 to 3 is yellow, and more is white.
        currentLifes = User.Lifes;
        Lifes.text = currentLifes + "/" + User.MaxLifes;
        Lifes.color = currentLifes == 0 ? Color.red : currentLifes <= 3 ? Color.yellow : Color.white;
	}

    public void RefreshButtons()
    {
        // Ad availability is checked once and reused for every video button below, so they all
        // agree.
        bool adsAvailableNow = PluginManager.ads != null && PluginManager.ads.IsVideoAdAvailable();
        btn_cp_free.gameObject.SetActive(User.HasIAP_UnlockCheckpoints || User.HasIAP_FreeSave);
        btn_cp_coin.gameObject.SetActive(!User.HasIAP_UnlockCheckpoints && !User.HasIAP_FreeSave);
        btn_cp_video.gameObject.SetActive(!User.HasIAP_UnlockCheckpoints && !User.HasIAP_FreeSave);
        // This second SetActive for the coin button overrides the one above and also hides it once
        // the checkpoint is saved.
        btn_cp_coin.gameObject.SetActive(!(savedOnThisCheckpoint) && !User.HasIAP_UnlockCheckpoints && !User.HasIAP_FreeSave);
		btn_cp_coin.interactable = true;
		// The label turns red when the player can't afford the save, but the button stays
		// interactable. OnCheckpoint then shows the insufficient-funds dialog.
		lbl_cp_coin.color = User.coins + CGame.gameManager.CollectedCoins >= checkpointPrice || User.HasIAP_UnlockCheckpoints ? Color.black : Color.red;
		lbl_cp_coin.text = User.HasIAP_UnlockCheckpoints ? Localization.Localize("free") : checkpointPrice.ToString();
        btn_cp_video.gameObject.SetActive(!(savedOnThisCheckpoint) && !User.HasIAP_UnlockCheckpoints && !User.HasIAP_FreeSave);
        btn_cp_free.gameObject.SetActive(!(savedOnThisCheckpoint) && (User.HasIAP_UnlockCheckpoints || User.HasIAP_FreeSave));
		btn_cp_video.interactable = (adsAvailableNow);
		lbl_cp_video.color = adsAvailableNow ? Color.black : Color.red;
		cp_ok.SetActive(savedOnThisCheckpoint);

        // health
        float hp_percentage = (CGame.gameManager.health / CGame.gameManager.maxHealth);
        endHealthPrice = healthPrice * (1 - hp_percentage);
        btn_health_coin.gameObject.SetActive((hp_percentage < 1));
		btn_health_coin.interactable = true;
		lbl_health_coin.color = User.coins + CGame.gameManager.CollectedCoins >= endHealthPrice ? Color.black : Color.red;
		// The price is truncated for display. OnGetHealth also charges the truncated value.
		lbl_health_coin.text = ((int)endHealthPrice).ToString();
        hp_percentage = Mathf.Clamp01(hp_percentage);
        int HP_percent = (int)(hp_percentage * 100);
        hp_percent.text = HP_percent + "%";
        // Thresholds: above 75 is green, above 25 is yellow, and anything else is red. For
        // example, 60% shows yellow.
        hp_percent.color = HP_percent > 75 ? new Color(.1f, .8f, .1f) : HP_percent > 25 ? Color.yellow : Color.red;
        hp_ok.SetActive(hp_percentage ==1);

        // ammo
        var percentages = new List<float>();
        endAmmoPrice = 0;
        
        // Stays true only if MaxAmmo has no keys. Any listed weapon type counts as armed.
        bool unarmed = true;
		foreach (WeaponInfo.eType type in CGame.gameManager.hud.MaxAmmo.Keys)
		{
			// Rebuilt for each weapon type. It records which of the four slot groups hold this
			// type, with each group counting at most once.
			var numberOfweaponsin = new Dictionary<WeaponCard.eWeaponSlot, int>() { { WeaponCard.eWeaponSlot.Nose, 0 }, { WeaponCard.eWeaponSlot.WingInner, 0 }, { WeaponCard.eWeaponSlot.WingMiddle, 0 }, { WeaponCard.eWeaponSlot.WingOuter, 0 } };
            unarmed = false;
            int maxAmmo = 0, currentAmmo = 0;
            // main
            for (int i = 0; i < CGame.gameManager.mainWeapons.Count; ++i)
			{
				if (CGame.gameManager.mainWeapons[i].Type == type)
				{
					// Max ammo is divided by the helicopter's ExtraAmmo and truncated. For
					// example, 200 with ExtraAmmo 2 gives 100.
					maxAmmo += (int)(CGame.gameManager.mainWeapons[i].MaxAmmo / CGame.gameManager.helicopter.ExtraAmmo);
					currentAmmo += CGame.gameManager.mainWeapons[i].CurrentAmmo;
					if (numberOfweaponsin[WeaponCard.eWeaponSlot.Nose] == 0)
						numberOfweaponsin[WeaponCard.eWeaponSlot.Nose]++;
				}
			}

			// wing inner
			for (int i = 0; i < CGame.gameManager.wingInnerWeapons.Count; ++i)
			{
				if (CGame.gameManager.wingInnerWeapons[i].Type == type)
				{
					maxAmmo += (int)(CGame.gameManager.wingInnerWeapons[i].MaxAmmo / CGame.gameManager.helicopter.ExtraAmmo);
					currentAmmo += CGame.gameManager.wingInnerWeapons[i].CurrentAmmo;
					if (numberOfweaponsin[WeaponCard.eWeaponSlot.WingInner] == 0)
						numberOfweaponsin[WeaponCard.eWeaponSlot.WingInner]++;
				}
			}

			// wing middle
			for (int i = 0; i < CGame.gameManager.wingMiddleWeapons.Count; ++i)
			{
				if (CGame.gameManager.wingMiddleWeapons[i].Type == type)
				{
					maxAmmo += (int)(CGame.gameManager.wingMiddleWeapons[i].MaxAmmo / CGame.gameManager.helicopter.ExtraAmmo);
					currentAmmo += CGame.gameManager.wingMiddleWeapons[i].CurrentAmmo;
					if (numberOfweaponsin[WeaponCard.eWeaponSlot.WingMiddle] == 0)
						numberOfweaponsin[WeaponCard.eWeaponSlot.WingMiddle]++;
				}
			}

			// wing outer
			for (int i = 0; i < CGame.gameManager.wingOuterWeapons.Count; ++i)
			{
				if (CGame.gameManager.wingOuterWeapons[i].Type == type)
				{
					maxAmmo += (int)(CGame.gameManager.wingOuterWeapons[i].MaxAmmo / CGame.gameManager.helicopter.ExtraAmmo);
					currentAmmo += CGame.gameManager.wingOuterWeapons[i].CurrentAmmo;
					if (numberOfweaponsin[WeaponCard.eWeaponSlot.WingOuter] == 0)
						numberOfweaponsin[WeaponCard.eWeaponSlot.WingOuter]++;
				}
			}
            // Number of slot groups, from 0 to 4, that carry this type. The refill price is
            // multiplied by it.
            int noOfWeaponSlots = 0;
            foreach(var pair in numberOfweaponsin)
            {
                noOfWeaponSlots += pair.Value;
            }

            // Fraction missing for this type. For example, 30 of 120 rounds gives 0.75.
            percentages.Add(1.0f - (float)currentAmmo / (float)maxAmmo);
            // With 0.75 missing, ammoPrice 100 and two slot groups, this type adds 0.75 × 100 × 2
            // = 150 coins.
            endAmmoPrice += (1.0f - (float)currentAmmo / (float)maxAmmo) * ammoPrice*noOfWeaponSlots;
        }
        float amma_amount = 0;
        for (int i = 0; i < percentages.Count; ++i)
            amma_amount += percentages[i];
        amma_amount /= percentages.Count;
        amma_amount = (int)((100.0f - amma_amount * 100.0f));
        ammo_percentage = amma_amount;
        ammo_percent.text = (unarmed) ? "---" : amma_amount + "%";
        ammo_percent.color = unarmed ? Color.white : (amma_amount > 75.0f ? new Color(.1f,.8f,.1f) : amma_amount > 25.0f ? Color.yellow : Color.red);
		btn_ammo_coin.gameObject.SetActive((endAmmoPrice > 0));
		btn_ammo_coin.interactable = true;
		// In the tutorial the ammo refill is free. The label is black and reads "free", and
		// OnGetAmmo skips the charge.
		lbl_ammo_coin.color = CGame.Instance.IsTutorial || User.coins + CGame.gameManager.CollectedCoins >= endAmmoPrice ? Color.black : Color.red;
		lbl_ammo_coin.text = CGame.Instance.IsTutorial ? Localization.Localize("free") : ((int)endAmmoPrice).ToString();
		lbl_ammo_video.color = adsAvailableNow ? Color.black : Color.red;
        ammo_unarmed.SetActive(unarmed);
        // The OK tick appears only for an armed helicopter with nothing left to buy.
        ammo_ok.SetActive(endAmmoPrice <= 0  && !unarmed);

        IAP_Button_freeservice.SetActive(!User.HasIAP_UnlockCheckpoints);
        IAP_Button_freesave.SetActive(!(User.HasIAP_FreeSave || User.HasIAP_UnlockCheckpoints));
        // The combined video button can be used only when there is health or ammo to restore and
        // an ad is ready.
        btn_ammo_video.interactable = (((HP_percent != 100 || (!unarmed && amma_amount < 100)) && (adsAvailableNow)));

		// The tutorial locks every button except the ammo coin button and hides the purchase
		// offers.
		if (CGame.Instance.IsTutorial)
		{
			btn_cp_coin.interactable = false;
			btn_cp_free.interactable = false;
			btn_cp_video.interactable = false;
			btn_ammo_video.interactable = false;
			btn_health_coin.interactable = false;
            IAP_Button_freeservice.SetActive(false);
            IAP_Button_freesave.SetActive(false);
        }
    }

    private void OnVideoFinished()
    {
        switch(videoRequestType)
        {
            // Types 1 and 2 give the same reward: ammo if not full, plus health.
            case 1:
            case 2:
			if (ammo_percentage<100)
				safeZone.AddAmmo();
			safeZone.AddHealth();
                break;

            case 3:
                savedOnThisCheckpoint = true;
                break;
        }
        // Reports the reward type before it is reset to 0 below.
        UserAnalytics.MissionVideoAds(CGame.gameManager.mission.AppLevel, videoRequestType);
        videoRequestType = 0;
        RefreshButtons();
        // Clearing the flag lets another ad or purchase start.
        User.watchingvideo = false;
    }

    private void OnVideoCancelled()
    {
        User.watchingvideo = false;
        videoRequestType = 0;
    }

    /// <summary>
    /// Spends collected mission coins first, then takes any shortfall from User.coins. For example,
    /// 30 collected and a price of 50 leaves collected at 0 and lowers User.coins by 20.
    /// </summary>
    public void OnGetAmmo()
    {
		SoundManager.Instance.PlayGUITap();
		if (safeZone != null && (CGame.Instance.IsTutorial || User.coins + CGame.gameManager.CollectedCoins >= endAmmoPrice))
		{
			if (!CGame.Instance.IsTutorial)
			{
				CGame.gameManager.CollectedCoins -= (int)endAmmoPrice;
				if (CGame.gameManager.CollectedCoins < 0)
				{
					User.coins += CGame.gameManager.CollectedCoins;
					CGame.gameManager.CollectedCoins = 0;
				}
			}
			if (ammo_percentage<100)
				safeZone.AddAmmo();
		}
		else if (safeZone != null && !CGame.Instance.IsTutorial && User.coins + CGame.gameManager.CollectedCoins < endAmmoPrice)
		{
            CGame.popupLayer.ShowDialogGUI(Localization.Localize("INSUFFICIENT_FUNDS_TITLE"), Localization.Localize("INSUFFICIENT_FUNDS_DESCRIPTION"), () => { CGame.popupLayer.ShowShopPopupGUI(); }, () => { return; }, Localization.Localize("SHOP"), Localization.Localize("back"), DialogGUI.eDialogType.coins);
        }
        coins.text = (User.coins + CGame.gameManager.CollectedCoins).ToString();
        RefreshButtons();
    }
	/// <summary>
	/// Same coin flow as OnGetAmmo, but health is never free in the tutorial.
	/// </summary>
	public void OnGetHealth()
	{
		SoundManager.Instance.PlayGUITap();
		if (safeZone != null && User.coins + CGame.gameManager.CollectedCoins >= endHealthPrice)
		{
			CGame.gameManager.CollectedCoins -= (int)endHealthPrice;
			if (CGame.gameManager.CollectedCoins < 0)
			{
				User.coins += CGame.gameManager.CollectedCoins;
				CGame.gameManager.CollectedCoins = 0;
			}
			safeZone.AddHealth();
		}
		else if (safeZone != null && User.coins + CGame.gameManager.CollectedCoins < endHealthPrice)
		{
            CGame.popupLayer.ShowDialogGUI(Localization.Localize("INSUFFICIENT_FUNDS_TITLE"), Localization.Localize("INSUFFICIENT_FUNDS_DESCRIPTION"), () => { CGame.popupLayer.ShowShopPopupGUI(); }, () => { return; }, Localization.Localize("SHOP"), Localization.Localize("back"), DialogGUI.eDialogType.coins);
        }
        coins.text = (User.coins + CGame.gameManager.CollectedCoins).ToString();
        RefreshButtons();
	}

    public void OnGetAmmoVideo()
    {
        if(safeZone != null)
        {
            SoundManager.Instance.PlayGUITap();
            // User.watchingvideo blocks a second ad or purchase from starting while one is in
            // progress.
            if (PluginManager.ads.IsVideoAdAvailable() && !User.watchingvideo) {
                User.watchingvideo = true;
                videoRequestType = 1;
                PluginManager.ads.ShowVideoAd();
            }
        }
    }

    /// <summary>
    /// Unhooks every ad and purchase handler and brings the HUD back, so a closed popup no longer
    /// reacts to callbacks.
    /// </summary>
    private void OnDisable()
    {
        if ((CGame.gameManager != null) && (CGame.gameManager.hud != null))
            CGame.gameManager.ShowHud(true);
        if (PluginManager.ads != null) {
            PluginManager.ads.OnVideoFinished -= OnVideoFinished;
            PluginManager.ads.OnVideoCancelled -= OnVideoCancelled;
        }
        if (PluginManager.iap != null)
        {
            PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
            PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
            PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
        }
        if (AutosaveIcon != null)
            AutosaveIcon.SetActive(false);
    }

    public void OnGetHealthVideo()
    {
        if (safeZone != null)
        {
            SoundManager.Instance.PlayGUITap();
            if (PluginManager.ads.IsVideoAdAvailable() && !User.watchingvideo) {
                User.watchingvideo = true;
                videoRequestType = 2;
                PluginManager.ads.ShowVideoAd();
            }
        }
    }

    public void OnBuyFreeSave()
    {
        SoundManager.Instance.PlayGUITap();
        // Confirms first that the item is part of a bigger pack. BuyAnyway runs only if the player
        // accepts.
        CGame.popupLayer.ShowDialogGUI(Localization.Localize("Item_in_bigger_pack_title"), Localization.Localize("Item_in_bigger_pack_freesave"), () => { BuyAnyway(eIAP.CheckpoinSave); }, () => { return; }, Localization.Localize("BUYANWAY"), Localization.Localize("back"), DialogGUI.eDialogType.coins);
    }

    public void OnBuyCheckpointsUnlock()
    {
        SoundManager.Instance.PlayGUITap();
        CGame.popupLayer.ShowDialogGUI(Localization.Localize("Item_in_bigger_pack_title"), Localization.Localize("Item_in_bigger_pack_freedom"), () => { BuyAnyway(eIAP.Checkpoint); }, () => { return; }, Localization.Localize("BUYANWAY"), Localization.Localize("back"), DialogGUI.eDialogType.coins);
    }

    /// <summary>
    /// Purchase handlers are subscribed here and removed again by the success, failure and cancel
    /// handlers. watchingvideo is set so no ad can start during the purchase.
    /// </summary>
    private void BuyAnyway(eIAP item)
    {
        User.watchingvideo = true;
        CGame.popupLayer.CloseDialogGUI();
        PluginManager.iap.OnPurchaseSuccess += OnPurchaseSuccess;
        PluginManager.iap.OnPurchaseFailed += OnPurchaseFailed;
        PluginManager.iap.OnPurchaseCancelled += OnPurchaseCancelled;

        if (PluginManager.iap.IsAvailable())
        {
            PluginManager.iap.PurchaseProduct(item);
        }
        else
        {
            CGame.popupLayer.ShowStoreNotAvaliablePopup();
        }
        RefreshButtons();
    }

    private void OnPurchaseSuccess(eIAP id)
    {
        User.watchingvideo = false;
        switch (id)
        {
            // The free-save product marks this checkpoint saved and leaves right away.
            case eIAP.CheckpoinSave:
                User.HasIAP_FreeSave = true;
                savedOnThisCheckpoint = true;
                takeOff();
                break;

            // The unlock product also grants free saves and gives the service at once, the same as
            // the automatic branch in Init.
            case eIAP.Checkpoint:
                User.HasIAP_UnlockCheckpoints = true;
                User.HasIAP_FreeSave = true;
                safeZone.AddHealth();
                if (ammo_percentage < 100)
                    safeZone.AddAmmo();
                savedOnThisCheckpoint = true;
                takeOff();
                break;

            default:
                break;
        }
        PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
        PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
        PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
        RefreshButtons();
    }

    private void Update()
    {
        base.Update();
        // While the panel is open, the popup closes itself if the mission leaves the inprogress
        // state.
        if (Panel.activeInHierarchy)
        {
            if (CGame.gameManager.State != GameManager.eState.inprogress)
                CGame.popupLayer.CloseCheckpointGUI(false);
            if (currentCoins != User.coins + CGame.gameManager.CollectedCoins)
            {
                currentCoins = User.coins + CGame.gameManager.CollectedCoins;
                coins.text = currentCoins.ToString();
            }
            // The counter is shown as mm:ss. For example, 125 seconds gives "02:05".
            int minutes = (int)TimeManager.Instance.Counter / 60;
            int secounds = (int)TimeManager.Instance.Counter % 60;
            LifesTimer.text = string.Format("{0:00}:{1:00}", minutes, secounds);
            // The timer is hidden only when lives are full.
            LifesTimer.transform.parent.gameObject.SetActive(currentLifes != User.MaxLifes);
            if (User.HasIAP_fuel)
            {
                // With the fuel purchase, a fixed symbol replaces the lives count.
                Lifes.text = "§";
                Lifes.color = Color.white;
            }
            else if (currentLifes != User.Lifes)
            {
                currentLifes = User.Lifes;
                Lifes.text = currentLifes + "/" + User.MaxLifes;
                Lifes.color = currentLifes == 0 ? Color.red : currentLifes <= 3 ? Color.yellow : Color.white;
            }
        }
        if (PluginManager.ads != null && adAvailable != User.rewardvideoavailable)
        {
            adAvailable = PluginManager.ads.IsVideoAdAvailable();
            RefreshButtons();
        }
    }

    /// <summary>
    /// Marks the save for owners of either save purchase. Nothing is charged.
    /// </summary>
    public void OnCheckpointFree()
    {
        SoundManager.Instance.PlayGUITap();
        savedOnThisCheckpoint = true;
        RefreshButtons();
    }

    public void OnCheckpoint()
    {
        SoundManager.Instance.PlayGUITap();
        if (safeZone != null && User.coins + CGame.gameManager.CollectedCoins >= checkpointPrice && !User.HasIAP_UnlockCheckpoints && !User.HasIAP_FreeSave)
        {
            // After the price is taken, all remaining collected coins move into User.coins. For
            // example, with 150 collected and a price of 100, 50 moves to User.coins and collected
            // becomes 0.
            CGame.gameManager.CollectedCoins -= checkpointPrice;
            User.coins += CGame.gameManager.CollectedCoins;
            CGame.gameManager.CollectedCoins = 0;
            savedOnThisCheckpoint = true;
            RefreshButtons();
        }
        else if (safeZone != null && User.coins + CGame.gameManager.CollectedCoins < checkpointPrice && !User.HasIAP_UnlockCheckpoints && !User.HasIAP_FreeSave)
        {
            CGame.popupLayer.ShowDialogGUI(Localization.Localize("INSUFFICIENT_FUNDS_TITLE"), Localization.Localize("INSUFFICIENT_FUNDS_DESCRIPTION"), () => { CGame.popupLayer.ShowShopPopupGUI();  }, () => { return; }, Localization.Localize("SHOP"), Localization.Localize("back"), DialogGUI.eDialogType.coins);
        }
        else if (safeZone != null && (User.HasIAP_UnlockCheckpoints || User.HasIAP_FreeSave))
        {

            savedOnThisCheckpoint = true;
            RefreshButtons();
        }
        coins.text = (User.coins + CGame.gameManager.CollectedCoins).ToString();
    }

    public void OnVideoCheckpoint() {
        SoundManager.Instance.PlayGUITap();
        if (PluginManager.ads.IsVideoAdAvailable() && !User.watchingvideo) {
            User.watchingvideo = true;
            videoRequestType = 3;
            PluginManager.ads.ShowVideoAd();
        }
    }

	/// <summary>
	/// Refills and saves at once, with no coin check and no flag change. It relies on
	/// ammo_percentage from the last refresh.
	/// </summary>
	public void InstantService()
	{
		if (ammo_percentage<100)
			safeZone.AddAmmo();
		safeZone.AddHealth();
		safeZone.SaveState();
		CGame.gameManager.HasSavedOnCheckpoint = true;
	}

	public void OnCheckpointButton()
	{
        SoundManager.Instance.PlayGUITap();
        Panel.SetActive(true);
		for (int i = 0; i < CoinAnims.Length; ++i)
			CoinAnims[i].Play("coinRotate", -1, 1.0f / (1 + i));
        CPButton.gameObject.SetActive(false);
        // Pauses the game while the panel is open. takeOff sets the time scale back to 1.
        Time.timeScale = 0;
        if (CGame.gameManager.hud != null)
            CGame.gameManager.ShowHud(false);
        CGame.popupLayer.HideMenuGUIs();
    }

    public void OnShop()
    {
        SoundManager.Instance.PlayGUITap();
		UserAnalytics.ShopVisitedEvent();
        CGame.popupLayer.ShowShopPopupGUI();
    }

    /// <summary>
    /// Restores time and the physics step, closes the checkpoint and shop popups, and passes the
    /// current coin total to the HUD.
    /// </summary>
    void takeOff()
    {
        User.watchingvideo = false;
        Time.fixedDeltaTime = FixedDeltaTime;
        Time.timeScale = 1;
        CGame.popupLayer.CloseCheckpointGUI(false);
        CGame.popupLayer.CloseShopPopupGUI();
		if (CGame.Instance.p_Tutorial)
			CGame.Instance.p_Tutorial.ChecckpointDone();
        CGame.gameManager.hud.coins = User.coins + CGame.gameManager.CollectedCoins;
        CGame.gameManager.hud.UpdateCoins();
    }

    /// <summary>
    /// Takes off only when the pointer is over an object named "lightgray". In the tutorial, the
    /// first two TakeOFFButtons must also be active, and the save step below is skipped.
    /// </summary>
    public void OnTakeoff(BaseEventData data)
    {
        var pointerData = data as PointerEventData;
		Logger.Log("Selected object: " + data.selectedObject);
        if (CGame.Instance.IsTutorial)
        {
            if (pointerData.pointerEnter.name == "lightgray" && TakeOFFButtons[0].activeInHierarchy && TakeOFFButtons[1].activeInHierarchy)
                takeOff();
            return;
        }
        if (pointerData.pointerEnter.name != "lightgray")
        {
            return;
        }
        takeOff();
        PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
        PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
        PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
        if (savedOnThisCheckpoint)
        {
            // The save is written only when leaving, so the state saved includes any refills
            // bought on this visit.
            safeZone.SaveState();
            CGame.gameManager.HasSavedOnCheckpoint = true;
        }
    }

    /// <summary>
    /// Persists a marked save without taking off, and drops any pending purchase handlers.
    /// </summary>
    public void CheckCheckpointSave()
    {
        if (PluginManager.iap != null) {
            PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
            PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
            PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
        }
        if (savedOnThisCheckpoint)
        {
            safeZone.SaveState();
            CGame.gameManager.HasSavedOnCheckpoint = true;
        }
    }

    private void OnPurchaseFailed(eIAP id, string text)
    {
        User.watchingvideo = false;
        RefreshButtons();
        CGame.popupLayer.CloseWaitGUI();
        // The store's error text is formatted into the localized failure message.
        CGame.popupLayer.ShowDialogGUI(Localization.Localize("PURCHASE"), string.Format(Localization.Localize("PURCHASE_FAILED"), text), () => { return; }, null, Localization.Localize("OK"), string.Empty, DialogGUI.eDialogType.none);
        PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
        PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
        PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
    }

    private void OnPurchaseCancelled(eIAP id)
    {
        User.watchingvideo = false;
        RefreshButtons();
        CGame.popupLayer.CloseWaitGUI();
        CGame.popupLayer.ShowDialogGUI(Localization.Localize("PURCHASE"), Localization.Localize("PURCHASE_CANCELLED"), () => { return; }, null, Localization.Localize("OK"), string.Empty, DialogGUI.eDialogType.none);
        PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
        PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
        PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
    }

    public void OnVideoHPAmmo()
    {
        if (safeZone != null)
        {
            SoundManager.Instance.PlayGUITap();
            if (PluginManager.ads.IsVideoAdAvailable() && !User.watchingvideo)
            {
                User.watchingvideo = true;
                videoRequestType = 1;
                PluginManager.ads.ShowVideoAd();
            }
        }
    }
}
