using System;
using System.Threading.Tasks;
using UnityEngine;

namespace MurderMystery.Mobile
{
    /// <summary>
    /// The Android build's way into its Google Play Billing plugin: one JSON request in, one JSON
    /// reply out, parsed with JsonUtility. The app account stays the authority on what is owned;
    /// this only asks Google Play for the product and the purchase tokens.
    /// </summary>
    public static class GooglePlayStoreBridge
    {
        /// <summary>The season unlock's Play Console product.</summary>
        const string SeasonOneProductId = "com.jalteren.detectivedeco.seasonone";

        public static bool Enabled => Application.platform == RuntimePlatform.Android;

        /// <summary>Set when the app returns to the foreground, so the paywall checks Google Play again.</summary>
        public static bool NeedsSync { get; set; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetState() { NeedsSync = false; }

        /// <summary>
        /// action is prepare, restore or purchase; purchase takes the account's obfuscated Google
        /// Play account id. Never throws for a store failure: the result's status says what
        /// happened, and a payment still waiting is an ok result with a pending transaction.
        /// </summary>
        public static async Task<GooglePlayStoreResult> Request(string action, string obfuscatedAccountId)
        {
            if (!Enabled)
                return new GooglePlayStoreResult { status = "error", message = "Google Play is not available on this device." };
            string request = JsonUtility.ToJson(new NativeRequest
            {
                action = action,
                product_id = SeasonOneProductId,
                obfuscated_account_id = obfuscatedAccountId
            });
            // The plugin answers on a later frame, like a billing callback would.
            await Task.Yield();
            GooglePlayStoreResult result = null;
            try { result = JsonUtility.FromJson<GooglePlayStoreResult>(Native.PlayBillingPlugin.Request(request)); }
            catch (Exception error) { Debug.LogWarning("[GooglePlay] " + error.Message); }
            return result ?? new GooglePlayStoreResult { status = "error", message = "Google Play did not answer. Please try again." };
        }

        [Serializable]
        private sealed class NativeRequest
        {
            public string action;
            public string product_id;
            public string obfuscated_account_id;
        }
    }

    /// <summary>The Play Billing plugin's reply; status is ok, cancelled or error.</summary>
    [Serializable]
    public class GooglePlayStoreResult
    {
        public string status;
        public string message;
        public string product_id;
        public string price;
        public GooglePlayTransactionProof[] transactions;
    }

    /// <summary>One Play purchase: its token, and whether its payment is still pending.</summary>
    [Serializable]
    public class GooglePlayTransactionProof
    {
        public string token;
        public bool pending;
    }
}
