/*
 * Shows the mission-completed popup: it fills in the result texts, stars, times, unlock preview
 * and dogtags, and animates the coin reward upward. Init must run first, because it stores the
 * Result that the reward, restart and next-mission handlers read later. The double-reward paths
 * (rewarded video and in-app purchase) raise targetCoins, credit coins through User, and hide the
 * offer buttons. Update counts the coin label toward targetCoins and flips between two unlocks
 * once a second. The Restart and Menu buttons pass through AskUser, which may open a rate or
 * notification popup before navigating. Every level change goes through OpenCompletedGUI, so that
 * finishing the final level can show the congratulation popup first.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class MissionCompletedGUI : GUIPopup
{
    [SerializeField]
    public LocalizedData[] LocalizableTexts;

    public Button btn_next;
    public Button btn_restart;
    public Button btn_menu;
    public Button btn_double;
    [Space(8)]
    public Button btn_iapdouble;
    public Text iap_double_price;
    public Text iap_double_text;


    [Space(8)]
    public GameObject[] stars;
    public GameObject TimeLimit;
    public GameObject NoDeath;
    public GameObject Completed;
    public Text reward;
    public Text time;
    public Text bestTime;
    public Text targetTime;
    [Space(8)]
    public GameObject UnlockPanel;
    public Image UnlockImage;
    public Text UnlockName;

    [Space(8)]
    public Sprite[] Helicopters;
    public Sprite[] Weapons;

    private Result _result;

    public GameObject dogtags;

    private float timer = 0;
    private int index = 0;
    private List<Sprite> UnlockedSprite = new List<Sprite>();
    private List<string> UnLockedText = new List<string>();


    /// <summary>
    /// Video-ad handlers are attached here and removed in OnDestroy; purchase handlers are attached
    /// only when a purchase starts.
    /// </summary>
    public void Init(Result result)
    {
        _result = result;

        // Passing true also picks up Text on inactive children, so hidden panels get the localized
        // font with point filtering and no anisotropy.
        Text[] texts = GetComponentsInChildren<Text>(true);
        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].font = Localization.GetFont();
            texts[i].font.material.mainTexture.filterMode = FilterMode.Point;
            texts[i].font.material.mainTexture.anisoLevel = 0;

        }
        foreach (LocalizedData data in LocalizableTexts)
        {
            // On a replay, the "REWARD" label is swapped for the "REPLAY_REWARD" key; all other
            // IDs are used as they stand.
            data.textObject.text = Localization.Localize(_result.completedBefore && data.ID == "REWARD" ? "REPLAY_REWARD" : data.ID);
        }

        if (PluginManager.ads != null)
        {
            PluginManager.ads.OnVideoFinished += OnVideoFinished;
            PluginManager.ads.OnVideoCancelled += OnVideoCancelled;

            PluginManager.ads.OnVirtualCurrencyEarned += OnVirtualCurrencyEarned;
        }

        iap_double_text.text = Localization.Localize("buyDoubleReward");
        if (PluginManager.iap != null)
        {
            IAPProduct product = PluginManager.iap.GetIAPProduct(eIAP.DoubleReward);
            if (product != null)
            {
                // A currency code longer than one character gets a space before the price ("USD
                // 0.99"); a single symbol does not ("$0.99").
                iap_double_price.text = product.currency + (product.currency.Length > 1 ? " " : string.Empty) + product.price;
            }
            else
            {
                iap_double_price.text = Localization.Localize("error");
            }
        }
        else
        {
            iap_double_price.text = Localization.Localize("error");
        }

        btn_double.gameObject.SetActive(!User.HasIAP_doublereward);
        btn_iapdouble.gameObject.SetActive(!User.HasIAP_doublereward);

        // CurrentMissionrewards is read as a bit mask: bit 2 lights the second star and bit 4 the
        // third. For example, 6 lights both, and 2 lights only the second. The first star is
        // always lit.
        stars[1].SetActive((User.CurrentMissionrewards & 2) == 2);
        stars[0].SetActive(true);

        stars[2].SetActive((User.CurrentMissionrewards & 4) == 4);

        // Each badge is shown only when its condition held: the time limit was strictly greater
        // than the elapsed time, or no continues were used.
        TimeLimit.SetActive(CGame.gameManager.mission.TimeLimit > result.ElapsedTime);
        NoDeath.SetActive(CGame.gameManager.continues == 0);
        Completed.SetActive(true);
        SoundManager.Instance.PlayGUIMissionCompleted();

        HelicopterInfo unlockedHeli = GameSettings.GetHelicopterInfoByUnlockLevel(result.mission.Level);
        WeaponInfo unlockedWeapon = GameSettings.GetWeaponInfoByUnlockLevel(result.mission.Level);

        // The unlock panel appears only on a first completion, but IsJustLevelUp below is set
        // whether or not the mission was completed before.
        UnlockPanel.gameObject.SetActive((unlockedHeli != null || unlockedWeapon != null) && !_result.completedBefore);

        if (unlockedHeli != null)
        {
            UnLockedText.Add(Localization.Localize(unlockedHeli.Name));
            // Sprites are indexed by the unlock's Type value, so the Helicopters and Weapons
            // arrays must follow the enum order. The lists hold at most two entries: the
            // helicopter first, then the weapon.
            UnlockedSprite.Add(Helicopters[(int)unlockedHeli.Type]);
        }
        if (unlockedWeapon != null)
        {
            UnLockedText.Add(Localization.Localize(unlockedWeapon.Name));
            UnlockedSprite.Add(Weapons[(int)unlockedWeapon.Type]);
        }

        if (unlockedHeli != null || unlockedWeapon != null)
        {
            UnlockImage.sprite = UnlockedSprite[index];
            UnlockName.text = UnLockedText[index];
        }

        User.IsJustLevelUp = unlockedHeli != null || unlockedWeapon != null;

        reward.text = "0";
        // The label starts at "0" and Update counts it up to targetCoins. With the double-reward
        // purchase, the target is twice the result and _result.coins is credited here.
        targetCoins = User.HasIAP_doublereward ? _result.coins * 2 : _result.coins;
        if (User.HasIAP_doublereward)
        {
            User.RegisterCoin(_result.coins);
        }

        btn_next.gameObject.SetActive(true);
        InitOkButtons(null, () => OnMenu());

        // The cast applies before the division, so 125.7 seconds becomes 125, which gives min 2
        // and sec 5.
        int min = (int)_result.ElapsedTime / 60;
        int sec = (int)_result.ElapsedTime % 60;
        time.text = string.Format(Localization.Localize("CURRENT_TIME_FORMAT"), min, sec);

        min = (int)_result.BestTime / 60;
        sec = (int)_result.BestTime % 60;
        bestTime.text = string.Format(Localization.Localize("BEST_TIME_FORMAT"), min, sec);

        min = (int)_result.mission.TimeLimit / 60;
        sec = (int)_result.mission.TimeLimit % 60;
        targetTime.text = string.Format(Localization.Localize("TARGET_TIME_FORMAT"), min, sec);

        CGame.gameManager.ShowInterstitial(false);

        // Dogtag children must be named "1", "2", … because the loop activates one per tag found
        // on this level.
        for (int i = 0; i < User.GetFoundDogtags(CGame.gameManager.mission.Level); i++)
        {
            dogtags.transform.Find((i + 1).ToString()).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Runs only once ever: on the final level with every mission complete, it closes this popup
    /// and shows the congratulation popup instead of invoking action, and sets GetCongratPopup so
    /// later calls fall through to action.
    /// </summary>
    private void OpenCompletedGUI(System.Action action)
    {
        if (User.IsAllMissionCompleted() && _result.mission.Level == CGame.LEVELCOUNT && User.GetCongratPopup == false)
        {
            User.GetCongratPopup = true;
            CGame.popupLayer.CloseMissionCompletedGUI();
            CGame.popupLayer.ShowCongratPopupGUI(null);
        }
        else
        {
            action?.Invoke();
        }
    }

    /// <summary>
    /// Reloads the current scene by casting its build index to eApplicationLevel, so the enum
    /// values must match the build indices.
    /// </summary>
    private void restart()
    {
        SaveableObject.Init();

        CGame.popupLayer.CloseMissionFailedGUI();

        User.Save(true);
        SaveableObject.Init();

        OpenCompletedGUI(() => CGame.Instance.ChangeApplicationLevel((CGame.eApplicationLevel)SceneManager.GetActiveScene().buildIndex));
    }

    public void OnRestart()
    {
        SoundManager.Instance.PlayGUITap();
        User.watchingvideo = false;
        AskUser("restart");
    }

    /// <summary>
    /// Players without the fuel purchase must confirm in a dialog; its second callback performs the
    /// restart and the first does nothing.
    /// </summary>
    public void GoRestart()
    {
        if (!User.HasIAP_fuel)
        {
            CGame.popupLayer.ShowDialogGUI(Localization.Localize("RESTART_TITLE"), Localization.Localize("RESTART_DESC"), () => { }, () =>
            {
                restart();

            }, Localization.Localize("back"), Localization.Localize("restart"), DialogGUI.eDialogType.none);
        }
        else
        {
            restart();
        }
    }

    public void OnMenu()
    {
        SoundManager.Instance.PlayGUIBack();
        User.watchingvideo = false;
        AskUser("menu");
    }

    public void GoMenu()
    {
        User.ShowMissionSelect = true;
        SaveableObject.Init();

        OpenCompletedGUI(() => CGame.Instance.ChangeApplicationLevel(CGame.eApplicationLevel.menu));
    }

    /// <summary>
    /// Checks are ordered. The first rate prompt wins (nextRateAsk 0). Next comes the notification
    /// prompt when no lives are left. Then a rate prompt every fifth rateasktimes beyond ActLevel
    /// 4. Only if none of these apply does it navigate directly. The rate popup receives the button
    /// name; the notification popup receives none.
    /// </summary>
    private void AskUser(string button)
    {
        if (User.nextRateAsk == 0 && User.askForRate)
        {
            CGame.popupLayer.ShowRateGUI(button);
        }
        else if (User.askedForNotification && User.Lifes < 1)
        {
            CGame.popupLayer.ShowNotificationGUI();
        }
        else if (User.askForRate && User.rateasktimes % 5 == 0 && User.ActLevel > 4)
        {
            CGame.popupLayer.ShowRateGUI(button);
        }
        else if (button == "menu")
        {
            GoMenu();
        }
        else if (button == "restart")
        {
            GoRestart();
        }
    }

    public void OnRewardDouble()
    {
        SoundManager.Instance.PlayGUITap();
        // User.watchingvideo blocks a second ad from starting while one is still running. The
        // payout arrives through OnVideoFinished.
        if (PluginManager.ads != null && PluginManager.ads.IsVideoAdAvailable() && !User.watchingvideo)
        {
            User.watchingvideo = true;
            PluginManager.ads.ShowVideoAd();
        }
    }

    void OnVirtualCurrencyEarned(int ammount)
    {
        Debug.Log("results virtual currency earned");
    }

    /// Called when a video has finished playing and is ready to pay out a reward.
    void OnVideoFinished()
    {
        Debug.Log("results reward callback");
        // Sets the count-up target to twice the result and credits _result.coins, then saves at
        // once so the payout persists.
        targetCoins = _result.coins * 2;
        User.RegisterCoin(_result.coins);
        User.watchingvideo = false;
        User.Save(true);
        btn_double.gameObject.SetActive(false);
    }


    void OnVideoCancelled()
    {
        Debug.Log("results cancelled callback");
        User.watchingvideo = false;
        btn_double.gameObject.SetActive(false);
    }

    public void OnNext()
    {
        User.watchingvideo = false;
        SaveableObject.Init();
        SoundManager.Instance.PlayGUITap();
        // Finds the next mission by level plus one. Nothing happens when no such mission exists or
        // when it is still locked.
        Mission nextMission = GameSettings.GetMission(_result.mission.Level + 1);
        if (nextMission != null)
        {

            if (User.IsMissionUnlocked(nextMission.Level))
            {

                OpenCompletedGUI(() => CGame.Instance.ChangeApplicationLevel(nextMission.AppLevel));
            }
            else
            {
                Logger.Log("not locked");
            }
        }
        else
        {
            Logger.Log("no more missions");
        }
    }


    public void OnBuyIAPDoubleReward()
    {
        SoundManager.Instance.PlayGUITap();

        // Handlers are added on every tap. Each outcome handler removes all three, and OnDestroy
        // removes them too.
        PluginManager.iap.OnPurchaseSuccess += OnPurchaseSuccess;
        PluginManager.iap.OnPurchaseFailed += OnPurchaseFailed;
        PluginManager.iap.OnPurchaseCancelled += OnPurchaseCancelled;

        if (PluginManager.iap.IsAvailable())
        {
            PluginManager.iap.PurchaseProduct(eIAP.DoubleReward);
        }
        else
        {
            CGame.popupLayer.ShowStoreNotAvaliablePopup();
        }
    }

    private void OnPurchaseSuccess(eIAP id)
    {
        User.watchingvideo = false;
        if (id == eIAP.DoubleReward)
        {
            User.HasIAP_doublereward = true;
            // HasIAP_doublereward was set on the line before, so this always picks the doubled
            // amount.
            targetCoins = User.HasIAP_doublereward ? _result.coins * 2 : _result.coins;
            User.RegisterCoin(_result.coins);
            btn_double.gameObject.SetActive(false);
        }

        PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
        PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
        PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
    }

    private void OnPurchaseFailed(eIAP id, string text)
    {
        User.watchingvideo = false;
        CGame.popupLayer.CloseWaitGUI();
        CGame.popupLayer.ShowDialogGUI
            (
            Localization.Localize("PURCHASE"),
            string.Format(Localization.Localize("PURCHASE_FAILED"), text),
            () => { },
            null,
            Localization.Localize("OK"),
            string.Empty,
            DialogGUI.eDialogType.none
            );
        PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
        PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
        PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
    }

    private void OnPurchaseCancelled(eIAP id)
    {
        User.watchingvideo = false;
        CGame.popupLayer.CloseWaitGUI();
        CGame.popupLayer.ShowDialogGUI
            (
             Localization.Localize("PURCHASE"),
             Localization.Localize("PURCHASE_CANCELLED"),
            () => { },
            null,
            Localization.Localize("OK"),
            string.Empty,
            DialogGUI.eDialogType.none
            );
        PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
        PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
        PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
    }

    void Update()
    {
        base.Update();

        // The toggle only runs when both a helicopter and a weapon unlocked. Mathf.Abs(index - 1)
        // flips index between 0 and 1 every second of unscaled time.
        if (UnLockedText.Count > 1)
        {
            timer += Time.unscaledDeltaTime;

            if (timer >= 1.0f)
            {
                timer = 0;
                index = Mathf.Abs(index - 1);
                UnlockImage.sprite = UnlockedSprite[index];
                UnlockName.text = UnLockedText[index];
            }
        }
        // These are re-checked each frame, so button state follows video availability and a
        // purchase made elsewhere.
        btn_double.interactable = (PluginManager.ads != null && User.rewardvideoavailable && !User.HasIAP_doublereward);
        btn_iapdouble.gameObject.SetActive(!User.HasIAP_doublereward);

        if (coins != targetCoins)
        {
            // The count-up speed depends on the target. Below 1000 it climbs 400 per second, so
            // 500 takes 1.25 s. Below 10000 it climbs 4000 per second; otherwise 20000. The clamp
            // stops it exactly at targetCoins.
            int speed = targetCoins < 1000f ? 400 : targetCoins < 10000f ? 4000 : 20000;
            coins = Mathf.Clamp(coins + Time.unscaledDeltaTime * speed, coins, targetCoins);
            reward.text = ((int)coins).ToString();
        }
    }

    void OnDestroy()
    {
        base.OnDestroy();
        if (PluginManager.ads != null)
        {
            PluginManager.ads.OnVideoFinished -= OnVideoFinished;
            PluginManager.ads.OnVideoCancelled -= OnVideoCancelled;
            PluginManager.ads.OnVirtualCurrencyEarned -= OnVirtualCurrencyEarned;
        }

        if (PluginManager.iap != null)
        {
            PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
            PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
            PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
        }

    }

    /// <summary>
    /// coins is the value shown in the reward label, and targetCoins is the value Update counts it
    /// toward.
    /// </summary>
    private float coins;
    private float targetCoins;
}
