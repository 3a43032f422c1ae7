// Stand-in for a SIP desk phone with action URLs, on 127.0.0.1 only. It takes the plug-in's key
// presses (GET /servlet?key=...: digits, OK, ANSWER, X, F_TRANSFER) and reports each change of its
// call to ActionUrl (the plug-in's listener http://<ip>:<port>/Api/) as
// incoming|outgoing|connected|disconnected=remote=sip:<number>@<host>&callid=<n>&displayremote=<name>&local=sip:<extension>@<host>.
// The far end is played by Ring (a call comes in), RemoteAnswer and RemoteHangUp.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace SipPhone
{
    public enum PhoneState { Idle, Ringing, Calling, Connected }

    public class DeskPhone
    {
        private HttpListener listener;
        private readonly object sync = new object();
        private int lastCallId;
        private string remote, remoteName, digits = "";
        private bool transferring;

        public DeskPhone(string extension, string actionUrl)
        {
            Extension = extension;
            ActionUrl = actionUrl;
        }

        public string Extension { get; }
        public string ActionUrl { get; set; }
        public PhoneState State { get; private set; }
        public string Remote => remote;
        public string TransferredTo { get; private set; }
        public List<string> Keys { get; } = new List<string>();

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() => listener?.Close();

        public void Ring(string number, string name = null)
        {
            lock (sync)
            {
                if (State != PhoneState.Idle) return;
                remote = number;
                remoteName = name ?? number;
                lastCallId++;
                Change(PhoneState.Ringing, "incoming");
            }
        }

        public void RemoteAnswer()
        {
            lock (sync) if (State == PhoneState.Calling) Change(PhoneState.Connected, "connected");
        }

        public void RemoteHangUp()
        {
            lock (sync) if (State != PhoneState.Idle) Change(PhoneState.Idle, "disconnected");
        }

        private void Press(string key)
        {
            lock (sync)
            {
                Keys.Add(key);
                if (key == "X")
                {
                    digits = "";
                    if (State != PhoneState.Idle) Change(PhoneState.Idle, "disconnected");
                }
                else if ((key == "ANSWER" || key == "OK") && State == PhoneState.Ringing)
                    Change(PhoneState.Connected, "connected");
                else if (key == "OK" && State == PhoneState.Idle && digits.Length > 0)
                {
                    remote = remoteName = digits;
                    digits = "";
                    lastCallId++;
                    Change(PhoneState.Calling, "outgoing");
                }
                else if (key == "F_TRANSFER" && State == PhoneState.Connected)
                {
                    if (transferring && digits.Length > 0)
                    {
                        TransferredTo = digits;
                        digits = "";
                        Change(PhoneState.Idle, "disconnected");
                    }
                    transferring = State == PhoneState.Connected;
                }
                else if (key.Trim("0123456789*#".ToCharArray()).Length == 0)
                    digits += key;
            }
        }

        private void Change(PhoneState state, string action)
        {
            State = state;
            if (state == PhoneState.Idle) transferring = false;
            var url = ActionUrl + action + "=remote=sip:" + remote + "@127.0.0.1&callid=" + lastCallId
                + "&displayremote=" + Uri.EscapeDataString(remoteName) + "&local=sip:" + Extension + "@127.0.0.1";
            try
            {
                var request = WebRequest.Create(url);
                request.Timeout = 5000;
                using (request.GetResponse()) { }
            }
            catch (WebException) { }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                var key = context.Request.QueryString["key"];
                if (context.Request.Url.AbsolutePath == "/servlet" && !string.IsNullOrEmpty(key))
                    Press(key);
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }
    }
}
