using System;
using System.Collections.Generic;
using System.Security.Principal;
using ALVORIA.CrmDataProvider.DPController;

namespace ALVORIA.CrmDataProvider.Helper
{
    /// <summary>
    /// The user the process runs as.
    /// </summary>
    public static class ProcessHelper
    {
        public class UserInfo
        {
            public string Name { get; set; }
            public string SID { get; set; }
        }

        public static UserInfo CurrentUserInfo
        {
            get
            {
                using (var identity = WindowsIdentity.GetCurrent())
                    return new UserInfo { Name = identity.Name, SID = identity.User?.Value ?? identity.Name };
            }
        }
    }

    /// <summary>
    /// Named values of the library (the registry root and the like).
    /// </summary>
    public static class DPRessourceController
    {
        private static readonly Dictionary<string, Func<string>> values = new Dictionary<string, Func<string>>(StringComparer.OrdinalIgnoreCase)
        {
            { "registryroot", () => DPRegistryController.ApplicationRegistryRoot }
        };

        /// <summary>
        /// The value of a name, or null for an unknown name.
        /// </summary>
        public static string GetString(string name) => name != null && values.TryGetValue(name, out var value) ? value() : null;
    }
}
