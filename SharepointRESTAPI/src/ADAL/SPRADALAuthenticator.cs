using System.Security.Authentication;
using SharepointRESTAPI.Authentication;

namespace SharepointRESTAPI.ADAL
{
    /// <summary>
    /// Sign-in through an outside identity service (Azure AD, ACS, ADFS) that hands out a bearer
    /// token. Those services are not part of this build: each such authenticator refuses as it is
    /// made.
    /// </summary>
    public abstract class SPRADALAuthenticator : Authenticator
    {
        protected SPRADALAuthenticator(string inService)
        {
            throw new AuthenticationException($"Sign-in through {inService} needs that outside identity service, which is not available here; connect to an on-premise site with user name and password.");
        }

        public string BearerToken { get; protected set; }

        public override void AddAuthentication(SPWebClientBase inWebClient)
        {
            inWebClient.SetHeader("Authorization", "Bearer " + BearerToken);
        }
    }
}
