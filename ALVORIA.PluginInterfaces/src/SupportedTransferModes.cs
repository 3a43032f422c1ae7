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

        // The names the plug-ins use, with the value of the mode they mean.
        NoTransfer = eNone,
        Blind = eBlindTransfer, BlindTransfer = eBlindTransfer, blindtransfer = eBlindTransfer,
        AttendedTransfer = eConsultativeTransfer, ConsultiveOnly = eConsultativeTransfer,
        RequestConsultativeTransferToPhone = eConsultativeTransfer,
        Telephony = eBlindTransfer | eConsultativeTransfer,
    }

    /// <summary>
    /// Transfer modes as the UCC API names them; their bits are the SupportedTransferModes ones.
    /// </summary>
    [Flags]
    public enum TransferModeEx : int
    {
        TRANSFERMODE_SINGLESTEP = SupportedTransferModes.eBlindTransfer,
        TRANSFERMODE_ONESTEP = SupportedTransferModes.eConsultativeTransfer,
    }
}
