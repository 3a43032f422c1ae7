/*
 * Declares the abstract base for authentication strategies, whose subclasses each configure a
 * given web client.
 */
using System.Security.Cryptography.X509Certificates;

namespace SharepointRESTAPI.Authentication
{
    public abstract class Authenticator
    {
        public enum eAuthentication
        {
            Online,
            NTLM,
            Claims
        }

        /// <summary>
        /// Subclasses attach their own credentials to the passed client.
        /// </summary>
        public abstract void AddAuthentication(SPWebClientBase inWebClient);
    }
}
