/*
 * Callback receiving the source ILinePlugin and a log message string.
 */
namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate void LogEventHandler(ILinePlugin plugin, string msg);
}
