// Stand-in for the charting application (the host) that loads the study libraries, which can't
// be had here. From the command line it lists the study definitions, or runs one study or
// operator over bars read from a CSV file, hands the trader's order rows to the in-memory
// gateway, rebuilds bars on request, prints each bar's output and drawings, and disposes the
// study. It does the host's part and no more: nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using CQG;
using CQG.Operators;
using CQG.Operators.Primitives;

namespace ChartHost
{
    internal class Program : IBarsRebuilder
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        private readonly IOperator _operator;
        private readonly int _inputCount;
        private readonly bool _fillInvalids;
        private readonly List<DateTime> _times = new List<DateTime>();
        private readonly List<double[]> _values = new List<double[]>();
        private int _windowLength;
        private IDeepCloneable[] _states;
        private string[] _results;
        private List<object>[] _primitives;
        private int _rebuildFrom = int.MaxValue;
        private int _rebuildTo = -1;

        private Program(Type operatorType, int inputCount, string barsPath)
        {
            _operator = (IOperator)Activator.CreateInstance(operatorType);
            _inputCount = inputCount;
            _fillInvalids = operatorType.GetCustomAttribute<CQGOperatorAttribute>().FillInvalids;
            foreach (var cells in File.ReadLines(barsPath).Skip(1).Select(x => x.Split(',')))
            {
                _times.Add(time(cells[0]));
                var values = cells.Skip(1).Select(number).ToArray();
                // A missing value repeats the previous bar's, where the operator asks for that.
                for (int i = 0; _fillInvalids && _values.Count > 0 && i < values.Length; i++)
                {
                    if (double.IsNaN(values[i]))
                    {
                        values[i] = _values[_values.Count - 1][i];
                    }
                }
                _values.Add(values);
            }
        }

