// Stand-in for the SoftPhone dialer's REST server: answers the calls the SoftPhone plug-in makes
// (dial: /restful/api3, status: /restful/GetStatus, hang-up: /restful/hangup) from its own state,
// on 127.0.0.1 only. A call starts RINGING and is CALLCONNECT once the far end answers (Answer).
// A session id is SessionIdPrefix and the session number (a real server's ids are like 139618510214a1c0001).
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading;

namespace SoftPhoneServer
{
    /// <summary>
    /// Serves on a background thread started by the constructor, one request at a time, until
    /// Dispose closes the listener and GetContext throws. A dial needs userName and callTargetID
    /// and gets the next session number, 101 first. Status and hang-up find their call by stripping
    /// SessionIdPrefix and parsing the rest. Status requests add to StatusPolls, and hang-up marks
    /// the call HANGUP but leaves it in Calls.
    /// </summary>
    public class DialerServer : IDisposable
    {
        public class Call
        {
            public int SessionId;
            public string User, Extension, Target;
            public string Status = "RINGING";
            public int StatusPolls;
        }

        private readonly HttpListener listener = new HttpListener();
        private int nextSession = 100;
        public ConcurrentDictionary<int, Call> Calls { get; } = new ConcurrentDictionary<int, Call>();
        public int Port { get; }
        public string SessionIdPrefix { get; set; } = "";

        public DialerServer(int port)
        {
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/restful/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The far end picks up the call.
        /// </summary>
        public void Answer(int sessionId) => Calls[sessionId].Status = "CALLCONNECT";

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                var query = context.Request.QueryString;
                string answer;
                Call call;
                switch (context.Request.Url.AbsolutePath.ToLowerInvariant())
                {
                    case "/restful/api3":
                        if (string.IsNullOrEmpty(query["userName"]) || string.IsNullOrEmpty(query["callTargetID"]))
                        {
                            answer = "NEGATIVEANSW INR FAILED,MISSING_PARAMETER";
                            break;
                        }
                        call = new Call { SessionId = Interlocked.Increment(ref nextSession), User = query.GetValues("userName")[0], Extension = query["extension"], Target = query["callTargetID"] };
                        Calls[call.SessionId] = call;
                        answer = "POSITIVEANSW INR OK,CALL_SESSION_ID=" + SessionIdPrefix + call.SessionId;
                        break;
                    case "/restful/getstatus":
                        if (!TryFind(query["chgsessionid"], out call)) { answer = "NEGATIVECHGSESSION INR FAILED,NO_SESSION"; break; }
                        call.StatusPolls++;
                        answer = "POSITIVECHGSESSION INR OK,CALL_STATUS=" + call.Status;
                        break;
                    case "/restful/hangup":
                        if (!TryFind(query["hupsessionid"], out call)) { answer = "NEGATIVEHUP INR FAILED,NO_SESSION"; break; }
                        call.Status = "HANGUP";
                        answer = "POSITIVEHUP INR OK";
                        break;
                    default:
                        context.Response.StatusCode = 404;
                        answer = "";
                        break;
                }
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private bool TryFind(string session, out Call call)
        {
            call = null;
            return session != null && session.StartsWith(SessionIdPrefix) && int.TryParse(session.Substring(SessionIdPrefix.Length), out var id) && Calls.TryGetValue(id, out call);
        }

        public void Dispose() => listener.Close();
    }
}
