/*
 * Signals an attempt to create a list whose name already exists; Throw builds the exception, logs
 * it at ERR level through an optional debugger and throws it.
 */
using SharepointRESTAPI.Debugging;
using SharepointRESTAPI.JSON.Sharepoint;

namespace SharepointRESTAPI.Exceptions
{
	public class ListAlreadyExistsException : SharepointException
	{
		public ListAlreadyExistsException(string inListName, JSONError inErr = null) : base($"List '{inListName}' already exists.", inErr) { }

		public static void Throw(string inListName, JSONError inErr = null, SPDebug debugger = null)
		{
			ListAlreadyExistsException e = new ListAlreadyExistsException(inListName, inErr);
			debugger.Filter(SPDebug.eMsg.ERR)?.Error(nameof(Throw), e);
			throw e;
		}
	}
}
