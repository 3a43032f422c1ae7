/*
 * Three sign-in types, each passing a description of its identity service to the
 * SPRADALAuthenticator base constructor. That constructor throws an AuthenticationException
 * containing the description, so creating any of these types fails.
 */
using System;
using SharepointRESTAPI.ADAL;

namespace SharepointRESTAPI.Authentication
{
    /// <summary>
    /// On-premise sign-ins through ADFS or a claims provider: refused (see SPRADALAuthenticator).
    /// </summary>
    public class SPADFSAuthentication : SPRADALAuthenticator
    {
        /// <summary>
        /// The ADFS address is put into the text of the exception the base constructor throws.
        /// </summary>
        public SPADFSAuthentication(Uri inSharepointSite, string inUserName, string inPassword, string inADFSUrl) : base("ADFS (" + inADFSUrl + ")") { }
    }

    public class Sp2019HomeRealmDiscoveryAuthentication : SPRADALAuthenticator
    {
        public Sp2019HomeRealmDiscoveryAuthentication(Uri inSharepointSite, string inUserName, string inPassword) : base("home-realm discovery (ADFS)") { }
    }

    public class Claims2SharepointAuthenticator : SPRADALAuthenticator
    {
        public Claims2SharepointAuthenticator(string inSamlAuthData) : base("a SAML claims provider") { }

        public Uri InitialUri { get; private set; }
    }
}
