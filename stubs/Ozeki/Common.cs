// Stands in for Ozeki.Common and Ozeki.Network of the Ozeki VoIP SIP SDK: licence manager,
// exceptions, event arguments and the transport enum.
using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Keeps the licence the caller sets, as it is; it checks nothing and makes none.
    /// </summary>
    public class LicenseManager
    {
        public static LicenseManager Instance { get; } = new LicenseManager();
        public string LicenseId { get; private set; }
        public string LicenseKey { get; private set; }

        public void SetLicense(string licenseId, string licenseKey)
        {
            LicenseId = licenseId;
            LicenseKey = licenseKey;
        }
    }

    public class LicenseException : Exception { }
    public class MediaException : Exception { }
    public class VoIPException : Exception { }

    public enum SRTPMode { None, Prefer, Force }

    public class GEventArgs<T> : EventArgs
    {
        public GEventArgs(T item) { Item = item; }
        public T Item { get; }
    }
}

namespace Ozeki.Network
{
    public enum TransportType { Udp, Tcp, Tls }
}
