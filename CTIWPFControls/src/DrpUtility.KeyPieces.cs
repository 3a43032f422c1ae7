/// <summary>
/// The pieces the string decoder of DrpUtility.cs derives its key with. They are inert: no key,
/// and the iterators yield no values, so nothing is decoded (the build carries no string payload).
/// </summary>
internal static class AssemblyKeyGuard
{
	internal static long DeriveAssemblyKey()
	{
		return 0;
	}
}

internal interface IIntIterable
{
}

internal interface IIntResettable
{
}

internal interface IIntCursor
{
	bool MoveNext();
}

internal interface IIntEnumerator<T> : global::System.IDisposable
{
	T GetCurrent();
}

internal abstract class IntIterableBase<T>
{
	public IIntEnumerator<T> GetEnumerator()
	{
		return (IIntEnumerator<T>)this;
	}

	public T GetCurrent()
	{
		return default(T);
	}

	public bool MoveNext()
	{
		return false;
	}

	public void Dispose()
	{
	}
}
