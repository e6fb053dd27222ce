/*
 * A chart study operator that repeats its input plot and overlays the orders for the chart's root
 * symbol. Initialize reads the colour and size parameters and registers this instance with the
 * shared CELWrapper. The wrapper pushes order lists through UpdateOrders, which stores the list
 * and asks the bars rebuilder to recalculate. It passes errors through OnError, and they are
 * thrown on the next Calculate. Calculate runs for each bar: it turns inputs 1 and 2 into the
 * bar's start and end time and adds text and symbol primitives. Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using CQG;
using CQG.Operators;
using System.Drawing;
using CQG.Operators.Primitives;

namespace SampleOrderDisplay
{
    /// <summary>
    /// Three inputs followed by five named parameters. The study factory supplies the input plot,
    /// its bar time and its elapsed seconds, in that order.
    /// </summary>
    [CQGOperator("SampleOD(@, @, @, buyColorFilled, sellColorFilled, buyColorWorking, sellColorWorking, filledSize)")]
    public class SampleOrderDisplay : IOperator, IDisposable, IOrdersSubscriber
    {
        // Colors params
        private Color _buyColorFilled = Color.Green;
        private Color _sellColorFilled = Color.Red;
        private Color _buyColorWorking = Color.DarkGreen;
        private Color _sellColorWorking = Color.DarkRed;
        /// <summary>
        /// Stays 4 when the filledSize parameter does not parse as an integer.
        /// </summary>
        private int _filledSize = 4;

        /// <summary>
        /// Input 1 counts minutes from this base time.
        /// </summary>
        private static DateTime _year1900 = new DateTime(1900, 1, 1);

        private CELWrapper _cqgCELWrapper;
        private IBarsRebuilder _barsRebuilder;
        private string _symbol;
        /// <summary>
        /// The same list object that CELWrapper holds and changes, not a copy. It is null until the
        /// first UpdateOrders, so until then Calculate only repeats the input plot.
        /// </summary>
        private IList<OrderInfo> _orders;
        /// <summary>
        /// Holds at most one pending message: each OnError overwrites the one before it.
        /// </summary>
        private string _error;

        public int Initialize(IDictionary<string, string> i_params, IBarsRebuilder i_barsRebuilder)
        {
            _symbol = i_params["-RootSymbol"];
            // Getting colors
            _buyColorFilled = StudyColorParamDef.FromValue(i_params["buyColorFilled"]);
            _sellColorFilled = StudyColorParamDef.FromValue(i_params["sellColorFilled"]);
            _buyColorWorking = StudyColorParamDef.FromValue(i_params["buyColorWorking"]);
            _sellColorWorking = StudyColorParamDef.FromValue(i_params["sellColorWorking"]);
            int size;
            if (Int32.TryParse(i_params["filledSize"], out size))
            {
                _filledSize = size;
            }

            // With a null or empty root symbol nothing is subscribed, _orders stays null, and the
            // study just repeats its input.
            if (!String.IsNullOrEmpty(_symbol))
            {
                _cqgCELWrapper = CELWrapper.GetInstance();
                _cqgCELWrapper.SubscribeOrders(this, _symbol);
            }

            _barsRebuilder = i_barsRebuilder;
            return 1 + 1; // no warmup period and one output plot
        }

        public void Calculate(IList<double>[] i_inputs, double[] io_outputs, ref IDeepCloneable io_state, IList<object> io_primitives)
        {
            // If an exception was thrown in the previous calculation, then rethrow it now.
            // This gives to chance CQG Trader to write exception stack to the log.
            if (_error != null)
            {
                // The message is cleared before the throw, so each error is thrown on one
                // Calculate call only.
                string error = _error;
                _error = null;
                throw new ApplicationException(error);
            }

            io_outputs[0] = i_inputs[0][1]; // to repeat the original plot
            if (_orders != null)
            {
                // Remember that CQG Trader (or other downstream systems) expect that:
                //   i_** [0] is bar index
                //   i_** [1] is at the bar begin
                // Take input 1 is just time of the beginning of the bar
                DateTime barTime = _year1900 + TimeSpan.FromMinutes(i_inputs[1][1]); 
                // Take input 2 is the number of elapsed seconds since barTime.
                DateTime barEndTime = barTime + TimeSpan.FromSeconds(i_inputs[2][1]);
                
                // For example, if input 1 is 60 and input 2 is 30, barTime is 60 minutes after the
                // 1900 base and barEndTime is 30 seconds after that. Each order is tested against
                // that window.
                foreach (var order in _orders)
                {
                    // Draw orders
                    if (order.Status == eOrderStatus.osInOrderBook)
                    {
                        // Only show orders with place time less then bar's end time.
                        if (order.PlaceTime <= barEndTime)
                        {
                            // A working order is drawn as a cross on every bar that ends at or
                            // after its place time, so it appears as a line of crosses at its
                            // price.
                            Color color = order.Side == eOrderSide.osdBuy ? _buyColorWorking : _sellColorWorking;
                            ChartPosition position = new ChartPosition(null, order.Price);
                            // The order quantity is shown only on the bar where the order was placed.
                            if (barTime <= order.PlaceTime)
                            {
                                // Draw order text.
                                TextPrimitive text = new TextPrimitive(order.Quantity.ToString(), position) { 
                                    TextColor = color, VerticalAlignment = (order.Side == eOrderSide.osdBuy ? VerticalAlignment.Below : VerticalAlignment.Above) };
                                // Buy quantities sit below the price point and sell quantities
                                // above it.
                                io_primitives.Add(text);
                            }
                            // Draw order symbol.
                            var symbol = new SymbolPrimitive(SymbolType.CQG_Cross, position);
                            symbol.Color = order.Side == eOrderSide.osdBuy ? _buyColorWorking : _sellColorWorking;
                            symbol.Tooltip = order.Description;
                            // Working crosses keep size 1, while fill symbols use the filledSize
                            // parameter.
                            symbol.SizeFactor = 1;
                            io_primitives.Add(symbol);
                        }
                    }
                    // Draw fills
                    else if (order.FillTime >= barTime && order.FillTime < barEndTime)
                    {
                        // Orders that are not working are drawn only on the bar whose half-open
                        // window [barTime, barEndTime) contains their FillTime, so each fill lands
                        // on exactly one bar.
                        SymbolType symbol;
                        Color color;
                        // An undefined side gives a gray square whatever the order type, and the
                        // fill colours are not used.
                        if (order.Side == eOrderSide.osdUndefined)
                        {
                            symbol = SymbolType.CQG_Square;
                            color = Color.Gray;
                        }
                        else
                        {
                            // Market fills use triangles pointing up for buys and down for sells.
                            // Limit fills use a star, stop and stop-limit fills a filled heart,
                            // and any other type a square.
                            switch (order.Type)
                            {
                                case eOrderType.otMarket:
                                    symbol = order.Side == eOrderSide.osdBuy ? SymbolType.CQG_TriangleUp : SymbolType.CQG_TriangleDown;
                                    break;
                                case eOrderType.otLimit:
                                    symbol = SymbolType.CQG_Star;
                                    break;
                                case eOrderType.otStop:
                                case eOrderType.otStopLimit:
                                    symbol = SymbolType.CQG_HeartFilled;
                                    break;
                                default:
                                    symbol = SymbolType.CQG_Square;
                                    break;
                            }
                            color = order.Side == eOrderSide.osdBuy ? _buyColorFilled : _sellColorFilled;
                        }
                        var fillSymbol = new SymbolPrimitive(symbol, new ChartPosition(null, order.Price));
                        fillSymbol.Color = color;
                        fillSymbol.SizeFactor = _filledSize;
                        fillSymbol.Tooltip = order.Description;
                        io_primitives.Add(fillSymbol);
                    }
                }
            }
        }

        /// <summary>
        /// A null startTime, sent on the first delivery and when an instrument's queries finish,
        /// rebuilds every bar. Otherwise only the bars from startTime to the end are rebuilt, which
        /// redraws the changed order.
        /// </summary>
        void IOrdersSubscriber.UpdateOrders(IList<OrderInfo> ordersList, DateTime? startTime)
        {
            _orders = ordersList;
            if (startTime != null)
            {
                _barsRebuilder.RebuildRange(startTime.Value, DateTime.MaxValue);
            }
            else
            {
                _barsRebuilder.RebuildAll();
            }
        }

        // Save message about exception to rethrow it in Calculate.
        void IOrdersSubscriber.OnError(string errorMessage)
        {
            // Nothing is drawn or thrown here. The stored message surfaces as an exception at the
            // start of the next Calculate.
            _error = errorMessage;
        }

        /// <summary>
        /// When this is the wrapper's last subscriber, UnsubscribeOrders also shuts the CQGCEL
        /// connection down. Clearing the field makes a second Dispose do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_cqgCELWrapper != null)
            {
                _cqgCELWrapper.UnsubscribeOrders(this);
                _cqgCELWrapper = null;
            }
        }
    }
}
