/*
 * Saves and restores a SharepointOnPremise connection as a dictionary. SaveInternal gathers the
 * authenticator's saved values and the site address, and the dictionary constructor rebuilds the
 * connection from uri, user and password. It uses forms authentication whenever a "forms" key is
 * present, whatever its value.
 */
using System;
using System.Collections.Generic;
using SharepointRESTAPI.Authentication;

namespace SharepointRESTAPI
{
    public partial class SharepointOnPremise
    {
        /// <summary>
        /// Reopens a connection written by Save (SharepointBase.Load passes the saved values).
        /// </summary>
        public SharepointOnPremise(Dictionary<string, object> inInfo)
            : this(new Uri((string)inInfo["uri"]), (string)inInfo["user"], (string)inInfo["password"], inInfo.ContainsKey("forms"))
        {
        }

        protected override Object SaveInternal()
        {
            var tRes = new Dictionary<string, object>();
            // With any authenticator other than these two, the result holds only the "uri" key.
            if (_authenticator is SPCredentialosAuthenticationV2)
                tRes = (_authenticator as SPCredentialosAuthenticationV2).Save();
            if (_authenticator is SPOFormsAuthentication)
                tRes = (_authenticator as SPOFormsAuthentication).Save();
            tRes.Add("uri", InitialSharepointUri.ToString());
            return tRes;
        }
    }
}
