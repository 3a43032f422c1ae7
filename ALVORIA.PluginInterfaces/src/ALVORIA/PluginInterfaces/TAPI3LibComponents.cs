/*
 * Declares a nested int enum of call states numbered 0 to 6, with two extra names that alias
 * existing values.
 */
namespace ALVORIA.PluginInterfaces
{
    public class TAPI3LibComponents
    {
        public enum CALL_STATE : int
        {
            CS_IDLE = 0,
#pragma warning disable CA1069 // Enums values should not be duplicated
            CS_INPROGRESS = 1,
#pragma warning restore CA1069 // Enums values should not be duplicated
            CS_CONNECTED = 2,
            CS_DISCONNECTED = 3,
            CS_OFFERING = 4,
            CS_HOLD = 5,
            CS_QUEUED = 6,
            /// <summary>
            /// Shares value 6 with CS_QUEUED, so turning 6 back into a name may give either one.
            /// </summary>
            CS_LASTITEM = 6,
            // The names the host uses for the same states.
            Offering = CS_OFFERING,
            Connected = CS_CONNECTED
        }
    }
}
