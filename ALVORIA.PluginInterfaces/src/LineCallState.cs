/*
 * Defines call states as single-bit flags in a 32-bit unsigned enum, one bit per TAPI state, plus
 * many alias names that share those values. Because the type is marked Flags, states can be
 * combined and tested bitwise, and no member has the value zero.
 */
using System;

namespace ALVORIA.PluginInterfaces.Interfaces
{
    /// <summary>
    /// Defines a CallState.
    /// These are the same as defined by Microsoft in the TAPI.
    /// </summary>
    [Flags]
    public enum LineCallState: UInt32
    {
#pragma warning disable CA1712 // Do not prefix enum values with type name
        /// <summary>
        /// Each state takes its own bit, from 0x1 up to 0x8000, so all sixteen states fit in the
        /// low 16 bits.
        /// </summary>
        LINECALLSTATE_IDLE = 0x00000001,
        LINECALLSTATE_OFFERING = 0x00000002,
        LINECALLSTATE_ACCEPTED = 0x00000004,
        LINECALLSTATE_DIALTONE = 0x00000008,
        LINECALLSTATE_DIALING = 0x00000010,
        LINECALLSTATE_RINGBACK = 0x00000020,
        LINECALLSTATE_BUSY = 0x00000040,
        LINECALLSTATE_SPECIALINFO = 0x00000080,

        /// <summary>
        /// Combining example: LINECALLSTATE_CONNECTED | LINECALLSTATE_ONHOLD gives 0x500, and
        /// HasFlag on either bit returns true.
        /// </summary>
        LINECALLSTATE_CONNECTED = 0x00000100,
        LINECALLSTATE_PROCEEDING = 0x00000200,
        LINECALLSTATE_ONHOLD = 0x00000400,
        LINECALLSTATE_CONFERENCED = 0x00000800,
        LINECALLSTATE_ONHOLDPENDCONF = 0x00001000,
        LINECALLSTATE_ONHOLDPENDTRANSFER = 0x00002000,
        LINECALLSTATE_DISCONNECTED = 0x00004000,
        LINECALLSTATE_UNKNOWN = 0x00008000,

        // The names the plug-ins and the host use, each with the value of the TAPI state it means.
#pragma warning disable CA1069 // Enums values should not be duplicated
        Idle = LINECALLSTATE_IDLE, OnIdle = LINECALLSTATE_IDLE, lcsIdle = LINECALLSTATE_IDLE, Deallocated = LINECALLSTATE_IDLE,
        /// <summary>
        /// Aliases only add names: Ringing and Offering both equal 0x2, so a switch cannot list
        /// them as separate cases, and ToString may print any of them.
        /// </summary>
        Offering = LINECALLSTATE_OFFERING, Offered = LINECALLSTATE_OFFERING, CallStateOffering = LINECALLSTATE_OFFERING,
        Ringing = LINECALLSTATE_OFFERING, OnRing = LINECALLSTATE_OFFERING, lcsRinging = LINECALLSTATE_OFFERING,
        Accepted = LINECALLSTATE_ACCEPTED,
        Dialtone = LINECALLSTATE_DIALTONE, DialTone = LINECALLSTATE_DIALTONE, DIALTONE = LINECALLSTATE_DIALTONE,
        CallStateDialtone = LINECALLSTATE_DIALTONE, lcsDialtone = LINECALLSTATE_DIALTONE, DialTerm = LINECALLSTATE_DIALTONE,
        Dialing = LINECALLSTATE_DIALING, CallStateDialing = LINECALLSTATE_DIALING, lcsDialing = LINECALLSTATE_DIALING, Initiating = LINECALLSTATE_DIALING,
        Busy = LINECALLSTATE_BUSY,
        Connected = LINECALLSTATE_CONNECTED, OnConnected = LINECALLSTATE_CONNECTED, CallStateConnected = LINECALLSTATE_CONNECTED, lcsConnected = LINECALLSTATE_CONNECTED,
        Conferenced = LINECALLSTATE_CONFERENCED,
        Disconnected = LINECALLSTATE_DISCONNECTED, CallStateDisconnected = LINECALLSTATE_DISCONNECTED,
        /// <summary>
        /// OnRelease and Releasing equal LINECALLSTATE_DISCONNECTED, so a test for Disconnected
        /// also matches them.
        /// </summary>
        OnRelease = LINECALLSTATE_DISCONNECTED, Releasing = LINECALLSTATE_DISCONNECTED,
        Unknown = LINECALLSTATE_UNKNOWN
#pragma warning restore CA1069
#pragma warning restore CA1712 // Do not prefix enum values with type name
    }
}
