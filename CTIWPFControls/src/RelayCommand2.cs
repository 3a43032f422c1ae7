/*
 * Wraps an Action and an optional Func<bool> as a WPF ICommand. Execute ignores its parameter and
 * runs the action, and CanExecute returns true when no predicate was supplied. CanExecuteChanged
 * keeps its own delegate list, updated without locks.
 */
using System;
using System.Windows.Input;

internal sealed class RelayCommand2 : ICommand
{
	private readonly Action execute;

	private readonly Func<bool> canExecute;

	private EventHandler canExecuteChanged;

	/// <summary>
	/// execute is required and checked here; a null canExecute means the command can always run.
	/// </summary>
	public RelayCommand2(Action execute, Func<bool> canExecute = null)
	{
		if (execute == null)
		{
			throw new ArgumentNullException(StringResolver.Resolve(-1265894797));
		}
		this.canExecute = canExecute;
		this.execute = execute;
	}

	public void Execute(object parameter)
	{
		execute();
	}

	public bool CanExecute(object parameter)
	{
		if (canExecute == null)
		{
			return true;
		}
		return canExecute();
	}

	public event EventHandler CanExecuteChanged
	{
		// Combines into a new delegate and publishes it with CompareExchange, retrying if another
		// thread changed the list first, so concurrent subscriptions are not lost.
		add
		{
			EventHandler current = canExecuteChanged;
			EventHandler expected;
			do
			{
				expected = current;
				EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
				current = global::System.Threading.Interlocked.CompareExchange(ref canExecuteChanged, updated, expected);
			}
			while (current != expected);
		}
		remove
		{
			EventHandler current = canExecuteChanged;
			EventHandler expected;
			do
			{
				expected = current;
				EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
				current = global::System.Threading.Interlocked.CompareExchange(ref canExecuteChanged, updated, expected);
			}
			while (current != expected);
		}
	}
}