        private static int Main(string[] args)
        {
            var types = Directory.GetFiles(AppContext.BaseDirectory, "*.dll")
                .SelectMany(x => Assembly.LoadFrom(x).GetTypes()).Where(x => x.IsClass && !x.IsAbstract).ToList();
            var definitions = types.Where(x => typeof(IStudyDefinitionFactory).IsAssignableFrom(x))
                .Select(x => ((IStudyDefinitionFactory)Activator.CreateInstance(x)).Create()).ToList();
            if (args.Length == 1 && args[0] == "--studies")
            {
                definitions.ForEach(printDefinition);
                return 0;
            }
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ChartHost --studies | ChartHost <bars.csv> <study or operator> "
                                        + "[name=value ...] [-setting=value ...] [--orders <orders.csv>]");
                return 2;
            }

            // A study runs the operator its first output's formula names, with its parameters' defaults.
            string name = args[1];
            var defaults = new Dictionary<string, string>();
            var study = definitions.Find(x => x.Abbreviation == name);
            if (study != null)
            {
                name = study.Outputs[0].Formula.Split('(')[0];
                study.Parameters.ForEach(x => defaults[x.Name] = x.Default);
            }
            var operatorType = types.Find(x => x.GetCustomAttribute<CQGOperatorAttribute>()?.Signature.Split('(')[0] == name);
            if (operatorType == null)
            {
                Console.Error.WriteLine("No study or operator " + name + ".");
                return 2;
            }

            var given = new Dictionary<string, string>();
            var orders = new List<string[]>();
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "--orders" && i + 1 < args.Length)
                {
                    orders = File.ReadLines(args[++i]).Skip(1).Select(x => x.Split(',')).ToList();
                }
                else if (args[i].Contains('='))
                {
                    var pair = args[i].Split('=', 2);
                    given[pair[0]] = pair[1];
                }
            }

            // The parameters are the signature's names, then the chart settings given (-name=value).
            string signature = operatorType.GetCustomAttribute<CQGOperatorAttribute>().Signature;
            var names = signature.Substring(signature.IndexOf('(') + 1).TrimEnd(')').Split(',').Select(x => x.Trim());
            var parameters = new Dictionary<string, string>();
            foreach (var parameter in names.Where(x => x != "@"))
            {
                string value;
                parameters[parameter] = given.TryGetValue(parameter, out value) || defaults.TryGetValue(parameter, out value)
                    ? value : "";
            }
            foreach (var setting in given.Where(x => x.Key.StartsWith("-")))
            {
                parameters[setting.Key] = setting.Value;
            }

            var host = new Program(operatorType, names.Count(x => x == "@"), args[0]);
            return host.run(parameters, orders);
        }

        private int run(Dictionary<string, string> parameters, List<string[]> orders)
        {
            int barCount = _times.Count;
            _states = new IDeepCloneable[barCount];
            _results = new string[barCount];
            _primitives = new List<object>[barCount];

            // Order rows before the first bar go in before the study starts.
            int nextRow = 0;
            while (nextRow < orders.Count && (barCount == 0 || time(orders[nextRow][0]) < _times[0]))
            {
                applyOrder(orders[nextRow++]);
            }
            try
            {
                _windowLength = _operator.Initialize(parameters, this);
            }
            catch (Exception e)
            {
                Console.WriteLine("Initialize failed: " + e.Message);
                return 1;
            }
            deliver(-1);

            for (int bar = 0; bar < barCount; bar++)
            {
                // Each later row goes in before the first bar at or after its time.
                int firstRow = nextRow;
                while (nextRow < orders.Count && time(orders[nextRow][0]) <= _times[bar])
                {
                    applyOrder(orders[nextRow++]);
                }
                if (nextRow > firstRow)
                {
                    deliver(bar - 1);
                }
                calculate(bar);
                rebuild(bar);
            }
            if (nextRow < orders.Count)
            {
                orders.Skip(nextRow).ToList().ForEach(applyOrder);
                deliver(barCount - 1);
            }

            for (int bar = 0; bar < barCount; bar++)
            {
                Console.WriteLine(_times[bar].ToString(TimeFormat) + "  " + _results[bar]);
                foreach (var primitive in _primitives[bar] ?? new List<object>())
                {
                    Console.WriteLine("    " + primitive.GetType().Name + " " + format(primitive));
                }
            }
            var disposable = _operator as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
                Console.WriteLine("disposed " + _operator.GetType().Name);
            }
            return 0;
        }

        public void RebuildAll()
        {
            _rebuildFrom = 0;
            _rebuildTo = int.MaxValue;
        }

        public void RebuildRange(DateTime from, DateTime to)
        {
            _rebuildFrom = Math.Min(_rebuildFrom, barHolding(from));
            _rebuildTo = Math.Max(_rebuildTo, to == DateTime.MaxValue ? int.MaxValue : barHolding(to));
        }

        /// <summary>Delivers the gateway's queued events, as the host's message loop.</summary>
        private void deliver(int lastBar)
        {
            Gateway.DeliverEvents();
            rebuild(lastBar);
        }

        /// <summary>Recalculates what was asked, up to the last bar calculated so far.</summary>
        private void rebuild(int lastBar)
        {
            while (_rebuildFrom <= _rebuildTo)
            {
                int from = _rebuildFrom;
                int to = Math.Min(_rebuildTo, lastBar);
                _rebuildFrom = int.MaxValue;
                _rebuildTo = -1;
                if (from <= to)
                {
                    Console.WriteLine("rebuilt bars " + _times[from].ToString(TimeFormat) + " to " + _times[to].ToString(TimeFormat));
                }
                for (int bar = from; bar <= to; bar++)
                {
                    calculate(bar);
                }
            }
        }

        private void calculate(int bar)
        {
            if (_fillInvalids && bar < _windowLength - 1)
            {
                _results[bar] = "not calculated";
                return;
            }
            // One window per input, oldest first; places before the first bar are missing values.
            var inputs = new IList<double>[_inputCount];
            for (int input = 0; input < _inputCount; input++)
            {
                inputs[input] = Enumerable.Range(bar - _windowLength + 1, _windowLength)
                    .Select(x => x < 0 ? double.NaN : _values[x][input]).ToList();
            }
            var outputs = new[] { double.NaN };
            var primitives = new List<object>();
            IDeepCloneable state = bar > 0 ? (IDeepCloneable)_states[bar - 1]?.DeepClone() : null;
            try
            {
                _operator.Calculate(inputs, outputs, ref state, primitives);
                _results[bar] = format(outputs[0]);
            }
            catch (Exception e)
            {
                _results[bar] = "error: " + e.Message;
            }
            _states[bar] = (IDeepCloneable)state?.DeepClone();
            _primitives[bar] = primitives;
        }

        private int barHolding(DateTime time)
        {
            return Math.Max(0, _times.FindLastIndex(x => x <= time));
        }

        /// <summary>An order row: Time,Action,Account,Order,Symbol,Side,Type,Duration,Quantity,Price.</summary>
        private static void applyOrder(string[] row)
        {
            int account = int.Parse(row[2]);
            switch (row[1])
            {
                case "place":
                    Gateway.PlaceOrder(account, row[3], row[4], Enum.Parse<eOrderSide>("osd" + row[5], true),
                        Enum.Parse<eOrderType>("ot" + row[6], true), Enum.Parse<eOrderDuration>("od" + row[7], true),
                        int.Parse(row[8]), number(row[9]), time(row[0]));
                    break;
                case "fill":
                    Gateway.FillOrder(account, row[3], int.Parse(row[8]), number(row[9]), time(row[0]));
                    break;
                case "cancel":
                    Gateway.CancelOrder(account, row[3]);
                    break;
                case "reload":
                    Gateway.ReloadPositions(account);
                    break;
                default:
                    throw new ArgumentException("Unknown order action " + row[1] + ".");
            }
        }

        private static void printDefinition(StudyDefinition definition)
        {
            Console.WriteLine("{0} ({1}), group {2}, {3}", definition.Name, definition.Abbreviation, definition.Group,
                definition.Overlayed ? "overlaid" : "in its own pane");
            definition.Outputs.ForEach(x => Console.WriteLine("  output {0} = {1}{2}", x.Name, x.Formula,
                x.ShowInCursor ? "" : " (not shown in the cursor)"));
            definition.Parameters.ForEach(x => Console.WriteLine("  parameter {0} = {1}{2}", x.Name, x.Default,
                x.Min == null ? "" : " (" + x.Min + " to " + x.Max + ")"));
            definition.Layout.ForEach(x => Console.WriteLine("  layout {0}: {1}", x.Key, x.Value.Name));
        }

        private static string format(object value)
        {
            switch (value)
            {
                case null:
                    return "none";
                case double number:
                    return number.ToString(CultureInfo.InvariantCulture);
                case string text:
                    return "\"" + text.Replace("\n", "\\n") + "\"";
                case Color color:
                    return color.IsEmpty ? "none" : color.IsNamedColor ? color.Name : "#" + color.ToArgb().ToString("X8");
                case ChartPosition position:
                    return "(bar " + (position.Time == null ? "none" : position.Time.BarOffset.ToString()) + ", "
                           + format(position.Value) + ")";
                case PrimitivePen _:
                    return "(" + properties(value) + ")";
                case BorderPrimitive _:
                case LinePrimitive _:
                case TextPrimitive _:
                case SymbolPrimitive _:
                    return properties(value);
            }
            return value.ToString();
        }

        private static string properties(object value)
        {
            return string.Join(" ", value.GetType().GetProperties().Select(x => x.Name + "=" + format(x.GetValue(value))));
        }

        private static DateTime time(string text)
        {
            return DateTime.ParseExact(text, TimeFormat, CultureInfo.InvariantCulture);
        }

        private static double number(string text)
        {
            return text == "" ? double.NaN : double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
