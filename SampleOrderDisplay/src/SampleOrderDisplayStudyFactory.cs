/*
 * Declares the "Simple Order Display" study: an overlaid study with one output. That output feeds
 * the input plot, its bar time and its seconds since bar start into the SampleOD operator, and it
 * registers the four colour parameters and the size parameter under the Display layout.
 */
using CQG.Operators;
using CQG.Operators.Primitives;
using System.Drawing;

namespace SampleOrderDisplay
{
    public class SampleOrderDisplayStudyFactory : IStudyDefinitionFactory
    {
        public StudyDefinition Create()
        {
            StudyDefinition def = StudyDefinition.CreateStudyDefinition("Simple Order Display", "SOD", "Study Samples");
            def.Overlayed = true;
            // The parameter names in this formula must match the keys that Initialize reads. The
            // output is hidden from the cursor readout.
            def.Outputs.Add("SodOutput", "SampleOD(Input, TimeOf(Input), SecSinceBarOp(Input), buyColorFilled, sellColorFilled, buyColorWorking, sellColorWorking, filledSize)").ShowInCursor = false;
            def.Layout["Display", "Filled", "Buy"] = def.Parameters.AddColor("buyColorFilled", Color.Green);
            def.Layout["Display", "Filled", "Sell"] = def.Parameters.AddColor("sellColorFilled", Color.Red);
            def.Layout["Display", "Working", "Buy"] = def.Parameters.AddColor("buyColorWorking", Color.DarkGreen);
            def.Layout["Display", "Working", "Sell"] = def.Parameters.AddColor("sellColorWorking", Color.DarkRed);
            def.Layout["Display", "Filled", "Size"] = def.Parameters.AddInt("filledSize", 4, 1, 20);
            return def;
        }
    }
}
