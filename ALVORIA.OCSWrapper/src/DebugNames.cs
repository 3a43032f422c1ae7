using System.Reflection;
using System.Runtime.CompilerServices;

namespace ALVORIA.OCSWrapper
{
    /// <summary>
    /// Names the debug log uses for the calling member.
    /// </summary>
    internal static class MyCaller
    {
        internal static string Create([CallerMemberName] string memberName = "")
        {
            return memberName;
        }
    }

    internal static class MethodIdentifier
    {
        internal static string GetMethodIdentifier(this MethodBase method)
        {
            return method.DeclaringType.FullName + "." + method.Name;
        }
    }

    /// <summary>
    /// Fixed lines the debug log writes at the end of a member.
    /// </summary>
    internal static class ClassMethodNames
    {
        internal const string EndofMethod = "End of method";
        internal const string CatchExceptionInTimeElapsed = "Exception caught, method ends";
    }
}
