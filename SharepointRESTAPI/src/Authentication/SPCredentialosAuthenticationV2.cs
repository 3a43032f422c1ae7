using System;
using System.Collections.Generic;
using System.Net;

namespace SharepointRESTAPI.Authentication
{
    /// <summary>
    /// User name and password as network credentials: the client answers the site's challenge
    /// (NTLM, Negotiate or Basic). SharePoint 2019 and later.
    /// </summary>
    public class SPCredentialosAuthenticationV2 : Authenticator
    {
        private readonly NetworkCredential _credential;

        public SPCredentialosAuthenticationV2(Uri inSharepointSite, string inUserName, string inPassword)
        {
            _credential = new NetworkCredential(inUserName, inPassword);
        }

        public override void AddAuthentication(SPWebClientBase inWebClient)
        {
            inWebClient.RequestCredentials = _credential;
        }

        internal Dictionary<string, object> Save()
        {
            return new Dictionary<string, object> { { "user", _credential.UserName }, { "password", _credential.Password } };
        }
    }
}
