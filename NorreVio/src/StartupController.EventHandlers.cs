using System;
using Microsoft.Win32;
using NorreVio.Controller;
using NorreVio.Models;
using NorreVio.ViewModel;

/// <summary>
/// The event handlers the start-up wires.
/// </summary>
internal sealed partial class StartupController
{
    /// <summary>
    /// Shows a message of the controller or a plug-in at the tray icon.
    /// </summary>
    private void Instance_UserNotify(string title, string message, bool isInformation)
    {
        ViewModelLocator.MainStatic.ShowUserNotify(title, message, !isInformation);
    }

    /// <summary>
    /// After standby the CRM connection is built anew.
    /// </summary>
    private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        if (e.Mode == PowerModes.Resume)
        {
            UIController.Instance.ManagedConnection.ResetConnection();
        }
    }

    /// <summary>
    /// A call of the recent history deleted in the balloon leaves the cached list.
    /// </summary>
    private void CallModelPluginData_OnDeleteOrder(object sender, EventArgs e)
    {
        var callModel = sender as CallModelPluginData;
        if (callModel != null)
        {
            callModel.OnDeleteOrder -= this.CallModelPluginData_OnDeleteOrder;
            ViewModelLocator.MainStatic.CachedCallList.Remove(callModel);
        }
    }
}
