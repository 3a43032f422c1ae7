/*
 * Callback carrying the source plug-in, a message and an error flag.
 */
namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate void NotifyEventHandler(ILinePlugin plugin, string msg, bool isError);
}
