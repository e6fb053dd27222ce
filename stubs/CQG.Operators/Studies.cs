// Stand-in for the host's study definition API (namespace CQG.Operators), which can't be had
// here: what a study factory records, kept readable for the host stand-in to list.
using System.Collections.Generic;
using System.Drawing;

namespace CQG.Operators
{
    public interface IStudyDefinitionFactory
    {
        StudyDefinition Create();
    }

    public class StudyDefinition
    {
        private StudyDefinition(string name, string abbreviation, string group)
        {
            Name = name;
            Abbreviation = abbreviation;
            Group = group;
            Outputs = new StudyOutputs();
            Parameters = new StudyParameters();
            Layout = new StudyLayout();
        }

        public static StudyDefinition CreateStudyDefinition(string name, string abbreviation, string group)
        {
            return new StudyDefinition(name, abbreviation, group);
        }

        public string Name { get; private set; }
        public string Abbreviation { get; private set; }
        public string Group { get; private set; }
        public bool Overlayed { get; set; }
        public StudyOutputs Outputs { get; private set; }
        public StudyParameters Parameters { get; private set; }
        public StudyLayout Layout { get; private set; }
    }

    public class StudyOutput
    {
        public string Name { get; set; }
        /// <summary>The operator call that gives the output, e.g. "SampleOD(Input, ...)".</summary>
        public string Formula { get; set; }
        public bool ShowInCursor { get; set; }
    }

    public class StudyOutputs : List<StudyOutput>
    {
        public StudyOutput Add(string name, string formula)
        {
            var output = new StudyOutput { Name = name, Formula = formula, ShowInCursor = true };
            Add(output);
            return output;
        }
    }

    /// <summary>A study parameter; its values are strings, as the host hands them to operators.</summary>
    public class StudyParamDef
    {
        public string Name { get; set; }
        public string Default { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
    }

    public class StudyColorParamDef : StudyParamDef
    {
        /// <summary>Reads a colour value: a COLORREF (0x00BBGGRR) written as a decimal number.</summary>
        public static Color FromValue(string value)
        {
            uint colorRef = uint.Parse(value);
            return Color.FromArgb((int)(colorRef & 0xFF), (int)(colorRef >> 8 & 0xFF), (int)(colorRef >> 16 & 0xFF));
        }
    }

    public class StudyParameters : List<StudyParamDef>
    {
        public StudyColorParamDef AddColor(string name, Color defaultColor)
        {
            uint colorRef = (uint)(defaultColor.B << 16 | defaultColor.G << 8 | defaultColor.R);
            var parameter = new StudyColorParamDef { Name = name, Default = colorRef.ToString() };
            Add(parameter);
            return parameter;
        }

        public StudyParamDef AddInt(string name, int defaultValue, int min, int max)
        {
            var parameter = new StudyParamDef
            {
                Name = name, Default = defaultValue.ToString(), Min = min.ToString(), Max = max.ToString()
            };
            Add(parameter);
            return parameter;
        }
    }

    /// <summary>Where each parameter stands in the study's settings: tab, group and label.</summary>
    public class StudyLayout : List<KeyValuePair<string, StudyParamDef>>
    {
        public StudyParamDef this[string tab, string group, string label]
        {
            set { Add(new KeyValuePair<string, StudyParamDef>(tab + " / " + group + " / " + label, value)); }
        }
    }
}
