/*
 * Drives the shop popup. Init fills the lives, coins and store price labels once, and Update keeps
 * the life-buying buttons, coin count, refill timer and lives label current every frame. refresh
 * swaps each price for its owned marker after purchases. Purchase buttons subscribe the three
 * store callbacks before asking the store to buy, and whichever callback fires removes all three,
 * so handlers do not pile up across attempts. Video rewards go through videofinished, which grants
 * coins or a life depending on the freeCoinForAd flag set by the button that started the video.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopPopupGUI : GUIPopup
{
	/// <summary>
	/// Coin cost of the three-life purchase, read from User once in Init and used by both the price
	/// label in Update and OnBuyFuelCoins5.
	/// </summary>
	int							LifePrice;
	
	public Button				LifeBuy1;
	public Button				LifeBuy5;
	public Button 				LifeBuyEndless;

	public Text					LifePriceLabel1;
	public Text					LifePriceLabel5;
	public Text LifePriceLabelEndless;
	public GameObject			restoreFeature;
	
	
	public GameObject 			cp_on;
	public GameObject 			cp_off;

	public GameObject 			remove_ads_on;
	public GameObject 			remove_ads_off;
	public GameObject 			remove_ads_on_led;
	public GameObject 			remove_ads_off_led;

	public GameObject 			hind;
	public GameObject 			freedomPack;

	public GameObject buy_lives;
	

	[Space(8)]
	public Text					actLifes;
	public Text					Money;
	public Text					Timeleft;
	
	[Space(8)]
	public GameObject 			only;
	public Text					IAP_label_pack1, IAP_label_pack2, IAP_label_pack3, IAP_label_pack4;
	public Text					IAP_label_fuel, IAP_label_checkpoints, IAP_label_hind, IAP_label_hind_cp_fuel, IAP_label_free_save;
	public Text					IAP_label_blockhawk, IAP_label_hawkpack, IAP_label_superpack;

	[Space(8)]
	public GameObject			hindPrice;
	public GameObject			hindPipa;
	public GameObject			freedomPrice;
	public GameObject			freedomPipa;
	public GameObject			iapFuelMoney;
	public GameObject			fuelPipa;

	[Space(8)]
	public GameObject			offerwall_button;
	public Text					offerwall_label;
	
	/// <summary>
	/// Last values written to the labels, so Update rewrites text only when the User values change.
	/// </summary>
	int							currentLifes;
	int							currentCoins;
	/// <summary>
	/// Set by OnOfferWall so that the next finished video pays coins instead of a life.
	/// </summary>
	bool						freeCoinForAd;
	bool						restore;

	private void refresh()
	{
		// Owning either the premium helicopter or the combined pack counts as having the
		// helicopter, so its price gives way to the marker.
		hindPrice.SetActive(!User.hasIAP_PremiumHelicopter && !User.hasIAP_HindCPFuel);
		hindPipa.SetActive(User.hasIAP_PremiumHelicopter || User.hasIAP_HindCPFuel);

		freedomPrice.SetActive(!User.hasIAP_HindCPFuel);
		freedomPipa.SetActive(User.hasIAP_HindCPFuel);

		// Either fuel purchase disables the endless-lives button component.
		LifeBuyEndless.enabled = !(User.hasIAP_HindCPFuel || User.HasIAP_fuel);
		fuelPipa.SetActive(User.HasIAP_fuel || User.hasIAP_HindCPFuel);
		iapFuelMoney.SetActive(!User.HasIAP_fuel && !User.hasIAP_HindCPFuel);
		
		// Runs after the offerwall check in Init, so on open the button's visibility follows video
		// availability, matching OnOfferWall, which plays a video.
		offerwall_button.SetActive(PluginManager.ads != null && PluginManager.ads.IsVideoAdAvailable());
	}

	public void Init()
	{
		LifePrice = User.LifePrice;
		InitOkButtons(null, OnClose);
		
		currentLifes = User.Lifes;
		actLifes.text = currentLifes + "/" + User.MaxLifes;
		currentCoins = User.coins;
		Money.text = currentCoins.ToString();
		restoreFeature.SetActive(Application.platform != RuntimePlatform.Android);
		
		if(PluginManager.iap != null)
		{
			IAPProduct product = PluginManager.iap.GetIAPProduct(eIAP.CoinPack1);
			// A space follows the currency only when it is longer than one character: currency USD
			// with price 0.99 gives "USD 0.99", while $ gives "$0.99".
			IAP_label_pack1.text = product.currency + (product.currency.Length > 1 ? " " : string.Empty) + product.price;
			
			product = PluginManager.iap.GetIAPProduct(eIAP.CoinPack2);
			IAP_label_pack2.text = product.currency + (product.currency.Length > 1 ? " " : string.Empty) + product.price;
			
			product = PluginManager.iap.GetIAPProduct(eIAP.CoinPack3);
			IAP_label_pack3.text = product.currency + (product.currency.Length > 1 ? " " : string.Empty) + product.price;
			
			product = PluginManager.iap.GetIAPProduct(eIAP.CoinPack4);
			IAP_label_pack4.text = product.currency + (product.currency.Length > 1 ? " " : string.Empty) + product.price;
			
			product = PluginManager.iap.GetIAPProduct(eIAP.Fuel);
			IAP_label_fuel.text = product.currency + (product.currency.Length > 1 ? " " : string.Empty) + product.price;
			
			product = PluginManager.iap.GetIAPProduct(eIAP.Checkpoint);
			IAP_label_checkpoints.text = product.currency + (product.currency.Length > 1 ? " " : string.Empty) + product.price;
			
			product = PluginManager.iap.GetIAPProduct(eIAP.HindFullCPFuel);
			IAP_label_hind_cp_fuel.text = product.currency + (product.currency.Length > 1 ? " " : string.Empty) + product.price;

			product = PluginManager.iap.GetIAPProduct(eIAP.Blockhawk);
			IAP_label_blockhawk.text = product.currency + (product.currency.Length > 1 ? " " : string.Empty) + product.price;

			product = PluginManager.iap.GetIAPProduct(eIAP.HawkPack);
			IAP_label_hawkpack.text = product.currency + (product.currency.Length > 1 ? " " : string.Empty) + product.price;

			product = PluginManager.iap.GetIAPProduct(eIAP.SuperPack);
			IAP_label_superpack.text = product.currency + (product.currency.Length > 1 ? " " : string.Empty) + product.price;

			product = PluginManager.iap.GetIAPProduct(eIAP.Hind);
			// Unlike the other labels, this one always has a space. The only object shows just
			// when the whole text is at most five characters, so "$ 4.99" (six characters) hides
			// it.
			string hindprice = product.currency + " " + product.price;
			only.SetActive(hindprice.Length <= 5);
			IAP_label_hind.text = hindprice;			
		}

		offerwall_label.text = Localization.Localize("Free_coins");
		offerwall_button.SetActive(PluginManager.ads != null && PluginManager.ads.IsOfferwallAvailable());

		refresh();
	}

	public void OnOfferWall()
	{
		// The watchingvideo check keeps a second video from starting while one is marked as
		// playing.
		if(PluginManager.ads != null && PluginManager.ads.IsVideoAdAvailable() && !User.watchingvideo)
		{
			PluginManager.ads.OnVideoFinished += videofinished;
			freeCoinForAd = true;
			PluginManager.ads.ShowVideoAd();
		}
	}
		

	public void OnBuyCoinPack(string id)
	{
		SoundManager.Instance.PlayGUITap();
		
		IAPItem item = GameSettings.GetIAPItem(id);
		
		if(item != null)
		{
			// Coins are credited from the settings entry for the id. An unknown id changes nothing
			// and only writes a log line.
			User.coins += item.ammount;
			User.Save(true);
		}
		else
		{
			Logger.Log("NO IAP ITEM: " + id);
		}
	}
	
	public void OnBuyLifeVideo()
	{
		SoundManager.Instance.PlayGUITap();
		
		IncreaseLifes(1);
	}
	
	public void OnBuyNoAds()
	{
		SoundManager.Instance.PlayGUITap();
		
		if(PluginManager.iap.IsAvailable())
		{
			// Handlers are attached before the purchase call so that a callback raised during it
			// still reaches this popup.
			PluginManager.iap.OnPurchaseSuccess += OnPurchaseSuccess;
			PluginManager.iap.OnPurchaseFailed += OnPurchaseFailed;
			PluginManager.iap.OnPurchaseCancelled += OnPurchaseCancelled;
			PluginManager.iap.PurchaseProduct(eIAP.NoAds);
		}
		else
		{
			CGame.popupLayer.ShowStoreNotAvaliablePopup();
		}
	}
	
	void OnPurchaseSuccess(eIAP id)
	{
		refresh();
		
		PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
		PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
		PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
	}
	
	void OnPurchaseFailed(eIAP id, string text)
	{
		refresh();
		
		// Failure and cancellation both close the wait screen and show an OK-only dialog, while
		// success only refreshes.
		CGame.popupLayer.CloseWaitGUI();
		CGame.popupLayer.ShowDialogGUI(Localization.Localize("PURCHASE"), string.Format(Localization.Localize("PURCHASE_FAILED"), text), delegate{}, null, Localization.Localize("OK"), string.Empty);
		
		PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
		PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
		PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
	}
	
	void OnPurchaseCancelled(eIAP id)
	{
		refresh();
		
		CGame.popupLayer.CloseWaitGUI();
		CGame.popupLayer.ShowDialogGUI(Localization.Localize("PURCHASE"), Localization.Localize("PURCHASE_CANCELLED"), delegate{}, null, Localization.Localize("OK"), string.Empty);
		
		PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
		PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
		PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
	}
	
	public void OnBuyFuelVideo()
	{
		SoundManager.Instance.PlayGUITap();
		
		if(PluginManager.ads != null && PluginManager.ads.IsVideoAdAvailable() && !User.watchingvideo)
		{
			User.watchingvideo = true;
			PluginManager.ads.OnVideoFinished += videofinished;
			PluginManager.ads.ShowVideoAd();
		}
	}
	
	void videofinished()
	{
		// The flag is cleared first in both branches so that another video can be requested.
		User.watchingvideo = false;
		if(freeCoinForAd)
		{
			freeCoinForAd = false;
			User.RegisterCoin(500);
			// The coin branch detaches and returns early, so it skips the notification prompt
			// below.
			PluginManager.ads.OnVideoFinished -= videofinished;
			return;
		}
		else
		{
			IncreaseLifes(1);			
			// Analytics uses the running mission's level and falls back to the menu level when
			// there is no game manager or mission.
			if(CGame.gameManager != null)
			{
				if(CGame.gameManager.mission != null)
				{
					UserAnalytics.MissionVideoAds(CGame.gameManager.mission.AppLevel, 4);
				}
				else
				{
					UserAnalytics.MissionVideoAds(CGame.eApplicationLevel.menu, 4);
				}
			}
			else
			{
				UserAnalytics.MissionVideoAds(CGame.eApplicationLevel.menu, 4);
			}
			
		}

		PluginManager.ads.OnVideoFinished -= videofinished;

		if(User.askedForNotification)
		{
			CGame.popupLayer.ShowNotificationGUI();
		}
	}
	
	public void OnBuyFuelCoins5()
	{
		SoundManager.Instance.PlayGUITap();
		
		// SpendCoins decides whether the player can afford it. When it fails, nothing changes and
		// only a log line is written.
		if(User.SpendCoins(LifePrice))
		{
			IncreaseLifes(3);
			UserAnalytics.BoughtFuelWithCoinsEvent();
			
			if(User.askedForNotification)
			{
				CGame.popupLayer.ShowNotificationGUI();
			}
		}
		else
		{
			Logger.Log("Insufficient funds");
		}
	}
	
	public void OnBuy(int item)
	{
		// Already-owned items return before the tap sound, so the button does nothing.
		if(item == 0 && User.isHelicopterOwned(HelicopterInfo.eType.Hind)) 	return;
		if(item == 8 && User.hasIAP_HindCPFuel) 							return;
		if(item == 11 && User.isHelicopterOwned(HelicopterInfo.eType.BlockHawk)) 	return;
		if(item == 12 && User.hasIAP_HindCPFuel) 							return;

		SoundManager.Instance.PlayGUITap();

		// Items 0 and 7 first show a dialog. Confirming calls BuySmaller, and backing out does
		// nothing.
		if(item == 0 || item == 7)	// hind || freedom pack
		{
			CGame.popupLayer.ShowDialogGUI(
				Localization.Localize("Item_in_bigger_pack_title"),
				Localization.Localize("Item_in_bigger_pack_freedom"),
				delegate{ BuySmaller(item); },
				delegate{ },
				Localization.Localize("BUYANWAY"),
				Localization.Localize("back"),
				DialogGUI.eDialogType.coins);
		}
		else
		{
			if(PluginManager.iap.IsAvailable())
			{
				PluginManager.iap.OnPurchaseSuccess += OnPurchaseSuccess;
				PluginManager.iap.OnPurchaseFailed += OnPurchaseFailed;
				PluginManager.iap.OnPurchaseCancelled += OnPurchaseCancelled;
				// The int is cast straight to eIAP, so button ids must match the enum values.
				PluginManager.iap.PurchaseProduct((eIAP)item);				
			}
			else
			{
				CGame.popupLayer.ShowStoreNotAvaliablePopup();
			}
			// This refresh reflects state at request time. The callbacks refresh again once the
			// store answers.
			refresh();
		}
	}
	
	void BuySmaller(int item)
	{
		// The confirming dialog is closed before the store flow starts.
		CGame.popupLayer.CloseDialogGUI();

		if(PluginManager.iap.IsAvailable())
		{
			PluginManager.iap.OnPurchaseSuccess += OnPurchaseSuccess;
			PluginManager.iap.OnPurchaseFailed += OnPurchaseFailed;
			PluginManager.iap.OnPurchaseCancelled += OnPurchaseCancelled;
			PluginManager.iap.PurchaseProduct((eIAP)item);
		}
		else
		{
			CGame.popupLayer.ShowStoreNotAvaliablePopup();
		}
		refresh();
	}
	
	public void OnRestore()
	{
		SoundManager.Instance.PlayGUITap();
		
		restore = true;
		
		// Restored items are reported through the same success, failure and cancel handlers.
		PluginManager.iap.RestorePurchase();
		PluginManager.iap.OnPurchaseSuccess += OnPurchaseSuccess;
		PluginManager.iap.OnPurchaseFailed += OnPurchaseFailed;
		PluginManager.iap.OnPurchaseCancelled += OnPurchaseCancelled;
	}
	
	public void OnClose()
	{
		User.watchingvideo = false;

		SoundManager.Instance.PlayGUIBack();
		
		// When the shop was opened from the out-of-fuel screen, that screen is shown again before
		// the shop closes, and the flag is cleared so this happens once.
		if(User.openfromoof)
		{
			User.openfromoof = false;
			CGame.popupLayer.ShowOutOfFuelGUI();
		}
		
		CGame.popupLayer.CloseShopPopupGUI();
	}
	
	
	void IncreaseLifes(int ammount = 1)
	{
		// The lower bound is the current count, so lives never drop. With 8 of 10 lives, adding 3
		// gives 11, which is clamped to 10.
		User.Lifes = Mathf.Clamp(User.Lifes + ammount, User.Lifes, User.MaxLifes);
		User.Save(true);
	}
	
	void Update()
	{
		base.Update();
		
		// The one-life video button needs no fuel purchase, an ads manager, a ready reward video
		// and fewer than 10 lives.
		LifeBuy1.interactable = !User.HasIAP_fuel && !User.hasIAP_HindCPFuel && PluginManager.ads != null && User.rewardvideoavailable && User.Lifes < 10;
		// The three-life coin button needs no fuel purchase and at most 7 lives. Its price shows
		// black when affordable, red when not, and grey when the button is off.
		if(!User.HasIAP_fuel && !User.hasIAP_HindCPFuel && User.Lifes <= 7)
		{
			LifePriceLabel5.text = LifePrice.ToString();
			LifePriceLabel5.color = (LifePrice <= User.coins ? Color.black : Color.red);
			LifeBuy5.interactable = true;
		}
		else
		{
			LifePriceLabel5.text = LifePrice.ToString();
			LifePriceLabel5.color = Color.gray;
			LifeBuy5.interactable = false;
		}

		if(currentCoins != User.coins)
		{
			currentCoins = User.coins;
			Money.text = currentCoins.ToString();
		}
		
		if(!User.HasIAP_fuel)
		{
			// Counter is read as seconds, so 125 shows as "02:05".
			int minutes = (int)TimeManager.Instance.Counter / 60;
			int seconds = (int)TimeManager.Instance.Counter % 60;
			
			Timeleft.text = string.Format("{0:00}:{1:00}", minutes, seconds);
			// Uses the count cached at the last label update, which the block below refreshes
			// later in this frame.
			Timeleft.transform.parent.gameObject.SetActive(currentLifes != User.MaxLifes);
		}
		else if(Timeleft.transform.parent.gameObject.activeInHierarchy)
		{
			Timeleft.transform.parent.gameObject.SetActive(false);

		}
		if(User.HasIAP_fuel)
		{
			// With the fuel purchase, the count is replaced by a fixed symbol.
			actLifes.text = "§";
			actLifes.color = Color.white;
		}
		else if(currentLifes != User.Lifes)
		{
			currentLifes = User.Lifes;
			actLifes.text = currentLifes + "/" + User.MaxLifes;
			// Red at zero lives, yellow for one to three, white otherwise.
			actLifes.color = (currentLifes == 0 ? Color.red : (currentLifes <= 3 ? Color.yellow : Color.white));
		}        
    }
}
