/*
 * Converts a CQGOrder into a fixed snapshot that the chart draws: it copies the ids, side, type,
 * status and place time, then works out quantity, price, fill time and a tooltip text. A filled
 * order with at least one fill takes its filled quantity and the values of its last fill. Any
 * other order takes its remaining quantity and its limit or stop price. The snapshot never changes
 * after it is built; CELWrapper swaps in a new one when the order changes.
 */
using CQG;
using System;
using System.Globalization;
using System.Text;

namespace SampleOrderDisplay
{
    public class OrderInfo
    {
        /// <summary>
        /// CELWrapper matches OrderId alone when it drops duplicates and replaces changed orders,
        /// and it matches AccountId when it drops an account's orders after that account's
        /// positions are reloaded.
        /// </summary>
        public string OrderId; // Unique pair value.
        public int AccountId; // Unique pair value.
        public eOrderSide Side;
        public eOrderType Type;
        public eOrderStatus Status;
        public DateTime PlaceTime;
        /// <summary>
        /// Left at DateTime.MaxValue for orders drawn as working, so Calculate's test FillTime &lt;
        /// barEndTime can never pass for them.
        /// </summary>
        public DateTime FillTime;
        public double Price; //Filled order price | LimitPrice | StopPrice.
        public int Quantity;
        public string Description;
        
        public OrderInfo(CQGOrder order)
        {
            OrderId = order.GWOrderID;
            AccountId = order.Account.GWAccountID;
            Side = order.Side;
            Type = order.Type;
            Status = order.GWStatus;
            PlaceTime = order.PlaceTime;

            StringBuilder sb = new StringBuilder();

            // Any side other than buy, including undefined, reads as a sell here. Filled orders
            // get the past-tense words.
            string side = Status == eOrderStatus.osFilled ?
                (Side == eOrderSide.osdBuy ? "Bought" : "Sold") :
                (Side == eOrderSide.osdBuy ? "Buy" : "Sell");
            // For example, a filled buy limit day order starts "Bought LMT DAY". Unmapped enum
            // values give empty strings, which leaves double spaces.
            sb.AppendFormat("{0} {1} {2}", side, formatOrderType(Type), formatOrderDuration(order.DurationType));

            // A filled order whose Fills collection is empty goes to the else branch instead, and
            // is described with its remaining quantity and its limit or stop price.
            if (Status == eOrderStatus.osFilled && order.Fills.Count > 0)
            {
                Quantity = order.FilledQuantity;
                // The last fill in the collection sets Price and FillTime, so an order with
                // several fills is drawn once, at its last fill.
                Price = order.Fills[order.Fills.Count - 1][0];
                FillTime = order.Fills[order.Fills.Count - 1].ServerTimestamp;

                // With several fills each one gets its own line, such as " 2 at 101.50" and then "
                // 3 at 101.75". A single fill is appended on the same line. The ".00" format gives
                // two decimals with a dot separator and drops the leading zero below 1, so 0.5
                // shows as ".50".
                if (order.Fills.Count > 1)
                {
                    foreach (CQGFill fill in order.Fills)
                    {
                        sb.AppendLine();
                        sb.AppendFormat(CultureInfo.InvariantCulture, " {0} at {1:.00}", fill.Quantity, fill[0]);
                    }
                }
                else
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, " {0} at {1:.00}", Quantity, Price);
                }
            }
            else
            {
                // For example, 10 ordered with 4 already filled gives 6. Every type except
                // otLimit, stop-limit included, takes StopPrice.
                Quantity = order.Quantity - order.FilledQuantity;
                // If it is not market order, we'll see the price mark for it.
                Price = Type == eOrderType.otLimit ? order.LimitPrice : order.StopPrice;
                FillTime = DateTime.MaxValue;
                sb.AppendFormat(CultureInfo.InvariantCulture, " {0} at {1:.00}", Quantity, Price);
            }

            Description = sb.ToString();
        }

        /// <summary>
        /// Durations not listed here come back as an empty string.
        /// </summary>
        private static string formatOrderDuration(eOrderDuration duration)
        {
            switch (duration)
            {
                case eOrderDuration.odATC:
                    return "ATC";
                case eOrderDuration.odDay:
                    return "DAY";
                case eOrderDuration.odATO:
                    return "ATO";
                case eOrderDuration.odFAK:
                    return "FAK";
                case eOrderDuration.odFOK:
                    return "FOK";
                case eOrderDuration.odGoodTillCanceled:
                    return "GTC";
                case eOrderDuration.odGoodTillTime:
                    return "GTT";
                case eOrderDuration.odGoodTillDate:
                    return "GTD";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Types not listed here come back as an empty string, and the chart draws them as squares
        /// when filled.
        /// </summary>
        private static string formatOrderType(eOrderType orderType)
        {
            switch (orderType)
            {
                case eOrderType.otStopLimit:
                    return "STPLMT";
                case eOrderType.otStop:
                    return "STP";
                case eOrderType.otLimit:
                    return "LMT";
                case eOrderType.otMarket:
                    return "MKT";
                default:
                    return "";
            }
        }
    }
}
