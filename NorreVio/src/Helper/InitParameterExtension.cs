/*
 * Provides a bool-to-text test method wrapped in optional member debugging, and a string prefix
 * test. The debugger session opens only while debugging is active and closes in the finally block.
 */
using ALVORIA.CrmDataProvider.PerfectCoding; // Debugger, IDebugger, MethodNameAttribute
using System; // Exception

namespace NorreVio.Helper {
	public static class InitParameterExtensions {
		[ MethodName("TestMethodStatic") ]
		public static string TestMethod(bool param) {
			IDebugger Dbg = default;
			Exception ex;
			string res = null;
			Dbg = null;
			if (Debugger.DebuggingIsActive) {
				Dbg = Debugger.UserDebugger.StartMemberDebugging("TestMethod", null);
			}
			try {
				if (param) {
					res = "TRUE";
				}
				else {
					res = "FALSE";
				}
				if (Debugger.DebuggingIsActive && Dbg != null) {
					Dbg.Information("result");
				}
				return res;
			}
			catch (Exception ex1) {
				// Logs the exception and then each nested inner exception in order, keeps it as
				// LastException and returns null instead of rethrowing.
				if (Debugger.DebuggingIsActive && Dbg != null) {
					Dbg.Error(ex1);
					ex = ex1.InnerException;
					while (ex != null) {
						Dbg.InnerError(ex);
						ex = ex.InnerException;
					}
					Dbg.LastException = ex1;
				}
				if (Debugger.DebuggingIsActive && Dbg != null) {
					Dbg.Information("resultEX");
				}
				return null;
			}
			finally {
				if (Debugger.DebuggingIsActive && Dbg != null) {
					Dbg.StopMemberDebugging();
				}
			}
		}
	}

	public static class StringExtensions {
		/// <summary>
		/// False for a null or empty value or pattern list; null or empty patterns are skipped,
		/// since every string starts with an empty one. StartsWith here compares using the current
		/// culture.
		/// </summary>
		public static bool StartsWithOneOfThem(this string val, string[] patterns) {
			string _item;

			if (string.IsNullOrEmpty(val)) return false;
			if (patterns == null || patterns.Length == 0) return false;

			foreach (string item in patterns) {
				_item = item;
				if (!string.IsNullOrEmpty(_item)) {
					if (val.StartsWith(_item)) return true;
				}
			}
			return false;
		}
	}
}
