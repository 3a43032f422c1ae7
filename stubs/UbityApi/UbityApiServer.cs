// Stand-in for the Ubity provider's web API (call, call_answer, call_hangup, calls), on 127.0.0.1
// only. It keeps the account's calls: /call places one from an extension, Ring brings one in to an
// extension, the far end answers (Answer) or hangs up (HangUp). Requests with another key are
// refused with 403.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UbityApi
{
    public class UbityApiServer
    {
        public class Call
        {
            public string Id, FromNumber, FromName, ToNumber, ToName;
            public bool Answered;
            public double Ts;
        }

        private HttpListener listener;
        private readonly Dictionary<string, Call> calls = new Dictionary<string, Call>();

        public UbityApiServer(string key) { Key = key; }

        public string Key { get; }
        public string Url { get; private set; }
        public List<Call> Calls { get { lock (calls) return calls.Values.ToList(); } }

        public void Start(int port)
        {
            Url = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() => listener?.Close();

        /// <summary>
        /// A call from outside rings the extension; returns its id.
        /// </summary>
        public string Ring(string fromNumber, string fromName, string extension) => Add(fromNumber, fromName, extension, extension);

        /// <summary>
        /// The far end picks up.
        /// </summary>
        public void Answer(string id) { lock (calls) calls[id].Answered = true; }

        /// <summary>
        /// The far end hangs up.
        /// </summary>
        public void HangUp(string id) { lock (calls) calls.Remove(id); }

        private string Add(string fromNumber, string fromName, string toNumber, string toName)
        {
            var call = new Call
            {
                Id = Guid.NewGuid().ToString("N"), FromNumber = fromNumber, FromName = fromName, ToNumber = toNumber, ToName = toName,
                Ts = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds
            };
            lock (calls) calls[call.Id] = call;
            return call.Id;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                var query = context.Request.QueryString;
                int status = 200;
                string answer;
                if (query["key"] != Key)
                {
                    status = 403;
                    answer = "{\"error\":\"invalid key\"}";
                }
                else
                {
                    answer = Handle(context.Request.Url.AbsolutePath.TrimEnd('/'), query, ref status);
                }
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string Handle(string path, System.Collections.Specialized.NameValueCollection query, ref int status)
        {
            lock (calls)
            {
                switch (path)
                {
                    case "/call":
                        if (string.IsNullOrEmpty(query["exten"]) || string.IsNullOrEmpty(query["number"])) break;
                        return "{\"call\":\"" + Add(query["exten"], query["exten"], query["number"], query["number"]) + "\"}";
                    case "/call_answer":
                        if (query["call"] == null || !calls.ContainsKey(query["call"])) break;
                        calls[query["call"]].Answered = true;
                        return "{\"status\":\"ok\"}";
                    case "/call_hangup":
                        if (query["call"] == null || !calls.Remove(query["call"])) break;
                        return "{\"status\":\"ok\"}";
                    case "/calls":
                        if (calls.Count == 0) return "{}";
                        return "{" + string.Join(",", calls.Values.Select(c => "\"" + c.Id + "\":{\"answered\":" + (c.Answered ? "true" : "false")
                            + ",\"from_callerid_name\":" + Quote(c.FromName) + ",\"from_callerid_num\":" + Quote(c.FromNumber)
                            + ",\"to_callerid_name\":" + Quote(c.ToName) + ",\"to_callerid_num\":" + Quote(c.ToNumber)
                            + ",\"ts\":" + c.Ts.ToString(CultureInfo.InvariantCulture) + "}")) + "}";
                }
            }
            status = 404;
            return "{\"error\":\"no such call or request\"}";
        }

        private static string Quote(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}
