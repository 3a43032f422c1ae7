/*
 * Signals a file that could not be found; Throw builds it, logs it through an ERR-filtered
 * debugger if one was passed, then throws it.
 */
using SharepointRESTAPI.Debugging;
using SharepointRESTAPI.JSON.Sharepoint;

namespace SharepointRESTAPI.Exceptions
{
	public class FileNotFoundException : SharepointException
	{
		public FileNotFoundException(string inUri, JSONError inErr = null) : base($"File '{inUri}' could not be found.", inErr) { }

		public static void Throw(string inUri, JSONError inErr = null, SPDebug debugger = null)
		{
			FileNotFoundException e = new FileNotFoundException(inUri, inErr);
			debugger.Filter(SPDebug.eMsg.ERR)?.Error(nameof(Throw), e);
			throw e;
		}
	}
}
