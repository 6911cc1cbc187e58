// Stand-in for the app store's billing service (not a real store): it knows the game's products with a price each,
// answers every purchase unpaid (failed), and restores nothing since it sells nothing.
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

        public static string GetPrice(string productId)
        {
            string price;
            return prices.TryGetValue(productId, out price) ? price : null;
        }

        /// <summary>Answers later with failed(id, error); paid is never called.</summary>
        public static void Purchase(string productId, Action<string> paid, Action<string, string> failed)
        {
            string error = !Available ? "Store not available" : !prices.ContainsKey(productId) ? "Unknown product" : "Payment declined";
            ServiceCallbacks.Post(() => failed(productId, error));
        }

        /// <summary>Nothing was sold here, so nothing is restored.</summary>
        public static void Restore(Action<string> restored)
        {
        }
    }
}
