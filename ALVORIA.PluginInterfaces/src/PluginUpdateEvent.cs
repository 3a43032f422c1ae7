/*
 * Callback signature taking the affected ILinePlugin as its only argument.
 */
namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate void PluginUpdateEvent(ILinePlugin plugin);
}
