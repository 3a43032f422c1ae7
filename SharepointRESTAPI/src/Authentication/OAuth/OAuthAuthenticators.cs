using System;
using System.Collections.Generic;
using SharepointRESTAPI.ADAL;

namespace SharepointRESTAPI.Authentication.OAuth
{
    /// <summary>
    /// SharePoint Online sign-ins (app id and secret, tenant, pre-issued token, user and password
    /// at Azure AD): refused (see SPRADALAuthenticator).
    /// </summary>
    public class SPS2SSecurityTokenAuthenticator : SPRADALAuthenticator
    {
        public SPS2SSecurityTokenAuthenticator(S2STokenArgs inArgs) : base("Azure ACS (server to server)") { }

        public SPS2SSecurityTokenAuthenticator(Uri inSharepointSite, string inClientId, Guid inTenantId) : base("Azure AD (tenant " + inTenantId + ")") { }

        /// <summary>
        /// With inClientId null, inSecretOrTenant names the tenant domain; otherwise it is the app's
        /// client secret.
        /// </summary>
        public SPS2SSecurityTokenAuthenticator(Uri inSharepointSite, string inClientId, string inSecretOrTenant) : base("Azure ACS (app id and secret)") { }

        public Dictionary<string, object> Save() { return new Dictionary<string, object>(); }
    }

    public class PreAuthTokenAuthenticator : SPRADALAuthenticator
    {
        public PreAuthTokenAuthenticator(string inPreAuthToken, int inTokenLifeTime) : base("Azure AD (pre-issued token)") { }

        public Uri InitialUri { get; private set; }
    }

    public class SPOOnlineRequestAuthenticator : SPRADALAuthenticator
    {
        public SPOOnlineRequestAuthenticator(Uri inSharepointSite, string inUserName, string inPassword) : base("Azure AD (" + SPWebClientBase.office365STS + ")") { }

        public Dictionary<string, object> Save() { return new Dictionary<string, object>(); }
    }

    /// <summary>
    /// Server-to-server connection info (JSON); Scope is the site.
    /// </summary>
    public class S2STokenArgs
    {
        public Uri Scope { get; set; }
    }
}
