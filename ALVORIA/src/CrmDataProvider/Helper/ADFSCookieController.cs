using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;

namespace ALVORIA.CrmDataProvider.Helper
{
    /// <summary>
    /// Hands the embedded browser the sign-in cookies of an ADFS connection, so pictures and
    /// pages of the CRM open without asking again. Cookies are those of the controller's
    /// CookieContainer (filled by the sign-in); it holds none until the sign-in gave some.
    /// </summary>
    public class ADFSCookieController
    {
        public enum eCookieType { Office, Office365, Adfs }

        private static readonly Dictionary<string, ADFSCookieController> controllers = new Dictionary<string, ADFSCookieController>();

        public static ADFSCookieController Instance(string organisation)
        {
            lock (controllers)
            {
                if (!controllers.TryGetValue(organisation ?? string.Empty, out var controller))
                    controllers[organisation ?? string.Empty] = controller = new ADFSCookieController();
                return controller;
            }
        }

        public CookieContainer Cookies { get; } = new CookieContainer();
        public string CrmServer { get; private set; }
        public string AuthServer { get; private set; }
        public string HomeRealm { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }

        public void Initialize(string crmServer, string proxy, string authServer, string homeRealm, string userName, string password,
            string proxyUser, string proxyPassword, string userAgent, string clientId, string resource, bool persistent)
        {
            CrmServer = crmServer;
            AuthServer = authServer;
            HomeRealm = homeRealm;
            UserName = userName;
            Password = password;
        }

        /// <summary>
        /// Sets the known cookies for the address in the system's browser; false when there are none.
        /// </summary>
        public bool SetCookieForURL(string url, eCookieType type)
        {
            if (string.IsNullOrEmpty(url)) return false;
            var cookies = Cookies.GetCookies(new Uri(url));
            if (cookies.Count == 0 || Environment.OSVersion.Platform != PlatformID.Win32NT) return false;
            var set = true;
            foreach (Cookie cookie in cookies)
                set &= InternetSetCookie(url, cookie.Name, cookie.Value);
            return set;
        }

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool InternetSetCookie(string url, string name, string data);
    }
}
