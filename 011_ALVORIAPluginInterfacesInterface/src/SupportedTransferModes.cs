using System;

namespace ALVORIA.PluginInterfaces.Interfaces
{
    [Flags]
    public enum SupportedTransferModes: int
    {
        /// <summary>
        /// eNone is 1, not 0, so it is a set bit; a mode check must test the transfer bits rather
        /// than compare against 0.
        /// </summary>
        eNone = 1,
        eBlindTransfer = 1 << 1,
        eConsultativeTransfer = 1 << 2,
    }
}
