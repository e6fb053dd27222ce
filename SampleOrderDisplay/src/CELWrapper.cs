using System;
using System.Collections.Generic;
using System.Linq;
using CQG;

namespace SampleOrderDisplay
{
    internal partial class CELWrapper
    {
        /// <summary>
        /// Per-instrument state shared by every study charting that instrument; one entry per
        /// instrument id.
        /// </summary>
        private class InstrumentData
        {
            public int InstrumentId;
            public List<IOrdersSubscriber> Subscribers;
            public List<OrderInfo> Orders;
            /// <summary>
            /// Queries still outstanding; subscribers are only notified of the initial order set
            /// once this list becomes empty.
            /// </summary>
            public List<CQGOrdersQuery> Queries;

            public InstrumentData(int instrumentId)
            {
                InstrumentId = instrumentId;
                Subscribers = new List<IOrdersSubscriber>();
                Orders = new List<OrderInfo>();
                Queries = new List<CQGOrdersQuery>();
            }

            /// <summary>
            /// A null start time makes each subscriber rebuild all bars; otherwise bars are rebuilt
            /// from startTime onward.
            /// </summary>
            public void UpdateOrders(DateTime? startTime = null)
            {
                foreach (var subscriber in Subscribers)
                {
                    // Subscribers get the live Orders list itself, so later additions and removals
                    // show up to them without another call.
                    subscriber.UpdateOrders(Orders, startTime);
                }
            }
        }

        private static CELWrapper _instance;

        private CQGCEL _cel;
        private List<InstrumentData> _instrumentData = new List<InstrumentData>(); // Subscribing info for instrument by instrument id.
        private Dictionary<string, List<IOrdersSubscriber>> _waitingSubscriptions = new Dictionary<string, List<IOrdersSubscriber>>(); // Subscribing info for instrument while we waiting instrument subscription.

        private CELWrapper()
        {
        }

