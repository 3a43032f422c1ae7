/*
 * Signals that the active user has not consented to the requested scopes and carries the consent
 * URI; Throw builds the exception, logs it at ERR level through an optional debugger, and throws
 * it.
 */
using SharepointRESTAPI.Debugging;
using SharepointRESTAPI.JSON.Sharepoint;

namespace SharepointRESTAPI.Exceptions
{
	public class MissingConsentException : SharepointException
	{
		private string fieldConsentUri;
		/// <summary>
		/// The message text is fixed; only the consent URI and the SharePoint error change.
		/// </summary>
		public MissingConsentException(string inConsentUri, JSONError inErr = null) : base("Active User has not consented to the requested scopes", inErr)
		{
			ConsentUri = inConsentUri;
		}

		// Consent Uri
		public string ConsentUri
		{
			get => this.fieldConsentUri;
			set => this.fieldConsentUri = value;
		}


		public static void Throw(string inConsentUri, JSONError inErr = null, SPDebug debugger = null)
		{
			MissingConsentException e = new MissingConsentException(inConsentUri, inErr);
			debugger.Filter(SPDebug.eMsg.ERR)?.Error(nameof(Throw), e);
			throw e;
		}

	}
}
