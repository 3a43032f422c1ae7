/*
 * Callback carrying a call identifier plus caller, called, connected and redirected party strings.
 */
using ALVORIA.PluginInterfaces;

namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate void CallStateInfoEventHandler(int uniqueCallIdentifier, string inCallerID, string inCallerIDName, string inCalledID, string inCalledIDName, string inConnectedID, string inRedirectedID);
}
