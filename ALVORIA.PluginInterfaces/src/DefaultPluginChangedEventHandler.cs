/*
 * Callback signature whose only argument is one ILinePlugin, passed as the default plugin.
 */
namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate void DefaultPluginChangedEventHandler(ILinePlugin defaultPlugin);
}
