// Stand-in for the objects the trading API hands out, which can't be had here: plain holders
// that the in-memory Gateway fills.
using System;
using System.Collections.Generic;

namespace CQG
{
    public class CQGAccount
    {
        public int GWAccountID { get; internal set; }
    }

    public class CQGInstrument
    {
        public int InstrumentID { get; internal set; }
    }

    /// <summary>The instruments a CQGCEL has subscribed to, by instrument id.</summary>
    public class CQGInstruments
    {
        private readonly Dictionary<int, CQGInstrument> _byId = new Dictionary<int, CQGInstrument>();

        /// <summary>The subscribed instrument, or null.</summary>
        public CQGInstrument this[int instrumentId]
        {
            get
            {
                CQGInstrument instrument;
                return _byId.TryGetValue(instrumentId, out instrument) ? instrument : null;
            }
        }

        internal void Add(CQGInstrument instrument)
        {
            _byId[instrument.InstrumentID] = instrument;
        }

        internal void Remove(CQGInstrument instrument)
        {
            _byId.Remove(instrument.InstrumentID);
        }
    }

    public class CQGInstrumentRequest
    {
        public string Symbol { get; set; }
    }

    public class CQGFill
    {
        private readonly double[] _legPrices;

        internal CQGFill(int quantity, double price, DateTime time)
        {
            Quantity = quantity;
            _legPrices = new[] { price };
            ServerTimestamp = time;
        }

        public int Quantity { get; private set; }
        public DateTime ServerTimestamp { get; private set; }

        /// <summary>The fill price of a leg; an outright order has one, leg 0.</summary>
        public double this[int leg]
        {
            get { return _legPrices[leg]; }
        }
    }

    public class CQGOrder
    {
        internal CQGOrder()
        {
            Fills = new List<CQGFill>();
        }

        public string GWOrderID { get; internal set; }
        public CQGAccount Account { get; internal set; }
        public CQGInstrument Instrument { get; internal set; }
        public eOrderSide Side { get; internal set; }
        public eOrderType Type { get; internal set; }
        public eOrderDuration DurationType { get; internal set; }
        public eOrderStatus GWStatus { get; internal set; }
        public DateTime PlaceTime { get; internal set; }
        public int Quantity { get; internal set; }
        public int FilledQuantity { get; internal set; }
        public double LimitPrice { get; internal set; }
        public double StopPrice { get; internal set; }
        public List<CQGFill> Fills { get; private set; }
    }

    /// <summary>The order's properties before a change; the gateway keeps none of them.</summary>
    public class CQGOrderProperties
    {
    }

    /// <summary>An account position; the gateway reloads positions as a whole and keeps none.</summary>
    public class CQGPosition
    {
    }

    public class CQGError
    {
        public string Description { get; internal set; }
    }

    public class CQGOrdersQuery
    {
        internal CQGOrdersQuery(CQGAccount account, List<CQGOrder> orders)
        {
            Account = account;
            Orders = orders;
            Status = eRequestStatus.rsInProgress;
        }

        public CQGAccount Account { get; private set; }
        public List<CQGOrder> Orders { get; private set; }
        public eRequestStatus Status { get; internal set; }
        internal bool Cancelled { get; private set; }

        public void Cancel()
        {
            Cancelled = true;
        }
    }
}
