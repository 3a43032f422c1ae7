/*
 * Builds an online client from one of several credential forms, each mapped to its own
 * authenticator. It can persist that authenticator's state together with the site address. Login
 * names are prefixed into claims form.
 */
using SharepointRESTAPI.Authentication;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using SharepointRESTAPI.JSON;
using SharepointRESTAPI.JSON.Sharepoint;
using SharepointRESTAPI.Sharepoint.EndPoints;
using SharepointRESTAPI.Helper;
using SharepointRESTAPI.WebClient;
using SharepointRESTAPI.DataObjects;
using SharepointRESTAPI.Debugging;
using SharepointRESTAPI.Authentication.OAuth;
using SharepointRESTAPI.Exceptions;

namespace SharepointRESTAPI
{
    public class SharepointOnline : SharepointBase
    {
        #region --------------------    PUBLIC INTERFACE  --------------------

        public SharepointOnline(string s2sConnectionInfo) : base()
        {
            // The deserialized arguments supply the site scope, so Initialize runs here before the
            // authenticator exists, unlike the token constructor below.
            var tS2STokenArgs = s2sConnectionInfo.Deserialize<S2STokenArgs>();
            this.Initialize(tS2STokenArgs.Scope);
            this._authenticator = new SPS2SSecurityTokenAuthenticator(tS2STokenArgs);
        }

        public SharepointOnline(string preAuthToken, int inTokenLifeTime) : base()
        {
            this._authenticator = new PreAuthTokenAuthenticator(preAuthToken, inTokenLifeTime);
            // InitialUri is read from the authenticator, which is why the authenticator is
            // assigned first.
            this.Initialize((_authenticator as PreAuthTokenAuthenticator).InitialUri);
        }

        public SharepointOnline(Uri inSharepointSite, Guid inTenantInfo) : base(inSharepointSite)
        {
            // Passes null in the client id position, so the tenant Guid, or the domain in the next
            // constructor, is the only identity supplied.
            this._authenticator = new SPS2SSecurityTokenAuthenticator(inSharepointSite, null, inTenantInfo);
        }

        public SharepointOnline(Uri inSharepointSite, string tenantDomain) : base(inSharepointSite)
        {
            this._authenticator = new SPS2SSecurityTokenAuthenticator(inSharepointSite, null, tenantDomain);
        }

        // App-only authentication using ClientID and ClientSecret; access tokens have 1 hr validity and must be refreshed
        public SharepointOnline(string inClientId, string inClientSecret, Uri inSharepointSite) : base(inSharepointSite)
        {
            this._authenticator = new SPS2SSecurityTokenAuthenticator(inSharepointSite, inClientId, inClientSecret);
        }

        public SharepointOnline(Uri inSharepointSite, string inUserName, string inPassword) : base(inSharepointSite)
        {
            // Username and password go to a request authenticator whose state SaveInternal can
            // also persist.
            this._authenticator = new SPOOnlineRequestAuthenticator(inSharepointSite, inUserName, inPassword);
        }

        public override string FormatLoginName(string inUserLogin)
        {
            return $"i:0#.f|membership|{inUserLogin}";
        }

        #endregion --------------------    PUBLIC INTERFACE  --------------------

        #region --------------------    INTERNAL INTERFACE  --------------------

        protected override Object SaveInternal()
        {
            // Starts empty, so authenticators of any other type save only the "uri" entry.
            var tRes = new Dictionary<string, object>();
            if (_authenticator is SPS2SSecurityTokenAuthenticator)
                tRes = (_authenticator as SPS2SSecurityTokenAuthenticator).Save();
            if (_authenticator is SPOOnlineRequestAuthenticator)
                tRes = (_authenticator as SPOOnlineRequestAuthenticator).Save();
            // Dictionary.Add throws if the authenticator's saved data already holds a "uri" key.
            tRes.Add("uri", InitialSharepointUri.ToString());
            return tRes;
        }

        #endregion --------------------    INTERNAL INTERFACE  --------------------
    }
}
