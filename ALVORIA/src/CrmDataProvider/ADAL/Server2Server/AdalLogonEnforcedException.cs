using System;

namespace ALVORIA.CrmDataProvider.ADAL.Server2Server
{
    /// <summary>
    /// The server demands a new interactive sign-in; the program asks for new connection settings.
    /// </summary>
    public class AdalLogonEnforcedException : Exception
    {
        public AdalLogonEnforcedException(string message, Exception inner = null) : base(message, inner) { }
    }
}
