/*
 * Builds the organisation service that InitParameters point at, in one of three ways. An address
 * starting with LocalScheme loads the type that StandInType names, by reflection, and gives it the
 * rest of the address and the user name. An OnPremise connection gets a proxy signed in with
 * Windows credentials. Any other connection reads the server's service metadata, gets a security
 * token with user name and password, and builds the proxy from that token. Only this last path
 * sets discovery.
 */
using System;
using System.Net;
using System.ServiceModel.Description;
using ALVORIA.CrmDataProvider.Helper;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Discovery;

namespace ALVORIA.CrmDataProvider.WebService
{
    /// <summary>
    /// Makes the organisation service a profile names: the SDK's service proxy for a real server;
    /// for an address local://&lt;name or seed file&gt; the in-process stand-in server of CrmServer.dll.
    /// </summary>
    public static class OrganizationServiceFactory
    {
        public const string LocalScheme = "local://";
        public const string StandInType = "CrmServer.OrganizationService, CrmServer";

        public static IOrganizationService Create(InitParameters parameters, out IServiceManagement<IDiscoveryService> discovery)
        {
            // discovery stays null on the local and on-premise paths, so callers must allow for a
            // null out value.
            discovery = null;
            var server = parameters.AccessibleCrmServerName;
            if (string.IsNullOrEmpty(server))
                throw new InvalidOperationException(LocalizeMessages.CrmConnectionNotAvailable);
            // The domain and name become "domain\name", or the bare name when there is no domain;
            // on-premise credentials take the domain as a separate value instead.
            var user = string.IsNullOrEmpty(parameters.UserDomain) ? parameters.UserName : parameters.UserDomain + @"\" + parameters.UserName;
            if (server.StartsWith(LocalScheme, StringComparison.OrdinalIgnoreCase))
            {
                // With throwOnError true, a missing type or assembly throws here instead of
                // returning null.
                var type = Type.GetType(StandInType, true);
                try
                {
                    return (IOrganizationService)Activator.CreateInstance(type, server.Substring(LocalScheme.Length), user);
                }
                catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
                {
                    // This unwraps the reflection wrapper, so callers see the constructor's own
                    // exception, although rethrowing it this way restarts its stack trace.
                    throw e.InnerException;
                }
            }

            // The path is appended directly to the returned base address, with no separator added.
            var organizationUri = new Uri(parameters.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(false) + "XRMServices/2011/Organization.svc");
            if (parameters.CrmConnectionType == Definitions.eCrmConnectionType.OnPremise)
            {
                var credentials = new ClientCredentials();
                // Integrated security uses the logged-on process's Windows credentials; otherwise
                // the profile's name, password and domain are used.
                credentials.Windows.ClientCredential = parameters.WebServiceIntegratedSecurity
                    ? CredentialCache.DefaultNetworkCredentials
                    : new NetworkCredential(parameters.UserName, parameters.UserPassword, parameters.UserDomain);
                return new OrganizationServiceProxy(organizationUri, null, credentials, null);
            }

            // Claims (IFD, ADFS, online): the server's own metadata says where to get a token.
            discovery = ServiceConfigurationFactory.CreateManagement<IDiscoveryService>(new Uri(server + "/XRMServices/2011/Discovery.svc"));
            var management = ServiceConfigurationFactory.CreateManagement<IOrganizationService>(organizationUri);
            var authentication = new AuthenticationCredentials();
            authentication.ClientCredentials.UserName.UserName = user;
            authentication.ClientCredentials.UserName.Password = parameters.UserPassword;
            // Authenticate returns a new credentials object holding the token, so the variable is
            // replaced before the token is read.
            authentication = management.Authenticate(authentication);
            return new OrganizationServiceProxy(management, authentication.SecurityTokenResponse);
        }
    }
}
