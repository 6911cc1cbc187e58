/*
 * Shows a purchase offer popup. Start fills five price labels from the purchase plugin and
 * activates one randomly chosen offer object. A buy button calls OnBuy, which closes the dialog,
 * attaches three result handlers to the plugin's events and starts the purchase, or shows a
 * store-unavailable popup if the store is not available. On success the handler grants rewards
 * through User and closes the offer popup. On failure or cancellation the handler closes the wait
 * popup, shows a message dialog and detaches all three handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameOfferGUI : GUIPopup
{
    [SerializeField]
    GameObject[] Offers;

    [SerializeField]
    Text IAP_label_hind_cp_fuel;
    [SerializeField]
    Text IAP_label_blockhawk;
    [SerializeField]
    Text IAP_label_hawkpack;
    [SerializeField]
    Text IAP_label_superpack;
    [SerializeField]
    Text IAP_label_hind;

    private void Start()
    {
        IAPProduct product = PluginManager.iap.GetIAPProduct(eIAP.HindFullCPFuel);
        // The currency is followed by a space only when it is longer than one character, so "$"
        // and "0.99" give "$0.99", while "USD" gives "USD 0.99".
        IAP_label_hind_cp_fuel.text = product.currency + (product.currency.Length > 1 ? " " : "") + product.price;
        product = PluginManager.iap.GetIAPProduct(eIAP.Blockhawk);
        IAP_label_blockhawk.text = product.currency + (product.currency.Length > 1 ? " " : "") + product.price;
        product = PluginManager.iap.GetIAPProduct(eIAP.HawkPack);
        IAP_label_hawkpack.text = product.currency + (product.currency.Length > 1 ? " " : "") + product.price;
        product = PluginManager.iap.GetIAPProduct(eIAP.SuperPack);
        IAP_label_superpack.text = product.currency + (product.currency.Length > 1 ? " " : "") + product.price;
        product = PluginManager.iap.GetIAPProduct(eIAP.Hind);
        // Unlike the four labels above, the Hind label always puts a space between currency and
        // price.
        IAP_label_hind.text = product.currency + " " + product.price;

        // show one random offer
        var shownOffer = Random.Range(0, Offers.Length);
        // With ints, Random.Range excludes its upper bound, so shownOffer is an index from 0 to
        // Length-1 and exactly one offer ends up active. With an empty array the loop does
        // nothing.
        for (int i = 0; i < Offers.Length; i++)
        {
            if (i == shownOffer)
            {
                Offers[i].SetActive(true);
            }
            else
            {
                Offers[i].SetActive(false);
            }
        }
    }
    #region IAP Callbacks

    public void OnBuy(int itemID)
    {
        // The button's int must match an eIAP value, because it is cast to the enum without a
        // check.
        eIAP item = (eIAP)itemID;
        User.watchingvideo = true;
        CGame.popupLayer.CloseDialogGUI();
        // The handlers are attached before PurchaseProduct is called, so a result raised during
        // that call is still received.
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
    }

    void OnPurchaseSuccess(eIAP id)
    {
        switch (id)
        {
            case eIAP.Hind:
                User.hasIAP_PremiumHelicopter = true;
                User.Lifes += 3;
                User.BuyHelicopter(HelicopterInfo.eType.Hind);
                break;

            case eIAP.HindFullCPFuel:
                // The 10000 coin bonus is paid only while at least one of the four flags is still
                // false. A user who already owns free save, fuel, checkpoints and the premium
                // helicopter gets no coins. Because the lines below set all four flags, buying any
                // of the three bundles a second time skips the bonus.
                if (!User.HasIAP_FreeSave || !User.HasIAP_fuel || !User.HasIAP_UnlockCheckpoints || !User.hasIAP_PremiumHelicopter)
                {
                    User.RegisterCoin(10000);
                }
                User.HasIAP_fuel = true;
                // The bundles set lives to 10, while the single helicopter purchases add 3 to the
                // current count.
                User.Lifes = 10;
                User.HasIAP_UnlockCheckpoints = true;
                User.hasIAP_PremiumHelicopter = true;
                User.BuyHelicopter(HelicopterInfo.eType.Hind);
                User.hasIAP_HindCPFuel = true;
                User.HasIAP_FreeSave = true;
                break;

            case eIAP.Blockhawk:
                User.hasIAP_PremiumHelicopter = true;
                User.Lifes += 3;
                User.BuyHelicopter(HelicopterInfo.eType.BlockHawk);
                break;

            // HawkPack grants the same flags and lives as HindFullCPFuel but calls BuyHelicopter
            // for neither helicopter.
            case eIAP.HawkPack:
                if (!User.HasIAP_FreeSave || !User.HasIAP_fuel || !User.HasIAP_UnlockCheckpoints || !User.hasIAP_PremiumHelicopter)
                {
                    User.RegisterCoin(10000);
                }
                User.HasIAP_fuel = true;
                User.Lifes = 10;
                User.HasIAP_UnlockCheckpoints = true;
                User.hasIAP_PremiumHelicopter = true;
                User.hasIAP_HindCPFuel = true;
                User.HasIAP_FreeSave = true;
                break;

            case eIAP.SuperPack:
                if (!User.HasIAP_FreeSave || !User.HasIAP_fuel || !User.HasIAP_UnlockCheckpoints || !User.hasIAP_PremiumHelicopter)
                {
                    User.RegisterCoin(10000);
                }
                User.HasIAP_fuel = true;
                User.Lifes = 10;
                User.HasIAP_UnlockCheckpoints = true;
                User.hasIAP_PremiumHelicopter = true;
                // SuperPack grants both the Hind and the BlockHawk.
                User.BuyHelicopter(HelicopterInfo.eType.Hind);
                User.BuyHelicopter(HelicopterInfo.eType.BlockHawk);
                User.hasIAP_HindCPFuel = true;
                User.HasIAP_FreeSave = true;
                break;

            default:
                // For an id without a case, the warning shows the enum value together with the id
                // that GameSettings holds for it.
                Logger.LogWarning("unknown iap item: " + id + " " + GameSettings.GetIAPItem(id).id);
                break;
        }
        // The popup is closed only on this success path. The failure and cancellation paths leave
        // it to the dialog shown there.
        ClosePopup();
    }

    void OnPurchaseFailed(eIAP id, string text)
    {
        CGame.popupLayer.CloseWaitGUI();
        // The localized PURCHASE_FAILED text is a format string, and the plugin's error text fills
        // its first placeholder. The OK callback is empty, so closing the dialog does nothing
        // further.
        CGame.popupLayer.ShowDialogGUI(Localization.Localize("PURCHASE"),string.Format(Localization.Localize("PURCHASE_FAILED"),text),
            () => { }, null, Localization.Localize("OK"), "", DialogGUI.eDialogType.none);
        PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
        PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
        PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
    }


    void OnPurchaseCancelled(eIAP id)
    {
        CGame.popupLayer.CloseWaitGUI();
        CGame.popupLayer.ShowDialogGUI(Localization.Localize("PURCHASE"), Localization.Localize("PURCHASE_CANCELLED"),
            () => { }, null, Localization.Localize("OK"), "", DialogGUI.eDialogType.none);
        PluginManager.iap.OnPurchaseSuccess -= OnPurchaseSuccess;
        PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailed;
        PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelled;
    }
    #endregion

    public void ClosePopup()
    {
        CGame.popupLayer.CloseOfferGUI();
    }
}
