/*
 * Signals a locked file; Throw builds the exception with the optional SharePoint error, logs it at
 * ERR level through any given debugger, then throws it.
 */
using SharepointRESTAPI.Debugging;
using SharepointRESTAPI.JSON.Sharepoint;

namespace SharepointRESTAPI.Exceptions
{
	public class FileLockedException : SharepointException
	{
		public FileLockedException(string inUri, JSONError inErr = null) : base($"File '{inUri}' has a lock on it.", inErr) { }

		public static void Throw(string inUri, JSONError inErr = null, SPDebug debugger = null)
		{
			FileLockedException e = new FileLockedException(inUri, inErr);
			debugger.Filter(SPDebug.eMsg.ERR)?.Error(nameof(Throw), e);
			throw e;
		}
	}
}
