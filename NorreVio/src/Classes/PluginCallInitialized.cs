using ALVORIA.PluginInterfaces.Interfaces;

namespace NorreVio.Classes
{
    /// <summary>Raised when a plug-in's call button starts a call.</summary>
    public delegate void PluginCallInitialized(ILinePlugin plugin, string number);
}
