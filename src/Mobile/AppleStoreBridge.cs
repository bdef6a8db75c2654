using System;
using System.Threading.Tasks;
using UnityEngine;

namespace MurderMystery.Mobile
{
    /// <summary>
    /// The iOS build's way into its StoreKit plugin: one JSON request in, one JSON reply out,
    /// parsed with JsonUtility. The app account stays the authority on what is owned; this only
    /// asks the App Store for the product, the signed app transaction and signed purchases.
    /// </summary>
    public static class AppleStoreBridge
    {
        /// <summary>The season unlock's App Store product.</summary>
        const string SeasonOneProductId = "com.jalteren.detectivedeco.seasonone";

        public static bool Enabled => Application.platform == RuntimePlatform.IPhonePlayer;

        /// <summary>
        /// True until a full store pass has been verified with the account, so the paywall knows to
        /// check the App Store again.
        /// </summary>
        public static bool NeedsSync { get; set; } = true;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetState() { NeedsSync = true; }

        /// <summary>
        /// action is prepare, restore, purchase or finish. purchase takes the account's app
        /// account token, finish the id of a transaction the server has verified. Never throws
        /// for a store failure: the result's status says what happened.
        /// </summary>
        public static async Task<AppleStoreResult> Request(string action, string appAccountToken = null,
            string transactionId = null)
        {
            if (!Enabled)
                return new AppleStoreResult { status = "error", message = "The App Store is not available on this device." };
            string request = JsonUtility.ToJson(new NativeRequest
            {
                action = action,
                product_id = SeasonOneProductId,
                app_account_token = appAccountToken,
                transaction_id = transactionId
            });
            // The plugin answers on a later frame, like a StoreKit callback would.
            await Task.Yield();
            AppleStoreResult result = null;
            try { result = JsonUtility.FromJson<AppleStoreResult>(Native.StoreKitPlugin.Request(request)); }
            catch (Exception error) { Debug.LogWarning("[AppleStore] " + error.Message); }
            return result ?? new AppleStoreResult { status = "error", message = "The App Store did not answer. Please try again." };
        }

        [Serializable]
        private sealed class NativeRequest
        {
            public string action;
            public string product_id;
            public string app_account_token;
            public string transaction_id;
        }
    }

    /// <summary>The StoreKit plugin's reply; status is ok, pending, cancelled or error.</summary>
    [Serializable]
    public class AppleStoreResult
    {
        public string status;
        public string message;
        public string product_id;
        public string price;
        public string environment;
        public string app_transaction;
        public AppleTransactionProof[] transactions;
    }

    /// <summary>One signed StoreKit transaction.</summary>
    [Serializable]
    public class AppleTransactionProof
    {
        public string id;
        public string jws;
    }
}
