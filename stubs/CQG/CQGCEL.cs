// Stand-in for the trading API's CQGCEL object, which can't be had here: it asks the in-memory
// Gateway instead of a trading server, and its events come through the Gateway's queue.
using System;
using System.Collections.Generic;

namespace CQG
{
    public class CQGCEL
    {
        private readonly CQGInstruments _instruments = new CQGInstruments();
        private bool _shutDown;

        public event Action CELStarted;
        // The in-memory gateway meets no data errors, so this is never raised.
#pragma warning disable 67
        public event Action<object, string> DataError;
#pragma warning restore 67
        public event Action<string, CQGInstrument> InstrumentSubscribed;
        public event Action<string> IncorrectSymbol;
        public event Action<eConnectionStatus> GWConnectionStatusChanged;
        public event Action<CQGOrdersQuery, CQGError> OnQueryProgress;
        public event Action<eAccountChangeType, CQGAccount, CQGPosition> AccountChanged;
        public event Action<eChangeType, CQGOrder, CQGOrderProperties, CQGFill, CQGError> OrderChanged;

        public bool IsStarted { get; private set; }
        public eAccountSubscriptionLevel AccountSubscriptionLevel { get; set; }

        /// <summary>The subscribed instruments.</summary>
        public CQGInstruments Instruments
        {
            get { return _instruments; }
        }

        public IEnumerable<CQGAccount> Accounts
        {
            get { return Gateway.Accounts; }
        }

        public void Startup()
        {
            Gateway.Attach(this);
            post(() =>
            {
                IsStarted = true;
                CELStarted?.Invoke();
            });
            post(() => GWConnectionStatusChanged?.Invoke(eConnectionStatus.csConnectionUp));
        }

        public void Shutdown()
        {
            _shutDown = true;
            IsStarted = false;
            Gateway.Detach(this);
        }

        public CQGInstrumentRequest CreateInstrumentRequest()
        {
            return new CQGInstrumentRequest();
        }

        public void SubscribeNewInstrument(CQGInstrumentRequest request)
        {
            string symbol = request.Symbol;
            CQGInstrument instrument = Gateway.FindInstrument(symbol);
            if (instrument == null)
            {
                post(() => IncorrectSymbol?.Invoke(symbol));
                return;
            }
            post(() =>
            {
                _instruments.Add(instrument);
                InstrumentSubscribed?.Invoke(symbol, instrument);
            });
        }

        public void RemoveInstrument(CQGInstrument instrument)
        {
            _instruments.Remove(instrument);
        }

        /// <summary>
        /// Queries the account's orders in the instrument placed at or after since; the gateway
        /// keeps every order, so the filter and side ask for no more.
        /// </summary>
        public CQGOrdersQuery QueryOrders(CQGAccount account, CQGInstrument instrument, eOrderStatusFilter filter,
                                          DateTime since, eOrderSide side)
        {
            var query = new CQGOrdersQuery(account, Gateway.FindOrders(account, instrument, since));
            post(() =>
            {
                if (!query.Cancelled)
                {
                    query.Status = eRequestStatus.rsSuccess;
                    OnQueryProgress?.Invoke(query, null);
                }
            });
            return query;
        }

        internal void RaiseOrderChanged(eChangeType changeType, CQGOrder order, CQGFill fill)
        {
            if (followsAccounts())
            {
                OrderChanged?.Invoke(changeType, order, null, fill, null);
            }
        }

        internal void RaiseAccountChanged(eAccountChangeType changeType, CQGAccount account)
        {
            if (followsAccounts())
            {
                AccountChanged?.Invoke(changeType, account, null);
            }
        }

        private bool followsAccounts()
        {
            return IsStarted && AccountSubscriptionLevel == eAccountSubscriptionLevel.aslAccountUpdatesAndOrders;
        }

        /// <summary>Queues an event for this object; one that comes after Shutdown is dropped.</summary>
        private void post(Action raise)
        {
            Gateway.Post(() =>
            {
                if (!_shutDown)
                {
                    raise();
                }
            });
        }
    }
}
