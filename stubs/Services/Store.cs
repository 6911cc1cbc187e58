// Stand-in for the app store's billing service (not a real store): it knows the game's products with a price each,
// answers every purchase unpaid (failed) unless a test has called LetNextPurchaseThrough, and restores only what it sold.
using System;
using System.Collections.Generic;

namespace Services
{
    public static class Store
    {
        public const string Currency = "USD";
        public static bool Available = true;

        static readonly Dictionary<string, string> prices = new Dictionary<string, string>
        {
            { "CoinPack1", "0.99" }, { "CoinPack2", "2.99" }, { "CoinPack3", "4.99" }, { "CoinPack4", "9.99" },
            { "NoAds", "2.99" }, { "DoubleReward", "1.99" }, { "Fuel", "2.99" }, { "Checkpoint", "1.99" },
            { "CheckpoinSave", "0.99" }, { "Blockhawk", "2.99" }, { "Hind", "3.99" }, { "HawkPack", "4.99" },
            { "HindFullCPFuel", "6.99" }, { "SuperPack", "9.99" },
        };
        static readonly List<string> sold = new List<string>();
        static bool letNextThrough;

        /// <summary>Test hook: the next purchase is paid.</summary>
        public static void LetNextPurchaseThrough()
        {
            letNextThrough = true;
        }

        public static string GetPrice(string productId)
        {
            string price;
            return prices.TryGetValue(productId, out price) ? price : null;
        }

        /// <summary>Answers later with paid(id) or failed(id, error).</summary>
        public static void Purchase(string productId, Action<string> paid, Action<string, string> failed)
        {
            string error = !Available ? "Store not available" : !prices.ContainsKey(productId) ? "Unknown product" : letNextThrough ? null : "Payment declined";
            if (error == null)
            {
                letNextThrough = false;
                if (!productId.StartsWith("CoinPack"))
                {
                    sold.Add(productId); // coin packs are consumed, the rest can be restored
                }
                ServiceCallbacks.Post(() => paid(productId));
            }
            else
            {
                ServiceCallbacks.Post(() => failed(productId, error));
            }
        }

        /// <summary>Answers later with restored(id) for each non-consumable sold here.</summary>
        public static void Restore(Action<string> restored)
        {
            foreach (string id in sold.ToArray())
            {
                ServiceCallbacks.Post(() => restored(id));
            }
        }
    }
}
