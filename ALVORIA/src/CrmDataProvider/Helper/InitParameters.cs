using System;
using System.Security.Cryptography;
using System.Text;
using ALVORIA.CrmDataProvider.DPController;
using Microsoft.Win32;

namespace ALVORIA.CrmDataProvider.Helper
{
    /// <summary>
    /// The connection profile: which CRM server and organisation, which account, which way of
    /// signing in. Read from and written to the profile key of DPRegistryController.
    /// </summary>
    public class InitParameters
    {
        public InitParameters() { }

        /// <summary>
        /// Reads the named profile (user key first, then machine key); a missing profile leaves
        /// every value empty.
        /// </summary>
        public InitParameters(string profile)
        {
            ActiveProfile = profile;
            using (var key = DPRegistryController.OpenProfileKey(profile))
            {
                if (key == null) return;
                string Read(string name) => key.GetValue(name)?.ToString() ?? string.Empty;
                CrmServerName = Read("CrmServerName");
                OrganisationName = Read("OrganisationName");
                OrganisationFriendlyName = Read("OrganisationFriendlyName");
                UserName = Read("UserName");
                UserDomain = Read("UserDomain");
                UserPassword = Unprotect(Read("UserPassword"));
                WebServiceIntegratedSecurity = Read("IntegratedSecurity") == "1";
                CrmOffline = Read("CrmOffline") == "1";
                if (Enum.TryParse(Read("CrmConnectionType"), out Definitions.eCrmConnectionType type))
                    CrmConnectionType = type;
            }
        }

        public string ActiveProfile { get; set; }
        /// <summary>
        /// The server as entered, e.g. http://crm:5555; local://&lt;name or seed file&gt; names the
        /// in-process stand-in server.
        /// </summary>
        public string CrmServerName { get; set; } = string.Empty;
        public string OrganisationName { get; set; } = string.Empty;
        public string OrganisationFriendlyName { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string UserDomain { get; set; } = string.Empty;
        public string UserPassword { get; set; } = string.Empty;
        public bool WebServiceIntegratedSecurity { get; set; }
        public bool CrmOffline { get; set; }
        public Definitions.eCrmConnectionType CrmConnectionType { get; set; }

        /// <summary>
        /// True when the active profile is set to work against the CRM offline client.
        /// </summary>
        public static bool IsCrmOffline => new InitParameters(DPRegistryController.ActiveProfile).CrmOffline;

        /// <summary>
        /// The server address without a trailing slash.
        /// </summary>
        public string AccessibleCrmServerName => (CrmServerName ?? string.Empty).TrimEnd('/');

        /// <summary>
        /// The address records are opened at, ending with a slash so a page path can follow: on
        /// premise the organisation follows the server (unless the address already ends with it);
        /// with IFD, ADFS, online or forceIfd the organisation is part of the host name.
        /// </summary>
        public string AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(bool forceIfd)
        {
            var server = AccessibleCrmServerName;
            if (!forceIfd && CrmConnectionType == Definitions.eCrmConnectionType.OnPremise && !string.IsNullOrEmpty(OrganisationName)
                && !server.EndsWith("/" + OrganisationName, StringComparison.OrdinalIgnoreCase))
                server += "/" + OrganisationName;
            return server + "/";
        }

        public void WriteToRegistry(string profile) => Write(Registry.CurrentUser, profile, DataProtectionScope.CurrentUser);

        public void WriteToRegistryLocalMachine(string profile) => Write(Registry.LocalMachine, profile, DataProtectionScope.LocalMachine);

        private void Write(RegistryKey hive, string profile, DataProtectionScope scope)
        {
            ActiveProfile = profile;
            using (var key = hive.CreateSubKey(DPRegistryController.ProfileRegistryPath(profile)))
            {
                key.SetValue("CrmServerName", CrmServerName ?? string.Empty);
                key.SetValue("OrganisationName", OrganisationName ?? string.Empty);
                key.SetValue("OrganisationFriendlyName", OrganisationFriendlyName ?? string.Empty);
                key.SetValue("UserName", UserName ?? string.Empty);
                key.SetValue("UserDomain", UserDomain ?? string.Empty);
                key.SetValue("UserPassword", Protect(UserPassword, scope));
                key.SetValue("IntegratedSecurity", WebServiceIntegratedSecurity ? "1" : "0");
                key.SetValue("CrmOffline", CrmOffline ? "1" : "0");
                key.SetValue("CrmConnectionType", CrmConnectionType.ToString());
            }
        }

        // The password is kept encrypted for the user (u:) or the machine (m:) with the system's
        // data protection.
        private static string Protect(string clear, DataProtectionScope scope)
        {
            if (string.IsNullOrEmpty(clear)) return string.Empty;
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(clear), null, scope);
            return (scope == DataProtectionScope.CurrentUser ? "u:" : "m:") + Convert.ToBase64String(data);
        }

        private static string Unprotect(string stored)
        {
            if (string.IsNullOrEmpty(stored) || stored.Length < 2 || stored[1] != ':') return string.Empty;
            try
            {
                var scope = stored[0] == 'm' ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored.Substring(2)), null, scope));
            }
            catch (CryptographicException)
            {
                return string.Empty;
            }
        }
    }

    public static class InitParameterExtensions
    {
        public static string AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(InitParameters parameters, bool forceIfd) =>
            parameters.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(forceIfd);
    }

    public static class InitParameterExtensions2
    {
        public static string AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(InitParameters parameters, bool forceIfd) =>
            parameters.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(forceIfd);
    }
}
