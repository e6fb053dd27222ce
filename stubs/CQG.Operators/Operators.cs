// Stand-in for the host's operator API (namespace CQG.Operators), which can't be had here: the
// interfaces the host calls an operator through and the attribute it finds operators by.
using System;
using System.Collections.Generic;

namespace CQG.Operators
{
    /// <summary>A value the host copies from bar to bar as an operator's state.</summary>
    public interface IDeepCloneable
    {
        object DeepClone();
    }

    /// <summary>Lets an operator ask the host to calculate its bars again.</summary>
    public interface IBarsRebuilder
    {
        void RebuildAll();
        void RebuildRange(DateTime from, DateTime to);
    }

    public interface IOperator
    {
        /// <summary>Returns the number of values each input window holds.</summary>
        int Initialize(IDictionary<string, string> i_params, IBarsRebuilder i_barsRebuilder);

        void Calculate(IList<double>[] i_inputs, double[] io_outputs, ref IDeepCloneable io_state,
                       IList<object> io_primitives);
    }

    /// <summary>
    /// Marks an operator class. The signature is its name, then "@" for each input and the
    /// parameter names, e.g. "SimpleMaOp(@, period)".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CQGOperatorAttribute : Attribute
    {
        public CQGOperatorAttribute(string signature)
        {
            Signature = signature;
            FillInvalids = true;
        }

        public string Signature { get; private set; }

        /// <summary>When true the host repeats the last value in place of a missing one.</summary>
        public bool FillInvalids { get; set; }
    }
}
