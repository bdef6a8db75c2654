// Stand-in for the store's native side: the Google Play Billing plugin of the Android build. There
// is no Play Store on these machines: it sells the season unlock in the sandbox and answers unpaid
// (no purchases; a purchase ends cancelled) unless a test's own call sets PurchaseOutcome.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Native
{
    /// <summary>
    /// One JSON request in, one JSON reply out, as the game's GooglePlayStoreBridge talks to the
    /// plugin. Request: <c>{action, product_id, obfuscated_account_id}</c> with action
    /// prepare | restore | purchase. Reply: <c>{status, message, product_id, price,
    /// transactions:[{token, pending}]}</c>, status ok | cancelled | error. A pending payment is an
    /// ok purchase whose transaction is pending, as Play Billing reports it.
    /// </summary>
    public static class PlayBillingPlugin
    {
        const string PackageName = "com.jalteren.detectivedeco";

        /// <summary>The in-app products this stand-in's Play Console knows, with their price labels.</summary>
        static readonly Dictionary<string, string> Products = new Dictionary<string, string>
        {
            ["com.jalteren.detectivedeco.seasonone"] = "$4.99"
        };

        static readonly object Gate = new object();
        static readonly List<Purchase> Purchases = new List<Purchase>();
        static PurchaseOutcome _purchaseOutcome = PurchaseOutcome.Cancelled;
        static int _nextOrder = 1;

        /// <summary>
        /// How purchases end from now on. Only tests set it; the game never does.
        /// </summary>
        public static PurchaseOutcome PurchaseOutcome
        {
            get { lock (Gate) return _purchaseOutcome; }
            set { lock (Gate) _purchaseOutcome = value; }
        }

        public static string Request(string requestJson)
        {
            BillingRequest request;
            try { request = JsonSerializer.Deserialize<BillingRequest>(requestJson ?? "", Json.Options); }
            catch (JsonException) { request = null; }
            if (request == null)
                return Error("The Google Play request could not be read.");

            lock (Gate)
            {
                if (!Products.TryGetValue(request.ProductId ?? "", out string price))
                    return Error("This unlock is not available from Google Play right now.");
                switch (request.Action)
                {
                    case "prepare":
                    case "restore":
                        // queryProductDetails + queryPurchases: the price and every purchase held.
                        return Ok(request.ProductId, price, Purchases.Where(p => p.ProductId == request.ProductId));
                    case "purchase":
                        if (_purchaseOutcome == PurchaseOutcome.Cancelled)
                            return Json.Write(new BillingReply { Status = "cancelled" });
                        bool pending = _purchaseOutcome == PurchaseOutcome.Pending;
                        string orderId = "GPA.0000-0000-0000-" + (_nextOrder++).ToString("00000");
                        var purchase = new Purchase
                        {
                            ProductId = request.ProductId,
                            Pending = pending,
                            Token = StandInToken.Jws(new
                            {
                                packageName = PackageName,
                                productId = request.ProductId,
                                orderId,
                                obfuscatedAccountId = request.ObfuscatedAccountId,
                                purchaseState = pending ? "PENDING" : "PURCHASED",
                                purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                            })
                        };
                        Purchases.Add(purchase);
                        return Ok(request.ProductId, price, new[] { purchase });
                    default:
                        return Error("Unknown Google Play request '" + request.Action + "'.");
                }
            }
        }

        static string Ok(string productId, string price, IEnumerable<Purchase> purchases) =>
            Json.Write(new BillingReply
            {
                Status = "ok",
                ProductId = productId,
                Price = price,
                Transactions = purchases.Select(p => new PurchaseProof { Token = p.Token, Pending = p.Pending }).ToArray()
            });

        static string Error(string message) =>
            Json.Write(new BillingReply { Status = "error", Message = message });

        sealed class Purchase
        {
            public string ProductId;
            public string Token;
            public bool Pending;
        }

        sealed class BillingRequest
        {
            public string Action { get; set; }
            public string ProductId { get; set; }
            public string ObfuscatedAccountId { get; set; }
        }

        sealed class BillingReply
        {
            public string Status { get; set; }
            public string Message { get; set; }
            public string ProductId { get; set; }
            public string Price { get; set; }
            public PurchaseProof[] Transactions { get; set; }
        }

        sealed class PurchaseProof
        {
            public string Token { get; set; }
            public bool Pending { get; set; }
        }
    }
}
