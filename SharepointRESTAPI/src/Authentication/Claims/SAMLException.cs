/*
 * Exception for SAML failures, built from a message plus the underlying inner exception.
 */
using System;

namespace SharepointRESTAPI.Authentication.Claims
{
    public class SAMLException : Exception
    {
        public SAMLException(string message, Exception inInner)
            : base(message, inInner) { }
    }
}
