// Stand-in for the trading API's enumerations, which can't be had here: the values that the
// studies and the in-memory gateway use.
namespace CQG
{
    public enum eOrderSide
    {
        osdUndefined,
        osdBuy,
        osdSell
    }

    public enum eOrderType
    {
        otMarket,
        otLimit,
        otStop,
        otStopLimit
    }

    public enum eOrderDuration
    {
        odDay,
        odGoodTillCanceled,
        odGoodTillDate,
        odGoodTillTime,
        odFAK,
        odFOK,
        odATO,
        odATC
    }

    /// <summary>
    /// The trading API has more statuses than these three, such as rejected; the in-memory gateway
    /// sets only these.
    /// </summary>
    public enum eOrderStatus
    {
        osInOrderBook,
        osFilled,
        osCanceled
    }

    public enum eOrderStatusFilter
    {
        osfAll
    }

    public enum eChangeType
    {
        ctAdded,
        ctChanged,
        ctRemoved
    }

    public enum eRequestStatus
    {
        rsInProgress,
        rsSuccess,
        rsFailed
    }

    public enum eConnectionStatus
    {
        csConnectionDown,
        csConnectionUp
    }

    public enum eAccountSubscriptionLevel
    {
        aslNone,
        aslAccountUpdatesAndOrders
    }

    public enum eAccountChangeType
    {
        actPositionsReloaded
    }
}
