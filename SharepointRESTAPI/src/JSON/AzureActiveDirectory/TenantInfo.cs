/*
 * Data contract for a tenant's OpenID Connect discovery document, mapping the snake_case JSON
 * names to Pascal-case properties through the DataMember names. The explicit string cast turns raw
 * JSON into an instance.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SharepointRESTAPI.JSON.AzureActiveDirectory
{
	[DataContract]
	class TenantInfo : JSONBase
	{
		public TenantInfo() { }

		/// <summary>
		/// Each DataMember Name must match the JSON key exactly, or that property is not filled.
		/// </summary>
		[DataMember(Name = "authorization_endpoint")]
		public string EndpointAuthorization{ get; set; }

		[DataMember(Name = "token_endpoint")]
		public string EndpointToken { get; set; }

		/// <summary>
		/// List properties hold the JSON arrays of supported values as strings.
		/// </summary>
		[DataMember(Name = "token_endpoint_auth_methods_supported")]
		public List<string> SupportedAuthMethodsOnTokenEndpoint { get; set; }

		[DataMember(Name = "jwks_uri")]
		public string JWKSUri { get; set; }

		[DataMember(Name = "response_modes_supported")]
		public List<string> SupportedResponseModes { get; set; }

		[DataMember(Name = "subject_types_supported")]
		public List<string> SupportedSubjectTypes { get; set; }

		[DataMember(Name = "id_token_signing_alg_values_supported")]
		public List<string> SupportedTokenSigningAlgorithms { get; set; }

		/// <summary>
		/// Bool members read JSON true or false, and stay false when the key is absent.
		/// </summary>
		[DataMember(Name = "http_logout_supported")]
		public bool SupportsHttpLogout { get; set; }

		[DataMember(Name = "frontchannel_logout_supported")]
		public bool SupportsFrontchannelLogout { get; set; }

		[DataMember(Name = "end_session_endpoint")]
		public string EndSessionEndpoint { get; set; }

		[DataMember(Name = "response_types_supported")]
		public List<string> SupportedResponseTypes { get; set; }

		[DataMember(Name = "scopes_supported")]
		public List<string> SupportedScopes { get; set; }

		[DataMember(Name = "issuer")]
		public string Issuer { get; set; }

		[DataMember(Name = "claims_supported")]
		public List<string> SupportedClaims { get; set; }

		[DataMember(Name = "microsoft_multi_refresh_token")]
		public bool MicrosoftMultiRefreshToken { get; set; }

		[DataMember(Name = "check_session_iframe")]
		public string CheckSessionIFrame { get; set; }

		[DataMember(Name = "userinfo_endpoint")]
		public string EndpointUserinfo { get; set; }

		[DataMember(Name = "tenant_region_scope")]
		public string TenantRegionScopes { get; set; }

		[DataMember(Name = "cloud_instance_name")]
		public string CloudInstanceName { get; set; }

		/// <summary>
		/// Any exception from JSONSerializer reaches the caller here, unlike the JSONADALException
		/// cast, which returns null instead.
		/// </summary>
		public static explicit operator TenantInfo(string inJson)
		{
			return JSONSerializer<TenantInfo>.FromJson(inJson);
		}
	}
}
