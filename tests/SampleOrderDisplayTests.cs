/*
 * Drives SampleOrderDisplay against the test Gateway: each test places or fills orders, starts the
 * study with the definition's default parameters and a root symbol, and delivers gateway events.
 * It then checks which rebuilds the study requested and which primitives one-minute bars receive.
 * The test class itself is the IBarsRebuilder handed to Initialize, recording each request in
 * _rebuilds. Cases cover drawing working orders and fills, rebuilds after a fill or a position
 * reload, an unknown symbol, disposal, and the definition's formula against the operator
 * signature.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using CQG;
using CQG.Operators;
using CQG.Operators.Primitives;
using SampleOrderDisplay;
using Xunit;

namespace StudyLibraries.Tests
{
    /// <summary>
    /// One class, so that its tests take turns with the process-wide CELWrapper and gateway; each
    /// uses symbols and accounts of its own.
    /// </summary>
    public class SampleOrderDisplayTests : IBarsRebuilder
    {
        /// <summary>
        /// Fixed open shared by order times and bar times, so an order placed at
        /// _open.AddMinutes(1) lands on the bar that bar(calls, 1) calculates.
        /// </summary>
        private static readonly DateTime _open = new DateTime(2026, 12, 14, 9, 30, 0);
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with an empty list.
        /// RebuildAll records "all", and RebuildRange records only the start of its range as "from
        /// HH:mm:ss".
        /// </summary>
        private readonly List<string> _rebuilds = new List<string>();

        void IBarsRebuilder.RebuildAll()
        {
            _rebuilds.Add("all");
        }

        void IBarsRebuilder.RebuildRange(DateTime from, DateTime to)
        {
            _rebuilds.Add("from " + from.ToString("HH:mm:ss"));
        }

        /// <summary>Starts SOD as the host does, with the definition's defaults.</summary>
        private OperatorCalls start(SampleOrderDisplay.SampleOrderDisplay study, string symbol)
        {
            // Every parameter of the study definition as "Name=Default". OperatorCalls splits each
            // entry at its first '=' and overwrites the blank entry for that signature name.
            var defaults = new SampleOrderDisplayStudyFactory().Create().Parameters.Select(x => x.Name + "=" + x.Default);
            var calls = new OperatorCalls(study, this, defaults.Append("-RootSymbol=" + symbol).ToArray());
            // Delivering right after Initialize means the first assertions already see start-up
            // effects, such as the "all" rebuild the first test checks.
            Gateway.DeliverEvents();
            return calls;
        }

        /// <summary>Calculates the one-minute bar that starts the given minutes after the open.</summary>
        private static List<object> bar(OperatorCalls study, int minute)
        {
            // Bar times are minutes since 1900-01-01, so minute 1 gives the bar that starts at
            // 09:31 on the open's date.
            double start = (_open.AddMinutes(minute) - new DateTime(1900, 1, 1)).TotalMinutes;
            // Each of the three inputs gets two values, the previous bar's and this bar's.
            // OperatorCalls pads them with leading NaN up to the window length.
            return study.Calculate(new[] { 100.0, 100.0 }, new[] { start - 1, start }, new[] { 60.0, 60.0 });
        }

        [Fact]
        public void WorkingOrdersAndFillsOfEveryAccountAreDrawnOnTheirBars()
        {
            Gateway.PlaceOrder(11, "B1", "SODA", eOrderSide.osdBuy, eOrderType.otLimit, eOrderDuration.odDay, 2, 99.5,
                _open.AddMinutes(1));
            Gateway.PlaceOrder(12, "S1", "SODA", eOrderSide.osdSell, eOrderType.otMarket, eOrderDuration.odDay, 3, 0,
                _open);
            Gateway.FillOrder(12, "S1", 3, 101.25, _open.AddSeconds(150));
            var study = new SampleOrderDisplay.SampleOrderDisplay();
            var calls = start(study, "SODA");

            Assert.Contains("all", _rebuilds);
            var placed = bar(calls, 1);
            // The bar at 09:31 holds the buy limit placed then: its quantity 2 as text and a
            // dark-green cross at its 99.50 limit.
            Assert.Equal("2", Assert.Single(placed.OfType<TextPrimitive>()).Text);
            var cross = (SymbolPrimitive)Assert.Single(placed.OfType<SymbolPrimitive>());
            Assert.Equal((SymbolType.CQG_Cross, 99.5, Color.DarkGreen.ToArgb()),
                (cross.Type, cross.Point.Value, cross.Color.ToArgb()));
            Assert.Equal("Buy LMT DAY 2 at 99.50", cross.Tooltip);
            // The sell fill at 09:32:30 falls in the bar that starts at 09:32. It draws as a red
            // down triangle at 101.25, and no quantity text appears there.
            var filled = bar(calls, 2);
            Assert.Empty(filled.OfType<TextPrimitive>());
            var fill = filled.OfType<SymbolPrimitive>().Single(x => x.Type != SymbolType.CQG_Cross);
            Assert.Equal((SymbolType.CQG_TriangleDown, 101.25, Color.Red.ToArgb()),
                (fill.Type, fill.Point.Value, fill.Color.ToArgb()));
            // The fill is not drawn again on the following bar.
            Assert.DoesNotContain(bar(calls, 3), x => ((SymbolPrimitive)x).Type == SymbolType.CQG_TriangleDown);
            study.Dispose();
        }

        [Fact]
        public void AFillRebuildsFromThePlaceTimeAndDrawsAsAFill()
        {
            Gateway.PlaceOrder(21, "B2", "SODB", eOrderSide.osdBuy, eOrderType.otLimit, eOrderDuration.odDay, 1, 98,
                _open);
            var study = new SampleOrderDisplay.SampleOrderDisplay();
            var calls = start(study, "SODB");

            Gateway.FillOrder(21, "B2", 1, 98, _open.AddSeconds(70));
            Gateway.DeliverEvents();

            // The fill at 09:31:10 requests a range rebuild that starts at the order's place time,
            // 09:30:00, not at the fill time.
            Assert.Equal("from 09:30:00", _rebuilds.Last());
            var fill = (SymbolPrimitive)Assert.Single(bar(calls, 1));
            Assert.Equal((SymbolType.CQG_Star, Color.Green.ToArgb()), (fill.Type, fill.Color.ToArgb()));
            study.Dispose();
        }

        [Fact]
        public void APositionReloadQueriesTheAccountsOrdersAgain()
        {
            Gateway.PlaceOrder(31, "S3", "SODC", eOrderSide.osdSell, eOrderType.otStop, eOrderDuration.odDay, 1, 97,
                _open);
            var study = new SampleOrderDisplay.SampleOrderDisplay();
            var calls = start(study, "SODC");
            _rebuilds.Clear();

            Gateway.ReloadPositions(31);
            Gateway.DeliverEvents();

            // After the list is cleared, the reload alone accounts for two full rebuilds.
            Assert.Equal(new[] { "all", "all" }, _rebuilds);
            Assert.Equal(97, ((SymbolPrimitive)Assert.Single(bar(calls, 1))).Point.Value);
            study.Dispose();
        }

        [Fact]
        public void AnUnknownSymbolThrowsFromTheNextCalculateOnly()
        {
            var study = new SampleOrderDisplay.SampleOrderDisplay();
            var calls = start(study, "NOSUCH");

            // Construction and start-up do not throw for the unknown symbol; only the first
            // Calculate does. The next bar then calculates without an exception.
            var error = Assert.Throws<ApplicationException>(() => bar(calls, 1));
            Assert.Equal("Symbol NOSUCH is not recognized.", error.Message);
            bar(calls, 2);
            study.Dispose();
        }

        [Fact]
        public void AfterDisposeOrderChangesNoLongerReachTheStudy()
        {
            Gateway.PlaceOrder(41, "B4", "SODD", eOrderSide.osdBuy, eOrderType.otLimit, eOrderDuration.odDay, 1, 96,
                _open);
            var study = new SampleOrderDisplay.SampleOrderDisplay();
            start(study, "SODD");
            study.Dispose();
            _rebuilds.Clear();

            Gateway.FillOrder(41, "B4", 1, 96, _open.AddMinutes(1));
            Gateway.DeliverEvents();

            // Once disposed, the study requests no rebuild even though a fill for its symbol is
            // delivered.
            Assert.Empty(_rebuilds);
        }

        [Fact]
        public void TheDefinitionsFormulaHandsSampleODTheParametersOfItsSignature()
        {
            string formula = new SampleOrderDisplayStudyFactory().Create().Outputs[0].Formula;
            string signature = typeof(SampleOrderDisplay.SampleOrderDisplay).GetCustomAttribute<CQGOperatorAttribute>().Signature;

            // The first three comma-separated parts may differ, but everything after them and the
            // operator name before '(' must match.
            Assert.Equal(signature.Split(',').Skip(3), formula.Split(',').Skip(3));
            Assert.Equal(signature.Split('(')[0], formula.Split('(')[0]);
        }
    }
}
