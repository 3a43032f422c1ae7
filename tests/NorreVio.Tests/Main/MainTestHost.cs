using System;
using System.Collections.Generic;
using System.IO;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.WebService;
using Microsoft.Win32;
using NorreVio.Controller;

namespace NorreVio.Tests.Main
{
    /// <summary>
    /// Points the program's controller at a stand-in CRM seeded with the given server settings and
    /// puts the values of the application's registry key back as they were afterwards.
    /// </summary>
    public class MainTestHost : IDisposable
    {
        private readonly string seed = Path.Combine(Path.GetTempPath(), "norrevio-main-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly Dictionary<string, object> savedValues = new Dictionary<string, object>();

        public MainTestHost(params string[] serverSettings) : this("", serverSettings)
        {
        }

        /// <param name="entities">Further entity elements of the seed file.</param>
        public MainTestHost(string entities, string[] serverSettings)
        {
            var settings = "";
            for (int i = 0; i + 1 < serverSettings.Length; i += 2)
                settings += "<record><attribute name='alvoria_name'>" + serverSettings[i] + "</attribute><attribute name='alvoria_value'>" + serverSettings[i + 1] + "</attribute></record>";
            // The licence check needs the call cache entity to exist before it asks for the licence.
            File.WriteAllText(seed, "<organization name='Main'><entity name='new_phonecallcache'/>" + entities + "<entity name='alvoria_setting'>" + settings + "</entity></organization>");
            using (var root = Registry.CurrentUser.CreateSubKey(DPRegistryController.ApplicationRegistryRoot))
                foreach (var name in root.GetValueNames())
                    savedValues[name] = root.GetValue(name);
            var connection = UIController.Instance.ManagedConnection;
            connection.InitParameters = new InitParameters { CrmServerName = OrganizationServiceFactory.LocalScheme + seed, UserDomain = "TEST", UserName = "agent" };
            connection.ResetConnection();
            ServerSettingsController.Instance.Reset();
            // What the controller keeps for the process is read anew from this organisation.
            typeof(UIController).GetField("metaDataCollection", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(UIController.Instance, null);
            UIController.Instance.ResetLicenseInfo();
        }

        public void Dispose()
        {
            using (var root = Registry.CurrentUser.CreateSubKey(DPRegistryController.ApplicationRegistryRoot))
            {
                foreach (var name in root.GetValueNames())
                    if (!savedValues.ContainsKey(name)) root.DeleteValue(name, false);
                foreach (var value in savedValues)
                    root.SetValue(value.Key, value.Value);
            }
            CrmServer.Organization.Remove(seed);
            File.Delete(seed);
        }
    }
}
