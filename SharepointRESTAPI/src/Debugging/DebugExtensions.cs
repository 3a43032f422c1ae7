/*
 * Picks an SPDebug by message type through its indexer; a null debugger yields null.
 */
namespace SharepointRESTAPI.Debugging
{
	public static class DebugExtensions
	{
		public static SPDebug Filter(this SPDebug inSpd, SPDebug.eMsg inType = SPDebug.eMsg.INF)
		{
			return inSpd?[inType];
		}
	}
}
