using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ALVORIA.CrmDataProvider.Helper
{
    /// <summary>
    /// The processes of the current user's session, and ending one.
    /// </summary>
    public static class ProcessWin32
    {
        public static List<Process> GetMyProcessesByName(string name)
        {
            var session = Process.GetCurrentProcess().SessionId;
            return Process.GetProcessesByName(name).Where(p => p.SessionId == session).ToList();
        }

        /// <summary>
        /// False when the process could not be ended (gone already, or not the user's).
        /// </summary>
        public static bool Kill(uint processId)
        {
            try
            {
                Process.GetProcessById((int)processId).Kill();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
