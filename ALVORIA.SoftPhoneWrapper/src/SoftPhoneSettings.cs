using Microsoft.Win32;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.SoftPhoneWrapper
{
    /// <summary>
    /// The SoftPhone settings the config page edits: centre, agent, extension, and the host and
    /// port of the dialer server, kept as values of the application key of the current user.
    /// </summary>
    public class SoftPhoneSettings
    {
        private readonly SoftPhoneWrapper wrapper;
        private string centerName = string.Empty, agentID = string.Empty, phoneNumber = string.Empty, phoneHost = string.Empty, phonePort = string.Empty;

        public SoftPhoneSettings() { }

        public SoftPhoneSettings(SoftPhoneWrapper wrapper)
        {
            this.wrapper = wrapper;
        }

        /// <summary>
        /// The host that hands the plug-in its registry root.
        /// </summary>
        public IKDTeleHandler GetConfigInfo() => wrapper?.CallController;

        public void Load()
        {
            if (GetConfigInfo() == null)
                return;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(GetConfigInfo().ApplicationRegistryRoot()))
            {
                if (key == null)
                    return;
                centerName = Read(key, "SOFTPHONE_REG_CENTERNAME");
                agentID = Read(key, "SOFTPHONE_REG_AGENTID");
                phoneNumber = Read(key, "SOFTPHONE_REG_PHONENUMBER");
                phoneHost = Read(key, "SOFTPHONE_REG_PHONEHOST");
                phonePort = Read(key, "SOFTPHONE_REG_PHONEPORT");
            }
        }

        private static string Read(RegistryKey key, string resourceName) =>
            (key.GetValue(SoftPhoneWrapper.ResManager.GetString(resourceName)) ?? string.Empty).ToString();

        public string GetBrandCenterName() => centerName;
        public string GetBrandAgentID() => agentID;
        public string GetPhoneNumber() => phoneNumber;
        public string GetPhoneHost() => phoneHost;
        public string GetPhonePort() => phonePort;
    }
}
