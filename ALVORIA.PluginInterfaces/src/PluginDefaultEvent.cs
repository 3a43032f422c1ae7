/*
 * Callback signature taking a single ILinePlugin as its only argument.
 */
namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate void PluginDefaultEvent(ILinePlugin plugin);
}
