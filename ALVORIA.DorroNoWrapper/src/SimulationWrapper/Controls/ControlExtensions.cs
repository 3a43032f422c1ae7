using System;
using System.Windows.Forms;

namespace ALVORIA.SimulationWrapper
{
    public static class ControlExtensions
    {
        /// <summary>Runs the action on the control's UI thread, directly when already on it.</summary>
        public static void InvokeIfRequired<T>(this T control, Action<T> action) where T : Control
        {
            if (control.InvokeRequired)
                control.Invoke(action, control);
            else
                action(control);
        }
    }
}
