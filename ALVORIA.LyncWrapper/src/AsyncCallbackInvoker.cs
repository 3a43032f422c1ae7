/// <summary>
/// Runs a stored IAsyncResult handler and writes any exception it throws to console output instead
/// of letting it propagate.
/// </summary>
internal sealed class AsyncCallbackInvoker
{
	private System.Action<System.IAsyncResult> _handler;

	public AsyncCallbackInvoker(System.Action<System.IAsyncResult> @action)
	{
		_handler = @action;
	}

	public void InvokeCallback(System.IAsyncResult ia)
	{
		try
		{
			_handler(ia);
		}
		catch (System.Exception ex)
		{
			System.Console.Out.WriteLine(ex);
		}
	}
}
