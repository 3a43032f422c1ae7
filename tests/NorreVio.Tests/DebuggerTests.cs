/*
 * Checks Debugger's static switch. While DebuggingIsActive is false, a member's Information call
 * writes no UserDebug.txt into DebugFolderLocation. Once it is true, Error writes "member:
 * message" and the exception's text, and the exception is kept as LastException.
 */
using System;
using System.IO;
using ALVORIA.CrmDataProvider.PerfectCoding;
using Xunit;

// The tests share static state (debug switch, registry): run them one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorreVio.Tests
{
    public class DebuggerTests
    {
        [Fact]
        public void WritesLinesOnlyWhileDebuggingIsActive()
        {
            // A fresh folder, so no earlier log can already hold the file.
            var folder = Path.Combine(Path.GetTempPath(), "nv-debug-" + Guid.NewGuid().ToString("N"));
            Debugger.DebugFolderLocation = folder;
            try
            {
                Debugger.DebuggingIsActive = false;
                Debugger.UserDebugger.StartMemberDebugging("Quiet", null).Information("not written");
                Assert.False(File.Exists(Path.Combine(folder, "UserDebug.txt")));

                Debugger.DebuggingIsActive = true;
                var member = Debugger.UserDebugger.StartMemberDebugging("Loud", null);
                member.Error("went wrong", new InvalidOperationException("boom"));
                member.StopMemberDebugging();
                var log = File.ReadAllText(Path.Combine(folder, "UserDebug.txt"));
                Assert.Contains("Loud: went wrong", log);
                Assert.Contains("boom", log);
                Assert.IsType<InvalidOperationException>(member.LastException);
            }
            finally
            {
                // The switch is static, so it is turned off again even when an assertion fails.
                Debugger.DebuggingIsActive = false;
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
