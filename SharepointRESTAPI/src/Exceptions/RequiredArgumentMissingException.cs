/*
 * Signals a required parameter that was not supplied and names it in the message; Throw builds the
 * exception, logs it at ERR level through an optional debugger and throws it.
 */
using SharepointRESTAPI.Debugging;
using SharepointRESTAPI.JSON.Sharepoint;

namespace SharepointRESTAPI.Exceptions
{
	public class RequiredArgumentMissingException : SharepointException
	{
		public RequiredArgumentMissingException(string inArgumentName, JSONError inErr = null) : base($"Parameter '{inArgumentName}' is required.", inErr) { }

		public static void Throw(string inArgumentName, JSONError inErr = null, SPDebug debugger = null)
		{
			RequiredArgumentMissingException e = new RequiredArgumentMissingException(inArgumentName, inErr);
			debugger.Filter(SPDebug.eMsg.ERR)?.Error(nameof(Throw), e);
			throw e;
		}
	}
}
