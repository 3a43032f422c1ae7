/*
 * Callback signature pairing an integer call identifier with a LineCallState value.
 */
using ALVORIA.PluginInterfaces;

namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate void CallStateEventHandler(int uniqueCallIdentifier, LineCallState e);
}
