using System;
using System.Collections.Generic;
using System.Linq;

namespace ALVORIA.CrmDataProvider.Helper
{
    /// <summary>
    /// A CRM address: the page on the server and its query parameters, which callers add to.
    /// </summary>
    public class Url
    {
        public Url(string address)
        {
            var query = address.IndexOf('?');
            Address = query < 0 ? address : address.Substring(0, query);
            if (query < 0) return;
            foreach (var pair in address.Substring(query + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = pair.IndexOf('=');
                var name = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                Parameters[name] = equals < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(equals + 1));
            }
        }

        public string Address { get; }

        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

        /// <summary>
        /// A page of the connected CRM, relative to the organisation's address (forceIfd: the
        /// organisation is in the host name).
        /// </summary>
        public static Url CreateUrlFromRelativeSource(string relativeUrl, ManagedConnection connection, bool forceIfd = false) =>
            new Url(connection.InitParameters.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(forceIfd) + relativeUrl);

        /// <summary>
        /// The address with the parameter values as they are.
        /// </summary>
        public override string ToString() => Join(v => v);

        /// <summary>
        /// The address with the parameter values escaped for a URL.
        /// </summary>
        public string ToEncodedString() => Join(Uri.EscapeDataString);

        private string Join(Func<string, string> value) =>
            Parameters.Count == 0 ? Address : Address + "?" + string.Join("&", Parameters.Select(p => p.Key + "=" + value(p.Value ?? string.Empty)));
    }
}
