// Stand-in for the store's native side: how a purchase sheet ends in the StoreKit and Play Billing stand-ins.

namespace Native
{
    /// <summary>
    /// How the next purchase ends. There is no billing service on these machines, so the stores
    /// answer unpaid: Cancelled unless a test's own call sets another outcome.
    /// </summary>
    public enum PurchaseOutcome
    {
        Cancelled,
        Pending,
        Purchased
    }
}
