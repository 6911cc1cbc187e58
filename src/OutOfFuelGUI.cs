using Localizables;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Out-of-fuel popup that refills fuel through a rewarded video (1), coins (3) or the fuel IAP.
/// </summary>
public class OutOfFuelGUI : GUIPopup
{
        
        public Button LifeBuy1;
        public Button LifeBuy5;
        public Button LifeBuyEndless;
        
        public Text windowtitle;
        public Text buyfueltext;
        public Text LifePriceLabel5;
        public Text LifePriceLabelEndless;
        public Text IAP_label_fuel;
      public Text shoptext;
      public Text backtext;


        private int LifePrice;        
        
        public void Init()
        {
			// The coin price is captured once in Init. Later changes to User.LifePrice do not show
			// until Init runs again.
			LifePrice = User.LifePrice;
			
            windowtitle.text = Localization.Localize("NO_LIFES_TITLE");
            buyfueltext.text = Localization.Localize("BUY_FUEL");
            shoptext.text = Localization.Localize("SHOP");
            backtext.text = Localization.Localize("back");

            if(PluginManager.iap!=null)
            {
                IAPProduct product = PluginManager.iap.GetIAPProduct(eIAP.Fuel);
                // A space is added only when the currency text is longer than one character. For
                // example "€" gives "€0.99" and "USD" gives "USD 0.99".
                IAP_label_fuel.text = product.currency + (product.currency.Length > 1 ? " " : string.Empty) + product.price;
                
            }
            Refresh();
        }
        
        private void Refresh()
        {
			// The endless-fuel button and its price label are hidden once either fuel IAP is
			// owned.
			LifeBuyEndless.enabled = !(User.hasIAP_HindCPFuel || User.HasIAP_fuel);
			IAP_label_fuel.enabled = !(User.hasIAP_HindCPFuel || User.HasIAP_fuel);


        }
        
        // ***********************************************************************        
        ///<summary>
        /// upon call of this function, this popup closes itself and
        /// returns to where we came from
        ///</summary>
        // ***********************************************************************
        public void OnClose()
        {
            // Clears the flag and the video handler so that a video can be requested again after
            // the popup is reopened.
            User.watchingvideo = false;
            if (PluginManager.ads != null)
                PluginManager.ads.OnVideoFinished -= videofinished;
            SoundManager.Instance.PlayGUIBack();
            CGame.popupLayer.CloseOutOfFuelGUI();
        }


        public void OnShop()
        {
            SoundManager.Instance.PlayGUIBack();
            CGame.popupLayer.ShowShopPopupGUI();
            CGame.popupLayer.CloseOutOfFuelGUI();
            // The flag is set after the shop opens, so the shop can tell that it was entered from
            // this popup.
            User.openfromoof = true;
        }
        
        
        // ***********************************************************************        
        ///<summary>
        /// when this button is pressed a video ad is shown, if one is available;
        /// finishing it grants fuel
        ///</summary>
        // ***********************************************************************
        public void OnBuyFuelVideo()
        {
            SoundManager.Instance.PlayGUITap();
            // The watchingvideo flag stops a second tap from subscribing videofinished twice while
            // a video is still playing.
            if (PluginManager.ads != null && PluginManager.ads.IsVideoAdAvailable() && !User.watchingvideo)
            {
                User.watchingvideo = true;
                PluginManager.ads.OnVideoFinished += videofinished;
                PluginManager.ads.ShowVideoAd();

            }

        }

        private void videofinished()
        {
            User.watchingvideo = false;
            IncreaseLifes();
            UserAnalytics.MissionVideoAds(CGame.gameManager.mission.AppLevel, 4);
            // Unsubscribes after the first finished video, so a later video from elsewhere does
            // not grant fuel through this popup.
            PluginManager.ads.OnVideoFinished -= videofinished;
            
            if(User.askedForNotification)
                CGame.popupLayer.ShowNotificationGUI();
            
            CGame.popupLayer.CloseOutOfFuelGUI();
            
        }
        
