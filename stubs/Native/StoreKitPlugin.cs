// Stand-in for the store's native side: the StoreKit plugin of the iOS build. There is no App Store
// on these machines: it sells the season unlock in the Sandbox environment and answers unpaid (no
// transactions; a purchase ends cancelled) unless a test's own call sets PurchaseOutcome.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Native
{
    /// <summary>
    /// One JSON request in, one JSON reply out, as the game's AppleStoreBridge talks to the plugin.
    /// Request: <c>{action, product_id, app_account_token, transaction_id}</c> with action
    /// prepare | restore | purchase | finish. Reply: <c>{status, message, product_id, price,
    /// environment, app_transaction, transactions:[{id, jws}]}</c>, status ok | pending |
    /// cancelled | error.
    /// </summary>
    public static class StoreKitPlugin
    {
        const string BundleId = "com.jalteren.detectivedeco";
        const string Environment = "Sandbox";

        /// <summary>The in-app products this stand-in's App Store knows, with their price labels.</summary>
        static readonly Dictionary<string, string> Products = new Dictionary<string, string>
        {
            ["com.jalteren.detectivedeco.seasonone"] = "$4.99"
        };

        static readonly object Gate = new object();
        static readonly List<Transaction> Transactions = new List<Transaction>();
        const string AppTransactionId = "7000000000000001";
        static PurchaseOutcome _purchaseOutcome = PurchaseOutcome.Cancelled;
        static long _nextTransactionId = 2000000000000001;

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
            StoreRequest request;
            try { request = JsonSerializer.Deserialize<StoreRequest>(requestJson ?? "", Json.Options); }
            catch (JsonException) { request = null; }
            if (request == null)
                return Error("The App Store request could not be read.");

            lock (Gate)
            {
                if (!Products.TryGetValue(request.ProductId ?? "", out string price))
                    return Error("This unlock is not available from the App Store right now.");
                switch (request.Action)
                {
                    case "prepare":
                        // Transaction.unfinished: purchases the app has not finished yet.
                        return Ok(request.ProductId, price, Transactions.Where(t => !t.Finished));
                    case "restore":
                        // AppStore.sync, then every purchase still owned.
                        return Ok(request.ProductId, price, Transactions);
                    case "purchase":
                        return Purchase(request, price);
                    case "finish":
                        var transaction = Transactions.FirstOrDefault(t => t.Id == request.TransactionId);
                        if (transaction == null)
                            return Error("That App Store transaction was not found.");
                        transaction.Finished = true;
                        return Json.Write(new StoreReply { Status = "ok" });
                    default:
                        return Error("Unknown App Store request '" + request.Action + "'.");
                }
            }
        }

        static string Purchase(StoreRequest request, string price)
        {
            switch (_purchaseOutcome)
            {
                case PurchaseOutcome.Pending:
                    // Ask to Buy: no transaction until someone approves it.
                    return Json.Write(new StoreReply { Status = "pending", ProductId = request.ProductId, Price = price });
                case PurchaseOutcome.Purchased:
                    string id = (_nextTransactionId++).ToString();
                    var transaction = new Transaction
                    {
                        Id = id,
                        Jws = StandInToken.Jws(new
                        {
                            transactionId = id,
                            originalTransactionId = id,
                            bundleId = BundleId,
                            productId = request.ProductId,
                            type = "Non-Consumable",
                            appAccountToken = request.AppAccountToken,
                            purchaseDate = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                            environment = Environment
                        })
                    };
                    Transactions.Add(transaction);
                    return Ok(request.ProductId, price, new[] { transaction });
                default:
                    return Json.Write(new StoreReply { Status = "cancelled", ProductId = request.ProductId, Price = price });
            }
        }

        static string Ok(string productId, string price, IEnumerable<Transaction> transactions) =>
            Json.Write(new StoreReply
            {
                Status = "ok",
                ProductId = productId,
                Price = price,
                Environment = Environment,
                AppTransaction = StandInToken.Jws(new
                {
                    bundleId = BundleId,
                    appTransactionId = AppTransactionId,
                    originalApplicationVersion = "1",
                    environment = Environment
                }),
                Transactions = transactions.Select(t => new TransactionProof { Id = t.Id, Jws = t.Jws }).ToArray()
            });

        static string Error(string message) =>
            Json.Write(new StoreReply { Status = "error", Message = message });

        sealed class Transaction
        {
            public string Id;
            public string Jws;
            public bool Finished;
        }

        sealed class StoreRequest
        {
            public string Action { get; set; }
            public string ProductId { get; set; }
            public string AppAccountToken { get; set; }
            public string TransactionId { get; set; }
        }

        sealed class StoreReply
        {
            public string Status { get; set; }
            public string Message { get; set; }
            public string ProductId { get; set; }
            public string Price { get; set; }
            public string Environment { get; set; }
            public string AppTransaction { get; set; }
            public TransactionProof[] Transactions { get; set; }
        }

        sealed class TransactionProof
        {
            public string Id { get; set; }
            public string Jws { get; set; }
        }
    }

    internal static class Json
    {
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        public static string Write<T>(T value) => JsonSerializer.Serialize(value, Options);
    }
}
