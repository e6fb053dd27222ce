// Stand-in for the trading gateway behind the trading API, which can't be had here: it holds
// accounts, instruments and orders in memory, takes the trader's actions, and queues the events
// they cause until DeliverEvents, which stands for the host's message loop on its one thread.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CQG
{
    public static class Gateway
    {
        private static readonly List<CQGAccount> _accounts = new List<CQGAccount>();
        private static readonly Dictionary<string, CQGInstrument> _instruments = new Dictionary<string, CQGInstrument>();
        private static readonly List<CQGOrder> _orders = new List<CQGOrder>();
        private static readonly List<CQGCEL> _cels = new List<CQGCEL>();
        private static readonly Queue<Action> _events = new Queue<Action>();

        internal static IEnumerable<CQGAccount> Accounts
        {
            get { return _accounts; }
        }

        /// <summary>Places a working order; a symbol gets its instrument with its first order.</summary>
        public static void PlaceOrder(int accountId, string orderId, string symbol, eOrderSide side, eOrderType type,
                                      eOrderDuration duration, int quantity, double price, DateTime time)
        {
            CQGInstrument instrument;
            if (!_instruments.TryGetValue(symbol, out instrument))
            {
                instrument = new CQGInstrument { InstrumentID = _instruments.Count + 1 };
                _instruments.Add(symbol, instrument);
            }
            var order = new CQGOrder
            {
                GWOrderID = orderId,
                Account = account(accountId),
                Instrument = instrument,
                Side = side,
                Type = type,
                DurationType = duration,
                GWStatus = eOrderStatus.osInOrderBook,
                PlaceTime = time,
                Quantity = quantity,
                LimitPrice = type == eOrderType.otLimit || type == eOrderType.otStopLimit ? price : 0,
                StopPrice = type == eOrderType.otStop || type == eOrderType.otStopLimit ? price : 0
            };
            _orders.Add(order);
            postToAll(cel => cel.RaiseOrderChanged(eChangeType.ctAdded, order, null));
        }

        /// <summary>Fills part or all of a working order; it is filled once all its quantity is.</summary>
        public static void FillOrder(int accountId, string orderId, int quantity, double price, DateTime time)
        {
            CQGOrder order = findOrder(accountId, orderId);
            var fill = new CQGFill(quantity, price, time);
            order.Fills.Add(fill);
            order.FilledQuantity += quantity;
            if (order.FilledQuantity >= order.Quantity)
            {
                order.GWStatus = eOrderStatus.osFilled;
            }
            postToAll(cel => cel.RaiseOrderChanged(eChangeType.ctChanged, order, fill));
        }

        public static void CancelOrder(int accountId, string orderId)
        {
            CQGOrder order = findOrder(accountId, orderId);
            order.GWStatus = eOrderStatus.osCanceled;
            postToAll(cel => cel.RaiseOrderChanged(eChangeType.ctChanged, order, null));
        }

        public static void ReloadPositions(int accountId)
        {
            CQGAccount reloaded = account(accountId);
            postToAll(cel => cel.RaiseAccountChanged(eAccountChangeType.actPositionsReloaded, reloaded));
        }

        /// <summary>Delivers every queued event in order, with those that delivery queues.</summary>
        public static void DeliverEvents()
        {
            while (_events.Count > 0)
            {
                _events.Dequeue()();
            }
        }

        internal static void Post(Action raise)
        {
            _events.Enqueue(raise);
        }

        internal static void Attach(CQGCEL cel)
        {
            _cels.Add(cel);
        }

        internal static void Detach(CQGCEL cel)
        {
            _cels.Remove(cel);
        }

        /// <summary>The instrument of a symbol that has orders, or null.</summary>
        internal static CQGInstrument FindInstrument(string symbol)
        {
            // Only a symbol that already has an order is found here, so any other one gets
            // IncorrectSymbol, while the trading API looks symbols up on its server.
            CQGInstrument instrument;
            return _instruments.TryGetValue(symbol, out instrument) ? instrument : null;
        }

        internal static List<CQGOrder> FindOrders(CQGAccount account, CQGInstrument instrument, DateTime since)
        {
            return _orders.Where(x => x.Account == account && x.Instrument == instrument && x.PlaceTime >= since).ToList();
        }

        private static void postToAll(Action<CQGCEL> raise)
        {
            Post(() =>
            {
                foreach (var cel in _cels.ToList())
                {
                    raise(cel);
                }
            });
        }

        private static CQGAccount account(int accountId)
        {
            // An account comes into being the first time its id is used here, whereas the trading
            // API's accounts are those the logged-in trader may use.
            CQGAccount result = _accounts.Find(x => x.GWAccountID == accountId);
            if (result == null)
            {
                result = new CQGAccount { GWAccountID = accountId };
                _accounts.Add(result);
            }
            return result;
        }

        private static CQGOrder findOrder(int accountId, string orderId)
        {
            CQGOrder order = _orders.Find(x => x.Account.GWAccountID == accountId && x.GWOrderID == orderId);
            if (order == null)
            {
                throw new ArgumentException("Account " + accountId + " has no order " + orderId + ".");
            }
            return order;
        }
    }
}
