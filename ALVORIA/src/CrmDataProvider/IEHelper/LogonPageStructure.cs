using System;
using System.Collections.Generic;
using System.Linq;
using ALVORIA.CrmDataProvider.Helper;

namespace ALVORIA.CrmDataProvider.IEHelper
{
    /// <summary>
    /// A sign-in page the embedded browser may be sent to (the ADFS or IFD form of the connected
    /// CRM), and how to fill in the profile's account there.
    /// </summary>
    public class LogonPageStructure
    {
        private static readonly List<LogonPageStructure> registered = new List<LogonPageStructure>();

        public string UrlPart { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }

        /// <summary>
        /// Remembers the sign-in page of a claims connection (none for Windows sign-in).
        /// </summary>
        public static void Register(InitParameters parameters)
        {
            string part;
            switch (parameters.CrmConnectionType)
            {
                case Definitions.eCrmConnectionType.ADFS: part = "/adfs/ls"; break;
                case Definitions.eCrmConnectionType.IFD: part = "/signin.aspx"; break;
                default: return;
            }
            var user = parameters.CrmConnectionType == Definitions.eCrmConnectionType.ADFS && !parameters.UserName.Contains(@"\") && !string.IsNullOrEmpty(parameters.UserDomain)
                ? parameters.UserDomain + @"\" + parameters.UserName : parameters.UserName;
            lock (registered)
            {
                registered.RemoveAll(p => p.UrlPart == part);
                registered.Add(new LogonPageStructure { UrlPart = part, UserName = user, Password = parameters.UserPassword });
            }
        }

        /// <summary>
        /// The registered sign-in page the address belongs to, or null.
        /// </summary>
        public static LogonPageStructure GetLogonTypeForUrl(string url)
        {
            lock (registered)
                return registered.FirstOrDefault(p => url != null && url.IndexOf(p.UrlPart, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Fills the account into the page's user and password fields (by element id) through the
        /// browser's InvokeScript.
        /// </summary>
        public void ProcessJS(object browser, string userElementId, string passwordElementId)
        {
            var invoke = browser?.GetType().GetMethod("InvokeScript", new[] { typeof(string), typeof(object[]) });
            if (invoke == null) return;
            string Escape(string s) => (s ?? string.Empty).Replace(@"\", @"\\").Replace("'", @"\'");
            var script = "var u=document.getElementById('" + Escape(userElementId) + "');if(u)u.value='" + Escape(UserName) + "';" +
                         "var p=document.getElementById('" + Escape(passwordElementId) + "');if(p)p.value='" + Escape(Password) + "';";
            invoke.Invoke(browser, new object[] { "eval", new object[] { script } });
        }
    }
}
