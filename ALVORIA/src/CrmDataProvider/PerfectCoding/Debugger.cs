/*
 * Writes the debug log of the program and its plug-ins. The static Debugger holds the switches and
 * the shared debuggers, each a MemberDebugger bound to a function that yields its file name. A
 * MemberDebugger prefixes every line with its optional scope, a kind and its member name.
 * Debugger.Write checks DebuggingIsActive, resolves the folder and appends under one lock.
 * StartMemberDebugging returns a new MemberDebugger that shares the parent's file function and
 * scope. The BrimeZa types forward to the PerfectCoding ones, so code using either name shares the
 * same switches and files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ALVORIA.CrmDataProvider.PerfectCoding
{
    /// <summary>
    /// The debug log of the program and its plug-ins. While DebuggingIsActive is set, each debugger
    /// appends timestamped lines to its own file in DebugFolderLocation; otherwise nothing is written.
    /// </summary>
    public static class Debugger
    {
        public const string GoodByeMessage = "<< leaving member";
        public const string ByeMessageWithException = "<< leaving member with exception";

        public static bool DebuggingIsActive { get; set; }
        /// <summary>
        /// When set, a failure to write a log line is rethrown from Write instead of being
        /// swallowed.
        /// </summary>
        public static bool ThrowOnException { get; set; }

        /// <summary>
        /// The debug folder, ending with a separator (file names are appended to it); a path that
        /// names a file puts the logs beside that file. The default folder is created.
        /// </summary>
        public static string DebugFolderLocation { get; set; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "NorreVio", "log")).FullName + Path.DirectorySeparatorChar;

        public static string StaticDebugFileName { get; set; } = "StaticDebug.txt";

        /// <summary>
        /// Has a fixed file, no scope and no member name, so its own lines show "-" as the member.
        /// </summary>
        public static IDebugger UserDebugger { get; } = new MemberDebugger(() => "UserDebug.txt", null, null);

        /// <summary>
        /// The lambda reads StaticDebugFileName on every write, so changing that property redirects
        /// later lines, including those of member scopes already started.
        /// </summary>
        public static IDebugger StaticDebugger { get; } = new MemberDebugger(() => StaticDebugFileName, null, null);

        /// <summary>
        /// Each call builds a new debugger, and all of them append to the same file without a
        /// scope.
        /// </summary>
        public static IDebugger PluginDebugger() => new MemberDebugger(() => "PluginDebug.txt", null, null);

        /// <summary>
        /// The scope is the first 8 of the 32 hex digits of the "N" format, so every line of this
        /// debugger starts with "[" plus those 8 digits plus "] ".
        /// </summary>
        public static IDebugger PluginDebugger(Guid id) => new MemberDebugger(() => "PluginDebug.txt", id.ToString("N").Substring(0, 8), null);

        internal static string LogFile(string fileName)
        {
            // With the default "...\log\" there is no extension and the folder is used as is; a
            // value like "C:\logs\app.log" has one, so the logs go to "C:\logs".
            var folder = Path.HasExtension(DebugFolderLocation) ? Path.GetDirectoryName(DebugFolderLocation) : DebugFolderLocation;
            return Path.Combine(folder, fileName);
        }

        private static readonly object writeLock = new object();

        internal static void Write(string fileName, string line)
        {
            // Returns before touching the file system, so while debugging is off no folder or file
            // is created.
            if (!DebuggingIsActive)
                return;
            try
            {
                // One lock for all files, so appends from different threads of this process do not
                // interleave.
                lock (writeLock)
                {
                    var file = LogFile(fileName);
                    // Recreates the folder if it was removed, or if DebugFolderLocation was
                    // pointed somewhere new; an existing folder is left as it is.
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not stop the program.
                if (ThrowOnException)
                    throw;
            }
        }
    }

    /// <summary>
    /// One debugger, or one member's scope of it: each line carries the scope's member name. Its
    /// members are declared under the older name BrimeZa.IDebugger, which callers use too.
    /// </summary>
    public interface IDebugger : BrimeZa.IDebugger
    {
    }
}

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    using System.Reflection;

    /// <summary>
    /// The debug log under its older name: the same switches and debuggers as PerfectCoding.Debugger.
    /// </summary>
    public static class Debugger
    {
        /// <summary>
        /// Both accessors go to the PerfectCoding switches, so setting either name changes both.
        /// </summary>
        public static bool DebuggingIsActive { get => PerfectCoding.Debugger.DebuggingIsActive; set => PerfectCoding.Debugger.DebuggingIsActive = value; }
        public static bool ThrowOnException { get => PerfectCoding.Debugger.ThrowOnException; set => PerfectCoding.Debugger.ThrowOnException = value; }
        public static PerfectCoding.IDebugger UserDebugger => PerfectCoding.Debugger.UserDebugger;
        public static PerfectCoding.IDebugger StaticDebugger => PerfectCoding.Debugger.StaticDebugger;
        public static PerfectCoding.IDebugger PluginDebugger() => PerfectCoding.Debugger.PluginDebugger();
        public static PerfectCoding.IDebugger PluginDebugger(System.Guid id) => PerfectCoding.Debugger.PluginDebugger(id);
    }

    /// <summary>
    /// Derives from the PerfectCoding attribute, so a lookup for the base type also finds members
    /// tagged under this name.
    /// </summary>
    public class MethodNameAttribute : PerfectCoding.MethodNameAttribute
    {
        public MethodNameAttribute(string name) : base(name) { }
    }

    public interface IDebugger
    {
        string MemberName { get; }
        /// <summary>
        /// The file in the debug folder this debugger writes to.
        /// </summary>
        string DebugFileName { get; set; }
        Exception LastException { get; set; }
        PerfectCoding.IDebugger StartMemberDebugging();
        PerfectCoding.IDebugger StartMemberDebugging(string memberName);
        PerfectCoding.IDebugger StartMemberDebugging(string memberName, string information);
        PerfectCoding.IDebugger StartMemberDebugging(string memberName, string information, bool lazy);
        PerfectCoding.IDebugger StartMemberDebugging(MethodBase member, string information);
        void Parameters(params object[] values);
        void Information(string message);
        void Error(string message);
        void Error(Exception exception);
        void Error(string message, Exception exception);
        void InnerError(Exception exception);
        void StopMemberDebugging();
        void StopMemberDebugging(string information);
    }
}

namespace ALVORIA.CrmDataProvider.PerfectCoding
{
    internal class MemberDebugger : IDebugger
    {
        /// <summary>
        /// Not readonly because the DebugFileName setter swaps it; scopes started earlier keep the
        /// function they copied.
        /// </summary>
        private Func<string> fileName;
        private readonly string scope;

        public MemberDebugger(Func<string> fileName, string scope, string memberName)
        {
            this.fileName = fileName;
            this.scope = scope;
            MemberName = memberName;
        }

        public string MemberName { get; }
        public Exception LastException { get; set; }

        public string DebugFileName
        {
            get => fileName();
            // Replaces the function with a constant, so a debugger set this way stops following
            // StaticDebugFileName.
            set => fileName = () => value;
        }

        private void Write(string kind, string message)
        {
            // For example, no scope, kind "INFO", member "A.B" and message "x" give "INFO A.B: x";
            // Debugger.Write then puts the timestamp in front.
            Debugger.Write(fileName(), (scope == null ? "" : "[" + scope + "] ") + kind + " " + (MemberName ?? "-") + ": " + message);
        }

        /// <summary>
        /// StackFrame(1) is the frame of whoever called this overload, so the scope is named after
        /// the calling method.
        /// </summary>
        public IDebugger StartMemberDebugging() => StartMemberDebugging(new System.Diagnostics.StackFrame(1).GetMethod(), null);
        public IDebugger StartMemberDebugging(string memberName) => StartMemberDebugging(memberName, null);
        public IDebugger StartMemberDebugging(string memberName, string information) => StartMemberDebugging(memberName, information, false);
        /// <summary>
        /// A null member gives a null name, logged as "-"; a method with no declaring type gives
        /// ".Name".
        /// </summary>
        public IDebugger StartMemberDebugging(MethodBase member, string information) =>
            StartMemberDebugging(member == null ? null : member.DeclaringType?.Name + "." + member.Name, information);

        /// <summary>
        /// Writes the "&gt;&gt;" line at once and returns a new debugger; this one is unchanged, so
        /// later Parameters, Error and Stop calls belong on the returned scope.
        /// </summary>
        public IDebugger StartMemberDebugging(string memberName, string information, bool lazy)
        {
            var member = new MemberDebugger(fileName, scope, memberName);
            member.Write(">>", information ?? string.Empty);
            return member;
        }

        /// <summary>
        /// A null array logs nothing after the colon, and a null element shows as "null":
        /// Parameters(1, null, "a") gives "1, null, a".
        /// </summary>
        public void Parameters(params object[] values) =>
            Write("PARAM", string.Join(", ", (values ?? new object[0]).Select(v => v == null ? "null" : v.ToString())));

        public void Information(string message) => Write("INFO", message);
        public void Error(string message) => Write("ERROR", message);
        public void Error(Exception exception) => Error(exception?.Message, exception);

        public void Error(string message, Exception exception)
        {
            // Only this scope records the exception; its parent's LastException is not touched.
            LastException = exception;
            Write("ERROR", message + (exception == null ? "" : Environment.NewLine + exception));
        }

        /// <summary>
        /// A null exception concatenates as empty, so the line ends after the colon.
        /// </summary>
        public void InnerError(Exception exception) => Write("INNER", exception?.ToString());
        public void StopMemberDebugging() => StopMemberDebugging(null);
        /// <summary>
        /// Only writes the "&lt;&lt;" line; there is no state to release, so skipping it loses
        /// nothing but that line.
        /// </summary>
        public void StopMemberDebugging(string information) => Write("<<", information ?? string.Empty);
    }

    /// <summary>
    /// Names a member for the debug log.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class MethodNameAttribute : Attribute
    {
        public MethodNameAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