        /// <summary>
        /// Lazy singleton with no locking; it relies on every caller running on the same thread.
        /// </summary>
        public static CELWrapper GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CELWrapper();
            }
            return _instance;
        }

        /// <summary>
        ///  Subscribes to orders for given instrument.
        /// </summary>
        /// <param name="subscriber">The IOrderSubscriber object that will receive notifications about new order.</param>
        /// <param name="symbol">The instrument full symbol.</param>
        public void SubscribeOrders(IOrdersSubscriber subscriber, string symbol)
        {
            if (_cel == null)
            {
                // The CQGCEL instance is created on first subscribe and shut down again when the
                // last subscriber leaves.
                initializeCel();
            }

            // You need to subscribe to instrument to get orders by it. 
            // But instrument will be subscribe asynchronous, after all we can put this subscription to waiting subscriptions list.
            // When subscription will be completed, processing will be continued in onInstrumentSubscribed.
            List<IOrdersSubscriber> subscribers;
            // Only the first subscriber for a symbol sends an instrument request; later ones join
            // the same waiting list.
            if (!_waitingSubscriptions.TryGetValue(symbol, out subscribers))
            {
                subscribers = new List<IOrdersSubscriber>();
                _waitingSubscriptions.Add(symbol, subscribers);
                // If CQGCEL is not started instrument subscribing will be initialized in cqgCEL_CELStarted.
                if (_cel.IsStarted)
                {
                    requestInstrument(symbol);
                }
            }
            // Every subscriber waits here, even when the instrument is already subscribed;
            // onInstrumentSubscribed moves it into InstrumentData.
            subscribers.Add(subscriber);
        }

        public void UnsubscribeOrders(IOrdersSubscriber subscriber)
        {
            // Remove pending subscription from list.
            foreach (var pair in _waitingSubscriptions)
            {
                // The loop stops as soon as a removal succeeds, so removing the key here does not
                // disturb enumeration.
                if (pair.Value.Remove(subscriber))
                {
                    if (pair.Value.Count == 0)
                    {
                        _waitingSubscriptions.Remove(pair.Key);
                    }
                    break;
                }
            }

            // A subscriber may sit in both the waiting list and an instrument's list, so both are
            // searched.
            foreach (var info in _instrumentData)
            {
                // Remove subscription from subscribers list.
                if (info.Subscribers.Remove(subscriber))
                {
                    if (info.Subscribers.Count == 0)
                    {
                        // Cancel orders queries.
                        foreach (var query in info.Queries)
                        {
                            query.Cancel();
                        }
                        // If there is no more subscribers of instrument we can unsubscribe and remove instrument.
                        var cqgInstrument = _cel.Instruments[info.InstrumentId];
                        if (cqgInstrument != null)
                        {
                            _cel.RemoveInstrument(cqgInstrument);
                        }
                        // Removing and then breaking straight away keeps the enumerator from
                        // running over the modified list.
                        _instrumentData.Remove(info);
                    }
                    break;
                }
            }

            // There is no subscribers we can shut down CQGCEL.
            if (_waitingSubscriptions.Count == 0 && _instrumentData.Count == 0)
            {
                _cel.Shutdown();
                _cel = null;
            }
        }

        private void cqgCEL_CELStarted()
        {
            // Symbols queued before startup are requested here, since SubscribeOrders skips the
            // request while CEL is not started.
            foreach (var symbol in _waitingSubscriptions.Keys)
            {
                requestInstrument(symbol);
            }
        }

        /// <summary>
        ///  Subscribes to instrument.
        /// </summary>
        /// <param name="symbol">The instrument full symbol.</param>
        private void requestInstrument(string symbol)
        {
            // Subscribing to instrument you'll get instrument subscribed event.
            var request = _cel.CreateInstrumentRequest();
            request.Symbol = symbol;
            _cel.SubscribeNewInstrument(request);
        }

        // Informs about any problems met while working with data.
        private void cqgCEL_DataError(object error, string errorDescription)
        {
            // No single symbol is tied to the error here, so every pending and active subscriber
            // is told.
            foreach (var list in _waitingSubscriptions.Values)
            {
                foreach (var subscriber in list)
                {
                    subscriber.OnError(errorDescription);
                }
            }

            foreach (var info in _instrumentData)
            {
                foreach (var subscriber in info.Subscribers)
                {
                    subscriber.OnError(errorDescription);
                }
            }
        }

        private void cqgCEL_InstrumentSubscribed(string symbol, CQGInstrument cqgInstrument)
        {
            List<IOrdersSubscriber> subscribers;
            if (_waitingSubscriptions.TryGetValue(symbol, out subscribers))
            {
                // Two symbols can resolve to the same instrument id, so an existing entry is
                // reused rather than queried again.
                var info = _instrumentData.Find(x => x.InstrumentId == cqgInstrument.InstrumentID);
                if (info == null)
                {
                    info = new InstrumentData(cqgInstrument.InstrumentID);
                    _instrumentData.Add(info);

                    // Create CQGOrdersQuery for every account. It will return all orders for instrument.
                    DateTime date = new DateTime(1900, 1, 1);
                    foreach (CQGAccount account in _cel.Accounts)
                    {                        
                        info.Queries.Add(_cel.QueryOrders(account, cqgInstrument, eOrderStatusFilter.osfAll, date, eOrderSide.osdUndefined));
                    }
                }

                // Update subscribers list.
                foreach (var subscriber in subscribers)
                {
                    info.Subscribers.Add(subscriber);
                }
                // If queries are still pending, the Orders list may be empty at this point; the
                // full list is pushed again when the last query completes.
                info.UpdateOrders();

                // Removing the key afterwards makes a repeated subscribed event for this symbol a
                // no-op.
                _waitingSubscriptions.Remove(symbol);
            }
        }

        private void cqgCEL_IncorrectSymbol(string symbol)
        {
            List<IOrdersSubscriber> subscribers;
            if (_waitingSubscriptions.TryGetValue(symbol, out subscribers))
            {
                foreach (var subscriber in subscribers)
                {
                    subscriber.OnError("Symbol " + symbol + " is not recognized.");
                }
                _waitingSubscriptions.Remove(symbol);
            }
        }

        private void cqgCEL_GWConnectionStatusChanged(eConnectionStatus newStatus)
        {
            if (newStatus == eConnectionStatus.csConnectionUp)
            {
                // Subscribing to account/orders updates.
                // It's necessary because we need to receive position reloaded event.
                _cel.AccountSubscriptionLevel = eAccountSubscriptionLevel.aslAccountUpdatesAndOrders;
            }
        }

        private void cqgCEL_OnQueryProgress(CQGOrdersQuery query, CQGError error)
        {
            // Only a final status is handled; intermediate progress calls are ignored.
            if (query.Status == eRequestStatus.rsInProgress)
            {
                return;
            }

            var info = _instrumentData.Find(x => x.Queries.Contains(query));
            if (info == null)
            {
                return;
            }

            // A failed query is removed as well, so it is not waited on again.
            info.Queries.Remove(query);

            if (query.Status == eRequestStatus.rsFailed)
            {
                string errorDescription = error == null ? "Order query is failed." : error.Description;
                foreach (var subscriber in info.Subscribers)
                {
                    subscriber.OnError(errorDescription);
                }
            }
            else if (query.Status == eRequestStatus.rsSuccess)
            {
                foreach (CQGOrder order in query.Orders)
                {
                    // Only filled and working orders are kept, because only those two states are
                    // drawn; one that cqgCEL_OrderChanged already added is not added again.
                    if ((order.GWStatus == eOrderStatus.osFilled || order.GWStatus == eOrderStatus.osInOrderBook)
                        && !info.Orders.Exists(x => x.OrderId == order.GWOrderID))
                    {
                        info.Orders.Add(new OrderInfo(order));
                    }                    
                }
            }

            // Subscribers are notified once, after the last account's query ends, so orders from
            // the successful queries are drawn even when another query failed.
            if (info.Queries.Count == 0)
            {
                info.UpdateOrders();
            }
        }

        private void cqgCEL_AccountChanged(eAccountChangeType changeType, CQGAccount account, CQGPosition position)
        {
            if (changeType == eAccountChangeType.actPositionsReloaded)
            {
                // When account position are reloaded all orders should be reload too.
                foreach (var info in _instrumentData)
                {
                    // The count taken before removal shows whether any order of this account was
                    // dropped, and so whether a rebuild is needed.
                    int orderCount = info.Orders.Count;
                    // The loop runs backwards so RemoveAt does not shift entries that have not
                    // been checked yet.
                    for (int i = info.Orders.Count - 1; i >= 0; i--)
                    {
                        if (info.Orders[i].AccountId == account.GWAccountID)
                        {
                            info.Orders.RemoveAt(i);
                        }
                    }
                    if (orderCount != info.Orders.Count)
                    {
                        info.UpdateOrders();
                    }

                    foreach (var query in info.Queries)
                    {
                        // At most one query exists per account and instrument, so the loop stops
                        // at the first match, which also avoids enumerating a changed list.
                        if (query.Account == account)
                        {
                            query.Cancel();
                            info.Queries.Remove(query);
                            break;
                        }
                    }

                    var instrument = _cel.Instruments[info.InstrumentId];
                    if (instrument != null)
                    {
                        DateTime date = new DateTime(1900, 1, 1);
                        // A new query for this account reloads its orders; the rest follows the
                        // cqgCEL_OnQueryProgress path.
                        info.Queries.Add(_cel.QueryOrders(account, instrument, eOrderStatusFilter.osfAll, date, eOrderSide.osdUndefined));
                    }
                }
            }
        }

        private void cqgCEL_OrderChanged(eChangeType changeType, CQGOrder order, CQGOrderProperties oldProperties, CQGFill cqgFill, CQGError error)
        {
            var info = _instrumentData.Find(x => x.InstrumentId == order.Instrument.InstrumentID);
            if (info != null)
            {
                // MaxValue means nothing is known yet; any known place time replaces it.
                DateTime startTime = DateTime.MaxValue;

                // We need to remove CQGOrder from orders, because it's state has changed.
                // But if order state remain InOrderBook or Filled we should add new OrderInfo.
                bool isFilledOrWorking = (order.GWStatus == eOrderStatus.osFilled || order.GWStatus == eOrderStatus.osInOrderBook);
                // A newly added order that stays filled or working skips removal, since no entry
                // exists for it yet.
                if (!isFilledOrWorking || changeType == eChangeType.ctChanged || changeType == eChangeType.ctRemoved)
                {
                    var orderInfo = info.Orders.Find(x => order.GWOrderID == x.OrderId);
                    if (orderInfo != null)
                    {
                        info.Orders.Remove(orderInfo);
                        // If the order leaves both states, only this old place time limits the
                        // rebuild, so its marker is cleared from that bar on.
                        startTime = orderInfo.PlaceTime;
                    }
                }

                if (isFilledOrWorking)
                {
                    OrderInfo orderInfo = new OrderInfo(order);
                    info.Orders.Add(orderInfo);
                    // We need to rebuild orders from order place time. If the order was known before, the earlier place time is used.
                    startTime = orderInfo.PlaceTime < startTime ? orderInfo.PlaceTime : startTime;
                }

                info.UpdateOrders(startTime);
            }
        }
    }
}
