using CQG;

namespace SampleOrderDisplay
{
    internal partial class CELWrapper
    {
        /// <summary>
        /// Creates CQGCEL, attaches the event handlers and starts it; instrument requests wait
        /// for cqgCEL_CELStarted.
        /// </summary>
        private void initializeCel()
        {
            _cel = new CQGCEL();
            _cel.CELStarted += cqgCEL_CELStarted;
            _cel.DataError += cqgCEL_DataError;
            _cel.InstrumentSubscribed += cqgCEL_InstrumentSubscribed;
            _cel.IncorrectSymbol += cqgCEL_IncorrectSymbol;
            _cel.GWConnectionStatusChanged += cqgCEL_GWConnectionStatusChanged;
            _cel.OnQueryProgress += cqgCEL_OnQueryProgress;
            _cel.AccountChanged += cqgCEL_AccountChanged;
            _cel.OrderChanged += cqgCEL_OrderChanged;
            _cel.Startup();
        }
    }
}
