/*
 * Parameterless callback, so handlers receive no state value in the call.
 */
namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate void PluginStateChangedEventHandler();
}
