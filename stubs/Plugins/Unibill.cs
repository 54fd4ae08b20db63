// Stand-in for Unibill (in-app purchases): no catalogue; every purchase fails unpaid.
using System;

public enum UnibillState
{
    SUCCESS, SUCCESS_WITH_ERRORS, CRITICAL_ERROR
}

public class PurchasableItem
{
    public string Id;
    public string isoCurrencySymbol = "USD";
    public decimal priceInLocalCurrency;
}

namespace Unibill
{
    public enum PurchaseFailureReason
    {
        PurchaseCancelled, BillingUnavailable, PaymentDeclined, Unknown
    }

    public class PurchaseFailedEvent
    {
        public PurchasableItem PurchasedItem;
        public PurchaseFailureReason Reason;
        public string Message;
    }
}

public static class Unibiller
{
    static bool _completeNext;

    public static event Action<UnibillState> onBillerReady;
    public static event Action<PurchasableItem> onPurchaseComplete;
    public static event Action<Unibill.PurchaseFailedEvent> onPurchaseFailed;
    public static event Action<PurchasableItem> onPurchaseRefunded;
    public static event Action<bool> onTransactionsRestored;

    public static bool Initialised { get; private set; }

    public static void Initialise()
    {
        Initialised = true;
        onBillerReady?.Invoke(UnibillState.SUCCESS);
    }

    public static PurchasableItem GetPurchasableItemById(string id) { return null; }

    public static void initiatePurchase(string id)
    {
        PurchasableItem item = new PurchasableItem { Id = id };
        if (_completeNext)
        {
            _completeNext = false;
            onPurchaseComplete?.Invoke(item);
        }
        else onPurchaseFailed?.Invoke(new Unibill.PurchaseFailedEvent { PurchasedItem = item, Reason = Unibill.PurchaseFailureReason.PaymentDeclined, Message = "unpaid" });
    }

    // Test hook: the next purchase completes (once).
    public static void CompleteNextPurchaseForTest() { _completeNext = true; }
}
