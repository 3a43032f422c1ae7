/*
 * Callback given a plug-in and a number string that returns a string.
 */
namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate string PluginNumberProcessing(ILinePlugin plugin, string number);
}
