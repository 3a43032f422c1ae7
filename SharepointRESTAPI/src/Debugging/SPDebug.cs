using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace SharepointRESTAPI.Debugging
{
    /// <summary>
    /// The library's debug log: one instance per traced member, written to System.Diagnostics.Trace.
    /// Off (StartMemberDebugging gives null) unless Enabled is set; Level picks the message types
    /// that pass the indexer, so callers write debug.Filter(SPDebug.eMsg.ERR)?.Error(...).
    /// </summary>
    public class SPDebug
    {
        public enum eMsg { ERR, INF }

        public static bool Enabled { get; set; }

        public static eMsg Level { get; set; } = eMsg.INF;

        private readonly string _member;

        private SPDebug(string inMember)
        {
            _member = inMember;
        }

        public static SPDebug StartMemberDebugging([CallerMemberName] string inMember = null)
        {
            return Enabled ? new SPDebug(inMember) : null;
        }

        public SPDebug this[eMsg inType] { get { return inType <= Level ? this : null; } }

        public void Notify(string inMessage)
        {
            Trace.WriteLine(inMessage, _member);
        }

        public void Error(string inMessage, Exception inException = null)
        {
            Trace.TraceError("{0}: {1} {2}", _member, inMessage, inException);
        }

        public void Stop() { }
    }
}
