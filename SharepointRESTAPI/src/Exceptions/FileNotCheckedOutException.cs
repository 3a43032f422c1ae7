/*
 * Signals a file that is not checked out; Throw creates it with the optional SharePoint error,
 * logs it at ERR level when a debugger is given, and throws it.
 */
using SharepointRESTAPI.Debugging;
using SharepointRESTAPI.JSON.Sharepoint;

namespace SharepointRESTAPI.Exceptions
{
	public class FileNotCheckedOutException : SharepointException
	{
		public FileNotCheckedOutException(string inUri, JSONError inErr = null) : base($"File '{inUri}' is not checked out.", inErr) { }

		public static void Throw(string inUri, JSONError inErr = null, SPDebug debugger = null)
		{
			FileNotCheckedOutException e = new FileNotCheckedOutException(inUri, inErr);
			debugger.Filter(SPDebug.eMsg.ERR)?.Error(nameof(Throw), e);
			throw e;
		}
	}
}
