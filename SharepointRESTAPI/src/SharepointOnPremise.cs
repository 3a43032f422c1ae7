/*
 * Builds an on-premise client by choosing one authenticator from the given options, storing it,
 * initialising against the site and then fetching context info. A second constructor restores a
 * client from SAML data instead. Login names pass through unchanged, and the derived type strips a
 * domain prefix before delegating.
 */
using SharepointRESTAPI.Authentication;
using System;
using System.Security.Authentication;
using System.Linq;

namespace SharepointRESTAPI
{
    public partial class SharepointOnPremise : SharepointBase
    {
        public SharepointOnPremise(Uri inSharepointSite, string inUserName, string inPassword, bool FormsAuth = false, string ADFSUrl = null, string inHomeRealmDiscoveryServer = null) : base(inSharepointSite)
        {
            Authenticator tAuth = null;
            // A non-empty home realm discovery value takes precedence over the ADFS URL and the
            // forms flag. Only its presence is checked; the value itself is not passed on.
            if (!string.IsNullOrEmpty(inHomeRealmDiscoveryServer))
            {
                tAuth = new Sp2019HomeRealmDiscoveryAuthentication(inSharepointSite, inUserName, inPassword);
            }
            else if (string.IsNullOrEmpty(ADFSUrl))
            {
                if (FormsAuth)
                {
                    tAuth = new SPOFormsAuthentication(inSharepointSite, inUserName, inPassword);
                }
                else
                {
                    // Sp2019 up
                    tAuth = new SPCredentialosAuthenticationV2(inSharepointSite, inUserName, inPassword);
                }
            }
            else
            {
                tAuth = new SPADFSAuthentication(inSharepointSite, inUserName, inPassword, ADFSUrl);
            }

            // The authenticator is assigned before Initialize and the context-info request run.
            _authenticator = tAuth;
            this.Initialize(inSharepointSite);

            this._contextInfo = this.GetContextInfo();
        }

        public SharepointOnPremise(string SamlAuthData)
        {
            // The site address is read from the authenticator, so the authenticator must be
            // created first. No context info is fetched on this path.
            this._authenticator = new Claims2SharepointAuthenticator(SamlAuthData);
            this.Initialize((_authenticator as Claims2SharepointAuthenticator).InitialUri);
        }

        public override string FormatLoginName(string inUserLogin)
        {
            return $"{inUserLogin}";
        }
    }
}

namespace SharepointRESTAPI
{
    public class Sp2013OnPremise : SharepointOnPremise
    {
        /// <summary>
        /// Keeps the part after the first backslash, so "DOMAIN\name" becomes "name". A name with
        /// no backslash has no element at index 1 and falls back to the original, and null stays
        /// null.
        /// </summary>
        public Sp2013OnPremise(Uri inSharepointSite, string inUserName, string inPassword, bool FormsAuth = false, string ADFSUrl = null, string inHomeRealmDiscoveryServer = null)
            : base(inSharepointSite, inUserName?.Split('\\').ElementAtOrDefault(1) ?? inUserName, inPassword, FormsAuth, ADFSUrl, inHomeRealmDiscoveryServer)
        {
        }
    }
}
