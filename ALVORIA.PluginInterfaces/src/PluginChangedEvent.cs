/*
 * Parameterless callback, so subscribers receive no data about what changed.
 */
namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate void PluginChangedEvent();
}