        public void OnBuyFuelCoins5()
        {
            SoundManager.Instance.PlayGUITap();
            // SpendCoins reports whether the payment went through. Fuel is granted only on
            // success; otherwise the player is offered the shop.
            if (User.SpendCoins(LifePrice))
            {
                // Adds 3 fuel, although the method name says 5.
                IncreaseLifes(3);
                
                UserAnalytics.BoughtFuelWithCoinsEvent();

                if (User.askedForNotification)
                    CGame.popupLayer.ShowNotificationGUI();

                CGame.popupLayer.CloseOutOfFuelGUI();
            }
            else
            {
                CGame.popupLayer.ShowDialogGUI(
                    Localization.Localize("INSUFFICIENT_FUNDS_TITLE"),
                    Localization.Localize("INSUFFICIENT_FUNDS_DESCRIPTION"),
                    () =>
                    {
                        CGame.popupLayer.ShowShopPopupGUI();
                    },
                    () =>
                    {
                        return;
                    },
                    Localization.Localize("SHOP"),
                    Localization.Localize("back"),
                    DialogGUI.eDialogType.coins);
            }
        }
        
        // ***********************************************************************        
        ///<summary>
        /// when this button is pressed the infinite fuel iap is initiated and 
        /// this popup closes itself upon completion
        ///</summary>
        // ***********************************************************************        
        public void OnBuy()
        {
            SoundManager.Instance.PlayGUITap();


            // The handlers are attached only for a purchase that starts, and every purchase result
            // detaches all three, so no handler stays attached twice.
            if (PluginManager.iap != null && PluginManager.iap.IsAvailable())
            {
                PluginManager.iap.OnPurchaseSuccess += OnPurchaseSuccess;
                PluginManager.iap.OnPurchaseFailed += OnPurchaseFailed;
                PluginManager.iap.OnPurchaseCancelled += OnPurchaseCancelled;
                PluginManager.iap.PurchaseProduct(eIAP.Fuel);
            }
            else
            {
                CGame.popupLayer.ShowStoreNotAvaliablePopup();
            }
                
        }
        

        private void OnPurchaseSuccess(eIAP id)
        {
            if (id == eIAP.Fuel)
                User.HasIAP_fuel = true;
            
            Refresh();
            CGame.popupLayer.CloseWaitGUI();

            PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
            PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
            PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
            
            CGame.popupLayer.CloseOutOfFuelGUI();
        }
        
        // ***********************************************************************
        ///<summary>
        /// increases the lifes by the given amount, at most up to 10, and saves
        /// the user object
        ///</summary> 
        // ***********************************************************************       
        private void IncreaseLifes(int ammount=1)
        {
            // The lower bound is the current value, so fuel never decreases here, and the upper
            // bound caps it at 10. For example, 9 + 3 clamps to 10, and 12 stays at 12.
            User.Lifes=Mathf.Clamp(User.Lifes+ammount,User.Lifes,User.MaxLifes);
            User.Save(true);
        }

        // ***********************************************************************
        ///<summary>
        /// enables the video button and the coin purchase button only when they
        /// can be used, and colours the coin price by affordability
        ///</summary> 
        // ***********************************************************************
        private void Update()
        {
            base.Update();

            // The video button is enabled only while a reward video is available and fuel is below
            // the cap of 10.
            LifeBuy1.interactable = PluginManager.ads != null && User.rewardvideoavailable && User.Lifes < User.MaxLifes;

            // Coin purchases are allowed only up to 7 fuel, so the 3-fuel bundle can reach 10
            // without going over, and only when no fuel IAP is owned. The price turns red when the
            // player cannot afford it.
            if (!User.HasIAP_fuel && !User.hasIAP_HindCPFuel && User.Lifes <= 7)
            {
                LifePriceLabel5.text = LifePrice.ToString();
                LifePriceLabel5.color = LifePrice <= User.coins ? Color.black : Color.red;
                LifeBuy5.interactable = true;
            }
            else
            {
                LifePriceLabel5.text = LifePrice.ToString();
                LifePriceLabel5.color = Color.gray;
                LifeBuy5.interactable = false;
            }
        }

        // ***********************************************************************        
        ///<summary>
        /// refreshes the popup upon failed purchase. it also 
        /// deinitializes the different callbacks to prevent this function from
        /// being attached twice.
        ///</summary>  
        // ***********************************************************************        
        private void OnPurchaseFailed(eIAP id, string text)
        {
            Refresh();
            CGame.popupLayer.CloseWaitGUI();

			PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
            PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
            PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
        }


        // ***********************************************************************        
        ///<summary>
        /// refreshes the popup upon cancelled purchase. it also
        /// deinitializes the different callbacks to prevent this function from 
        /// being attached twice.
        ///</summary>      
        // ***********************************************************************         
        private void OnPurchaseCancelled(eIAP id)
        {
            Refresh();
            CGame.popupLayer.CloseWaitGUI();

            PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
            PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
            PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
            
        }
}
