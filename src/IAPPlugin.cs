/*
 * Adapts the Store service to eIAP values: each product is addressed by its enum name, and
 * purchase and restore results come back through events that are raised only when someone has
 * subscribed. A successful purchase and each restored product both go through Paid, so subscribers
 * see them alike.
 */
using System;
using Services;

namespace LS.P31
{
    /// <summary>The store: products are named after eIAP; answers arrive as events.</summary>
    public class IAPPlugin
    {
        public event Action<eIAP> OnPurchaseSuccess;
        public event Action<eIAP, string> OnPurchaseFailed;
        public event Action<eIAP> OnPurchaseCancelled;
        public event Action OnProductsSet;

        public bool IsAvailable()
        {
            return Store.Available;
        }

        public IAPProduct GetIAPProduct(eIAP iap)
        {
            string price = Store.GetPrice(iap.ToString());
            // A product the store has no price for comes back as null rather than as an empty
            // product.
            return price == null ? null : new IAPProduct { currency = Store.Currency, price = price };
        }

        public void PurchaseProduct(eIAP iap)
        {
            Store.Purchase(iap.ToString(), id => Paid(iap), (id, error) =>
            {
                if (OnPurchaseFailed != null)
                {
                    OnPurchaseFailed(iap, error);
                }
            });
        }

        public void RestorePurchase()
        {
            Store.Restore(id => Paid((eIAP)Enum.Parse(typeof(eIAP), id)));
        }

        void Paid(eIAP iap)
        {
            if (OnPurchaseSuccess != null)
            {
                OnPurchaseSuccess(iap);
            }
        }
    }
}
