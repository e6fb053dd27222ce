// Stand-in for the host's drawing primitives (namespace CQG.Operators.Primitives), which can't
// be had here: plain value holders that the host draws; nothing is drawn by them.
using System.Drawing;

namespace CQG.Operators.Primitives
{
    /// <summary>A time on the chart, as an offset in bars from the bar being calculated.</summary>
    public class ChartTime
    {
        public ChartTime()
        {
        }

        public ChartTime(int barOffset)
        {
            BarOffset = barOffset;
        }

        public int BarOffset { get; set; }
    }

    public class ChartPosition
    {
        public ChartPosition(ChartTime time, double value)
        {
            Time = time;
            Value = value;
        }

        public ChartTime Time { get; set; }
        public double Value { get; set; }
    }

    public class PrimitivePen
    {
        public PrimitivePen(Color color, int style, double width)
        {
            Color = color;
            Style = style;
            Width = width;
        }

        public Color Color { get; set; }
        public int Style { get; set; }
        public double Width { get; set; }
    }

    public enum BorderPrimitiveType
    {
        Inside,
        Outside
    }

    public enum VerticalAlignment
    {
        Above,
        Below
    }

    public enum SymbolType
    {
        CQG_Cross,
        CQG_Square,
        CQG_TriangleUp,
        CQG_TriangleDown,
        CQG_Star,
        CQG_HeartFilled
    }

    public class BorderPrimitive
    {
        public BorderPrimitiveType BorderType { get; set; }
        public PrimitivePen Pen { get; set; }
        public Color BackgroundColor { get; set; }
        public ChartPosition Point1 { get; set; }
        public ChartPosition Point2 { get; set; }
        public string Tooltip { get; set; }
    }

    public class LinePrimitive
    {
        public ChartPosition Point1 { get; set; }
        public ChartPosition Point2 { get; set; }
        public bool EndsInPoint1 { get; set; }
        public bool EndsInPoint2 { get; set; }
        public PrimitivePen Pen { get; set; }
        public string Tooltip { get; set; }
    }

    public class TextPrimitive
    {
        public TextPrimitive(string text, ChartPosition point)
        {
            Text = text;
            Point = point;
            SizeFactorMultiplier = 1;
        }

        public string Text { get; set; }
        public ChartPosition Point { get; set; }
        public Color TextColor { get; set; }
        public Color BackgroundColor { get; set; }
        public Color BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public double Padding { get; set; }
        public double SizeFactorMultiplier { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
    }

    public class SymbolPrimitive
    {
        public SymbolPrimitive(SymbolType type, ChartPosition point)
        {
            Type = type;
            Point = point;
            SizeFactor = 1;
        }

        public SymbolType Type { get; set; }
        public ChartPosition Point { get; set; }
        public Color Color { get; set; }
        public double SizeFactor { get; set; }
        public string Tooltip { get; set; }
    }
}
