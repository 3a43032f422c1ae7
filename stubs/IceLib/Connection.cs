// Stand-in for IceLib's connection part: the session that logs a user in to the server (here the
// in-memory StandInServer at 127.0.0.1) and the settings it logs in with.
using System;
using System.ComponentModel;

namespace ININ.IceLib.Connection
{
    public enum ConnectionState { Down, Up }

    [Flags]
    public enum ClassOfService { Reader = 1, Communications = 2 }

    [Flags]
    public enum SupportedMedia { Audio = 1, Desktop = 2, Phone = 4 }

    public class HostEndpoint
    {
        public HostEndpoint(string host, int port)
        {
            Host = host;
            Port = port;
        }

        public string Host { get; }
        public int Port { get; }
    }

    public class HostSettings
    {
        public HostEndpoint HostEndpoint { get; set; }
    }

    public abstract class AuthSettings { }

    public class WindowsAuthSettings : AuthSettings { }

    public class ICAuthSettings : AuthSettings
    {
        public ICAuthSettings(string userId, string password)
        {
            UserId = userId;
            Password = password;
        }

        public string UserId { get; }
        public string Password { get; }
    }

    public abstract class StationSettings { }

    public class WorkstationSettings : StationSettings
    {
        public WorkstationSettings() : this(Environment.MachineName, SupportedMedia.Phone) { }

        public WorkstationSettings(string stationName, SupportedMedia media)
        {
            StationName = stationName;
            SupportedMedia = media;
        }

        public string StationName { get; }
        public SupportedMedia SupportedMedia { get; set; }
    }

    public class RemoteStationSettings : WorkstationSettings
    {
        public RemoteStationSettings(string stationName, SupportedMedia media, string number) : base(stationName, media)
        {
            Number = number;
        }

        public string Number { get; }
    }

    public class RemoteNumberSettings : StationSettings
    {
        public RemoteNumberSettings(SupportedMedia media, string number, bool persistent)
        {
            Number = number;
        }

        public string Number { get; }
    }

    public class StationlessSettings : StationSettings { }

    public class SessionSettings
    {
        public ClassOfService ClassOfService { get; set; }
        public string IsoLanguage { get; set; }
        public string ApplicationName { get; set; }
    }

    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(ConnectionState state, string message, string reason)
        {
            State = state;
            Message = message;
            Reason = reason;
        }

        public ConnectionState State { get; }
        public string Message { get; }
        public string Reason { get; }
    }

    public class Session
    {
        internal Interactions.InteractionsManager interactionsManager;
        internal UnifiedMessaging.UnifiedMessagingManager unifiedMessagingManager;

        public ConnectionState ConnectionState { get; private set; }

        public string UserId { get; private set; }

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        /// <summary>Logs on to the server named in hostSettings; completes before it returns.</summary>
        public void ConnectAsync(SessionSettings sessionSettings, HostSettings hostSettings, AuthSettings authSettings,
            StationSettings stationSettings, AsyncCompletedEventHandler completed, object userState)
        {
            var ic = authSettings as ICAuthSettings;
            string userId = ic != null ? ic.UserId : Environment.UserName;
            string error = StandInServer.LogOn(hostSettings?.HostEndpoint?.Host, userId, ic?.Password);
            if (error == null)
            {
                UserId = userId;
                SetState(ConnectionState.Up, "logged on as " + userId, "LogOn");
            }
            else
            {
                SetState(ConnectionState.Down, error, "LogOnFailed");
            }
            completed?.Invoke(this, new AsyncCompletedEventArgs(error == null ? null : new InvalidOperationException(error), false, userState));
        }

        public void Disconnect()
        {
            SetState(ConnectionState.Down, "logged off", "LogOff");
        }

        private void SetState(ConnectionState state, string message, string reason)
        {
            ConnectionState = state;
            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(state, message, reason));
        }
    }
}
