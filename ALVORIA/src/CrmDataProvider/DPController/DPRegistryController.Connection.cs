using Microsoft.Win32;

namespace ALVORIA.CrmDataProvider.DPController
{
    /// <summary>
    /// Where the CRM connection profiles are kept: one key per profile below Profiles.
    /// </summary>
    public partial class DPRegistryController
    {
        public static string ProfilesRegistryRoot => ApplicationRegistryRoot + @"\Profiles";

        /// <summary>
        /// The key of a profile; an empty name is the profile "Default".
        /// </summary>
        public static string ProfileRegistryPath(string profile) =>
            ProfilesRegistryRoot + @"\" + (string.IsNullOrEmpty(profile) ? "Default" : profile);

        /// <summary>
        /// Opens a profile key for reading: the user's first, then the machine's; null if neither exists.
        /// </summary>
        public static RegistryKey OpenProfileKey(string profile) =>
            Registry.CurrentUser.OpenSubKey(ProfileRegistryPath(profile)) ?? Registry.LocalMachine.OpenSubKey(ProfileRegistryPath(profile));
    }
}
