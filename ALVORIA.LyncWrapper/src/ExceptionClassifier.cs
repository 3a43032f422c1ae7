/// <summary>
/// Reports whether a SystemException counts as expected. Because each check uses "is", subclasses
/// of the listed types also match, and any other exception type, such as an IOException, returns
/// false.
/// </summary>
internal sealed class ExceptionClassifier
{
	public ExceptionClassifier()
	{
	}

	internal static bool IsExpectedException(System.SystemException x)
	{
		if (!(x is System.NotImplementedException) && !(x is System.ArgumentException) && !(x is System.NullReferenceException) && !(x is System.NotSupportedException) && !(x is System.ArgumentOutOfRangeException) && !(x is System.IndexOutOfRangeException) && !(x is System.InvalidOperationException) && !(x is System.TypeLoadException) && !(x is System.TypeInitializationException) && !(x is System.Runtime.InteropServices.InvalidComObjectException))
		{
			return x is System.InvalidCastException;
		}
		return true;
	}
}
