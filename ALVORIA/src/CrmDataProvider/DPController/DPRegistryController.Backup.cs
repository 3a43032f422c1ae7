using System;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace ALVORIA.CrmDataProvider.DPController
{
    /// <summary>
    /// The installer's copy of the application key, and the import of exported registry files.
    /// </summary>
    public partial class DPRegistryController
    {
        public static string ApplicationBackupRegistryRoot => ApplicationRegistryRoot + ".Backup";

        /// <summary>
        /// Set by the installer while it writes a profile to the machine key. This library writes
        /// no values of its own into a new application key, so there is nothing it holds back.
        /// </summary>
        public bool SuspendRootCreate { get; set; }

        private static RegistryKey Hive(eRegHives hive) => hive == eRegHives.LocalMachine ? Registry.LocalMachine : Registry.CurrentUser;

        /// <summary>
        /// Replaces the backup key of the hive by a copy of the application key.
        /// </summary>
        public static void CreateRegistryBackup(eRegHives hive) => Copy(Hive(hive), ApplicationRegistryRoot, ApplicationBackupRegistryRoot);

        /// <summary>
        /// Copies the backup key of the hive back into the application key.
        /// </summary>
        public static void RestoreRegistryBackup(eRegHives hive) => Copy(Hive(hive), ApplicationBackupRegistryRoot, ApplicationRegistryRoot);

        private static void Copy(RegistryKey hive, string from, string to)
        {
            using (var source = hive.OpenSubKey(from))
            {
                if (source == null) return;
                if (to == ApplicationBackupRegistryRoot) hive.DeleteSubKeyTree(to, false);
                using (var target = hive.CreateSubKey(to))
                    CopyTree(source, target);
            }
        }

        private static void CopyTree(RegistryKey source, RegistryKey target)
        {
            foreach (var name in source.GetValueNames())
                target.SetValue(name, source.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), source.GetValueKind(name));
            foreach (var name in source.GetSubKeyNames())
                using (var from = source.OpenSubKey(name))
                using (var to = target.CreateSubKey(name))
                    CopyTree(from, to);
        }

        /// <summary>
        /// Writes the keys and values of an exported registry file (.reg: [HKEY_...\key],
        /// "name"="text", "name"=dword:..., @ for the default value, [-key] to delete).
        /// </summary>
        public static void ImportRegeditFile(string path)
        {
            RegistryKey key = null;
            try
            {
                var pending = new StringBuilder();
                foreach (var raw in File.ReadAllLines(path))
                {
                    var line = raw.Trim();
                    if (line.EndsWith("\\") && !line.StartsWith("["))
                    {
                        pending.Append(line, 0, line.Length - 1);
                        continue;
                    }
                    line = pending.Append(line).ToString();
                    pending.Clear();
                    if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("REGEDIT") || line.StartsWith("Windows Registry Editor")) continue;
                    if (line.StartsWith("["))
                    {
                        key?.Dispose();
                        key = null;
                        var name = line.Trim('[', ']');
                        var delete = name.StartsWith("-");
                        var slash = name.TrimStart('-').IndexOf('\\');
                        var root = name.TrimStart('-').Substring(0, slash < 0 ? name.TrimStart('-').Length : slash);
                        var hive = root == "HKEY_LOCAL_MACHINE" || root == "HKLM" ? Registry.LocalMachine : root == "HKEY_CURRENT_USER" || root == "HKCU" ? Registry.CurrentUser : null;
                        if (hive == null || slash < 0) continue;
                        var sub = name.TrimStart('-').Substring(slash + 1);
                        if (delete) hive.DeleteSubKeyTree(sub, false);
                        else key = hive.CreateSubKey(sub);
                        continue;
                    }
                    if (key == null) continue;
                    var equals = line.StartsWith("@") ? 1 : FindNameEnd(line);
                    if (equals < 0 || equals >= line.Length || line[equals] != '=') continue;
                    var valueName = line.StartsWith("@") ? string.Empty : Unquote(line.Substring(0, equals));
                    var data = line.Substring(equals + 1);
                    if (data == "-") key.DeleteValue(valueName, false);
                    else if (data.StartsWith("dword:")) key.SetValue(valueName, unchecked((int)uint.Parse(data.Substring(6), NumberStyles.HexNumber)), RegistryValueKind.DWord);
                    else if (data.StartsWith("\"")) key.SetValue(valueName, Unquote(data));
                }
            }
            finally
            {
                key?.Dispose();
            }
        }

        // The index of the '=' after a quoted value name.
        private static int FindNameEnd(string line)
        {
            if (!line.StartsWith("\"")) return -1;
            for (var i = 1; i < line.Length; i++)
            {
                if (line[i] == '\\') { i++; continue; }
                if (line[i] == '"') return i + 1;
            }
            return -1;
        }

        private static string Unquote(string quoted)
        {
            var text = new StringBuilder();
            for (var i = 1; i < quoted.Length - 1; i++)
            {
                if (quoted[i] == '\\' && i + 1 < quoted.Length - 1) i++;
                text.Append(quoted[i]);
            }
            return text.ToString();
        }
    }
}
