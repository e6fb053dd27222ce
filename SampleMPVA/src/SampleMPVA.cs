/*
 * Builds a per-day market profile from bar highs and lows and draws it as chart primitives.
 * Initialize reads the tick size and colors. Calculate reads the newest of _stepCount input
 * elements and, on the current day or on a day's first bar, calls calculateProfile.
 * calculateProfile walks back to the day start, counts one TPO per bar at each tick level the bar
 * spans, split by session, and picks the point of control. Calculate then draws stacked
 * session-colored boxes for each price level and a POC line, while State carries the current bar's
 * index and time between calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CQG.Operators;
using CQG.Operators.Primitives;

namespace SampleMPVA
{
    /// <summary>
    /// Six series inputs, used as lows, highs, bars since day start, bars since session start, a
    /// current-day flag and bar time in minutes from _year1900, followed by four color parameters
    /// read in Initialize.
    /// </summary>
    [CQGOperator("SampleMPVA(@, @, @, @, @, @, color0, color1, color2, pocColor)", FillInvalids = false)]
    public class SampleMPVA : IOperator
    {
        /// <summary>
        /// Kept by the host between Calculate calls; both fields are value types, so
        /// MemberwiseClone yields an independent copy.
        /// </summary>
        private class State : IDeepCloneable
        {
            public int CurrentBarIndex;
            public DateTime CurrentBarTime;

            public object DeepClone()
            {
                return MemberwiseClone();
            }
        }

        private class Profile
        {
            public readonly int StartIndex;
            /// <summary>
            /// Price at index 0 in Values[*, 0]
            /// </summary>
            public readonly double MinPrice;
            public readonly int SessionsCount;
            /// <summary>
            /// [Price, Session]
            /// </summary>
            public readonly int[,] Values;
            /// <summary>
            /// Stays NaN when the profile has no price levels.
            /// </summary>
            public double PoC = double.NaN;

            public Profile(int startIndex, double minPrice, int valuesCount, int sessionsCount)
            {
                StartIndex = startIndex;
                MinPrice = minPrice;
                SessionsCount = sessionsCount;
                // The extra last column holds each level's total over all sessions, filled in by
                // calculateProfile.
                Values = new int[valuesCount, sessionsCount + 1];
            }
        }

        /// <summary>
        /// Number of input elements per call; Calculate reads the newest one at _stepCount - 1 and
        /// uses this count to turn list indexes into chart offsets.
        /// </summary>
        private int _stepCount = 2000;
        private double _tickSize = 1;
        private List<Color> _colors = new List<Color> { Color.Olive, Color.Blue, Color.Brown };
        private Color _pocColor = Color.Red;
        private IBarsRebuilder _barsRebuilder;

        public int Initialize(IDictionary<string, string> i_params, IBarsRebuilder i_barsRebuilder)
        {
            // Tick size must parse as an invariant-culture number and be positive, because it
            // divides price ranges into levels.
            if (!double.TryParse(i_params["-MinimumValueChange"],
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out _tickSize) || _tickSize <= 0)
            {
                throw new ArgumentException("-MinimumValueChange value is not valid");
            }
            uint color;
            // Colors that fail to parse keep their defaults.
            if (uint.TryParse(i_params["color0"], out color))
            {
                _colors[0] = colorFromCOLORREF(color);
            }
            if (uint.TryParse(i_params["color1"], out color))
            {
                _colors[1] = colorFromCOLORREF(color);
            }
            if (uint.TryParse(i_params["color2"], out color))
            {
                _colors[2] = colorFromCOLORREF(color);
            }
            if (uint.TryParse(i_params["pocColor"], out color))
            {
                _pocColor = colorFromCOLORREF(color);
            }
            this._barsRebuilder = i_barsRebuilder;
            return _stepCount;
        }

        public void Calculate(IList<double>[] i_inputs, double[] io_outputs,
            ref IDeepCloneable io_state, IList<object> io_primitives)
        {
            // Runs on every bar of the current day, but for past days only on a day's first bar,
            // where calculateProfile then covers the finished previous day.
            bool isCurrentDay = i_inputs[4][_stepCount - 1] == 1;
            if (isCurrentDay || i_inputs[2][_stepCount - 1] == 0)
            {
                if (isCurrentDay)
                {
                    State state = (State)io_state;
                    if (state == null)
                    {
                        io_state = state = new State
                        {
                            CurrentBarIndex = (int)i_inputs[2][_stepCount - 1],
                            CurrentBarTime = _year1900 + TimeSpan.FromMinutes(i_inputs[5][_stepCount - 1])
                        };
                    }
                    else if (state.CurrentBarIndex != i_inputs[2][_stepCount - 1])
                    {
                        // When the current day gets a new bar, RebuildRange is called from the
                        // stored bar's time through DateTime.MaxValue and nothing is drawn this
                        // call; the state then moves to the new bar.
                        _barsRebuilder.RebuildRange(state.CurrentBarTime, DateTime.MaxValue);
                        state.CurrentBarIndex = (int)i_inputs[2][_stepCount - 1];
                        state.CurrentBarTime = _year1900 + TimeSpan.FromMinutes(i_inputs[5][_stepCount - 1]);
                        return;
                    }
                }
                Profile prof = calculateProfile(i_inputs[0], i_inputs[1], i_inputs[2], i_inputs[3], isCurrentDay);
                double border = _tickSize * 0.5;
                // Converts the day's first list index into an offset where the newest element is
                // 0: with StartIndex 1950 and _stepCount 2000, start is -49.
                int start = prof.StartIndex - _stepCount + 1;
                // Rows are total cells divided by columns, which are the sessions plus the total
                // column.
                int valuesCount = prof.Values.Length / (prof.SessionsCount + 1);
                for (int i = 0; i < valuesCount; i++)
                {
                    int x1 = start;
                    double y = prof.MinPrice + i * _tickSize;
                    // Colored borders
                    for (int j = 0; j < prof.SessionsCount; j++)
                    {
                        // Session colors cycle, so with three colors session 4 uses color 1.
                        int iColor = j % _colors.Count;
                        int length = prof.Values[i, j];
                        // Empty sessions are skipped without advancing x1, so the next box starts
                        // where the last drawn one ended.
                        if (length <= 0)
                        {
                            continue;
                        }
                        // Each box spans half a tick above and below the level price and is as
                        // wide as the session's TPO count.
                        var pr = new BorderPrimitive
                        {
                            BackgroundColor = _colors[iColor],
                            Point1 = new ChartPosition(new ChartTime(x1), y + border),
                            Point2 = new ChartPosition(new ChartTime(x1 + length), y - border),
                            Tooltip = string.Format("Price = {0}\nSession # = {1}\nDay TPO Count = {2}"
                                + "\nSession TPO Count = {3}",
                                y.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                j, prof.Values[i, prof.SessionsCount], prof.Values[i, j])
                        };
                        io_primitives.Add(pr);
                        x1 += length;
                    }
                }
                if (!double.IsNaN(prof.PoC))
                {
                    // On a finished day the line ends at Point2; on the current day it does not.
                    var line = new LinePrimitive
                    {
                        EndsInPoint1 = true,
                        EndsInPoint2 = !isCurrentDay,
                    };
                    line.Point1 = new ChartPosition(new ChartTime(start), prof.PoC);
                    line.Point2 = new ChartPosition(new ChartTime(), prof.PoC);
                    line.Pen = new PrimitivePen(_pocColor, 1, 0.5);
                    line.Tooltip = string.Format("POC = {0}",
                        prof.PoC.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    io_primitives.Add(line);
                }
            }
        }

        private Profile calculateProfile(IList<double> minValues, IList<double> maxValues,
            IList<double> barsFromDayStart, IList<double> barsFromSessionStart, bool isCurrentDay)
        {
            double minPrice = double.MaxValue;
            double maxPrice = double.MinValue;
            // The current day starts from the newest bar; otherwise the newest bar opens a new
            // day, so the walk starts one bar earlier.
            int startIndex = barsFromSessionStart.Count - (isCurrentDay ? 1 : 2);
            int sessionsCount = 1;
            for (int i = startIndex; i >= 0; i--)
            {
                if (!double.IsNaN(minValues[i]) && !double.IsNaN(maxValues[i]))
                {
                    minPrice = Math.Min(minPrice, minValues[i]);
                    maxPrice = Math.Max(maxPrice, maxValues[i]);
                }
                // The day's first bar is included in the range before stopping, and its session
                // start is not counted, because sessionsCount already starts at 1 for it.
                if (barsFromDayStart[i] == 0)
                {
                    startIndex = i;
                    break;
                }
                if (barsFromSessionStart[i] == 0)
                {
                    sessionsCount++;
                }
            }
            // Price levels are counted in ticks, inclusive at both ends; with min 100, max 101 and
            // tick 0.25 this gives 5 levels; a range with no valid price has none.
            int valuesCount = maxPrice < minPrice ? 0 : (int)Math.Round((maxPrice - minPrice) / _tickSize) + 1;
            Profile result = new Profile(startIndex, minPrice, valuesCount, sessionsCount);
            int sessionId = sessionsCount - 1;
            // The second walk covers the same bars, assigning them to sessions from the last one
            // backward.
            for (int i = barsFromSessionStart.Count - (isCurrentDay ? 1 : 2); i >= 0; i--)
            {
                if (!double.IsNaN(minValues[i]) && !double.IsNaN(maxValues[i]))
                {
                    int iBottom = (int)Math.Round((minValues[i] - minPrice) / _tickSize);
                    int iTop = (int)Math.Round((maxValues[i] - minPrice) / _tickSize);
                    for (int j = iBottom; j <= iTop; j++)
                    {
                        // One TPO per bar at every tick level from its low to its high.
                        ++result.Values[j, sessionId];
                    }
                }
                if (barsFromDayStart[i] == 0)
                {
                    break;
                }
                if (barsFromSessionStart[i] == 0)
                {
                    sessionId--;
                }
            }
            // Find POC
            int maxTPOCount = -1;
            int iMaxTPOPrice = -1;
            int middleIndex = valuesCount / 2;
            for (int i = 0; i < valuesCount; i++)
            {
                int summTPOCount = 0;
                for (int j = 0; j < sessionsCount; j++)
                {
                    summTPOCount += result.Values[i, j];
                }
                result.Values[i, sessionsCount] = summTPOCount;
                // The first level always beats -1; ties go to the level nearer the middle: with
                // counts 3,1,3,3,0 the middle is 2, so level 2 replaces level 0 and level 3 does
                // not replace level 2.
                if (summTPOCount > maxTPOCount ||
                    (summTPOCount == maxTPOCount && Math.Abs(i - middleIndex) < Math.Abs(iMaxTPOPrice - middleIndex)))
                {
                    maxTPOCount = summTPOCount;
                    iMaxTPOPrice = i;
                }
            }
            // With no levels the loop never runs and PoC stays NaN.
            if (iMaxTPOPrice >= 0)
            {
                result.PoC = result.MinPrice + iMaxTPOPrice * _tickSize;
            }
            return result;
        }

        /// <summary>
        /// Converts a value with red in the low byte to ARGB; a zero high byte gives alpha 255, so
        /// 0x000000FF becomes opaque red 0xFFFF0000, while a high byte of 0xFF gives alpha 0.
        /// </summary>
        private static Color colorFromCOLORREF(uint color)
        {
            // BBGGRR => RRGGBB
            uint alpha = (255u << 24) - (color & 0xFF000000);
            uint red = (color & 0xFF) << 16;
            uint green = color & 0xFF00;
            uint blue = (color & 0xFF0000) >> 16;
            return Color.FromArgb((int)(alpha | red | green | blue));
        }

        /// <summary>
        /// Epoch for input 5, whose values are minutes added to it to build bar times.
        /// </summary>
        private static DateTime _year1900 = new DateTime(1900, 1, 1);
    }
}
