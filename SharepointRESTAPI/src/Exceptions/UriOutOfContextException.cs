using SharepointRESTAPI.Debugging;
using SharepointRESTAPI.JSON.Sharepoint;

namespace SharepointRESTAPI.Exceptions
{
	public class UriOutOfContextException : SharepointException
	{
		public UriOutOfContextException(string inUri, string inContext, JSONError inErr = null) : base($"Resource '{inUri}' is out of context. (Requested context: '{inContext}')", inErr) { }

		/// <summary>
		/// The message names both the requested resource and the context it was checked against;
		/// always throws after optional logging.
		/// </summary>
		public static void Throw(string inUri, string inContext, JSONError inErr = null, SPDebug debugger = null)
		{
			UriOutOfContextException e = new UriOutOfContextException(inUri, inContext, inErr);
			debugger.Filter(SPDebug.eMsg.ERR)?.Error(nameof(Throw), e);
			throw e;
		}
	}
}
