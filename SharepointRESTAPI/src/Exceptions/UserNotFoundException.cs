using SharepointRESTAPI.Debugging;
using SharepointRESTAPI.JSON.Sharepoint;

namespace SharepointRESTAPI.Exceptions
{
	public class UserNotFoundException : SharepointException
	{
		public UserNotFoundException(string inUserName, JSONError inErr = null) : base($"User '{inUserName}' could not be found.", inErr) { }

		/// <summary>
		/// Logs when a debugger is given and lets ERR through, then always throws with the user
		/// name in the message.
		/// </summary>
		public static void Throw(string inUserName, JSONError inErr = null, SPDebug debugger = null)
		{
			UserNotFoundException e = new UserNotFoundException(inUserName, inErr);
			debugger.Filter(SPDebug.eMsg.ERR)?.Error(nameof(Throw), e);
			throw e;
		}
	}
}
