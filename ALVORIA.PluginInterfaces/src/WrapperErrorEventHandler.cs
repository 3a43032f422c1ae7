/*
 * Error callback; the exception argument defaults to null when callers omit it.
 */
using System;

namespace ALVORIA.PluginInterfaces.Interfaces
{

    public delegate void WrapperErrorEventHandler(ILinePlugin plugin, bool isCritical, string msg, Exception exception = null);
}
