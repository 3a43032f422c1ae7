/*
 * Callback receiving only the integer identifier of a new call.
 */
namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate void NewCallEventHandler(int uniqueCallIdentifier);
}
