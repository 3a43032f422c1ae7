/*
 * Places outgoing click-to-call calls and answers incoming ones for the line plugin, mapping UCC
 * sessions to plugin call ids. PlaceCall rejects empty input, normalises the dialled number,
 * starts a session through GetSessions and stores handleOffset plus the session id in the shared
 * callId field. It then reports the new call, its addresses and the Dialing state through the
 * handlers, and publishes Busy presence. AnswerCall subtracts handleOffset from that same callId
 * field to find the session, so it acts on whichever call last set callId. It accepts or marks the
 * session connected, strips country code and URI parts from the addresses, reports them and
 * publishes Busy. OnCallTimeout clears a pending call and disposes of the timeout timer.
 */
using ALVORIA.CrmDataProvider.BrimeZa;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.Timers;
using Microsoft.Office.Interop.UccApi;
using System.Text.RegularExpressions;

namespace ALVORIA.OCSWrapper
{
    public partial class OCSWrapper : ILinePlugin
    {
        /// <summary>
        /// AnswerCall compares this value with both the session entity state and the remote
        /// participant state. When a session has no local participant, AnswerCall also writes this
        /// value into it.
        /// </summary>
        private const UCC_SESSION_ENTITY_STATE ConnectedSessionState = (UCC_SESSION_ENTITY_STATE) 3;

        /// <summary>
        /// Returns true only when a session was started and the derived callId is non-zero. It
        /// returns false for "00", an empty number or a failed session. A null number also gives
        /// false: number.Equals throws, the inner catch rethrows, and the outer catch sets the
        /// result to false.
        /// </summary>
        [MethodName("makeCall")]
        private bool PlaceCall( string number )
        {
            // Zero stays the marker for "no session was created"; StartCall's result is tested
            // against it below.
            int sessionId = 0;
            // Only the exception path reaches the final return, so this is false whenever it is
            // returned.
            bool result = false;
            // Stays null unless debugging is active, which is why every debug write tests both the
            // flag and the reference.
            IDebugger debugger = null;
            if( Debugger.DebuggingIsActive )
            {
                debugger = Debugger.UserDebugger.StartMemberDebugging( "makeCall", null );
            }

            // These three stay empty unless the session is registered and its participant can be
            // read.
            string remoteAddress = string.Empty;
            string localAddress = string.Empty;
            string remoteUri = string.Empty;
            // Passed to StopMemberDebugging in the finally block so the debug scope is closed on
            // every exit path.
            string memberName = "makeCall";
            try
            {
                // The inner handler logs with its own tag and rethrows; the outer handler turns
                // any failure into a false return.
                try
                {
                    // If debugging is activated then write debug information to the debuglog
                    if( Debugger.DebuggingIsActive && debugger != null )
                    {
                        debugger.Information( "C2C: " + number );
                    }
                    // The check runs on the raw input before cleaning, so an input such as "0-0"
                    // is not caught here.
                    if( number.Equals( "00" ) || number.Equals( string.Empty ) )
                    {
                        if( Debugger.DebuggingIsActive && debugger != null )
                        {
                            debugger.Information( "C2C (error): calling C2C with empty string 00" );
                        }
                        return false;
                    }
                    // While presence is disabled, a refresh timer is created that calls
                    // OnStartupRequested on Tick. Its interval is 24 h, which is 86,400,000 ms and
                    // fits in Int32.
                    if( !GetPresence().IsEnabled() )
                    {
                        this.refreshTimer = new System.Windows.Forms.Timer();
                        this.refreshTimer.Tick += new System.EventHandler( this.OnStartupRequested );
                        TimeSpan interval = new TimeSpan( 24, 0, 0 );
                        refreshTimer.Interval = System.Convert.ToInt32( interval.TotalMilliseconds );
                    }
                    if( Debugger.DebuggingIsActive && debugger != null )
                    {
                        debugger.Information( "About to perform number processing" );
                    }
                    // Only numbers longer than the minimum and without "+" are passed to
                    // numberProcessor. For example, with a minimum of 4, "0201234567" is processed
                    // and "+31201234567" is not.
                    if( number.Length > GetCallController().GetMinimumNumberLength() && !number.Contains( "+" ) )
                    {
                        number = numberProcessor( this, number );
                    }
                    // Keeps only digits, "*" and "#", so "+31 (20) 123-45#" becomes "312012345#".
                    // Because "+" is removed here, no dialled string passed to StartCall ever
                    // contains it.
                    string cleanNumber = Regex.Replace( number, "[^0-9\\*#]", string.Empty, RegexOptions.Compiled | RegexOptions.IgnoreCase );
                    number = cleanNumber;
                    if( Debugger.DebuggingIsActive && debugger != null )
                    {
                        debugger.Information( "Dotting to: " + number );
                    }
                    // The length is tested again after cleaning, because cleaning can shorten a
                    // number. With a minimum of 4, "12-34" becomes "1234" and takes the internal
                    // branch.
                    if( number.Length <= GetCallController().GetMinimumNumberLength() )
                    {
                        // C2C: <= MinimumNumberLength digits is internal number on OCS (if country code not empty)
                        if( !string.IsNullOrEmpty( GetPresence().ServerPort() ) )
                        {
                            if( Debugger.DebuggingIsActive && debugger != null )
                            {
                                debugger.Information( "Strange, also country info in dial: " );
                                debugger.Information( "and number: " + GetPresence().ServerPort() );
                            }
                            // With ServerPort "31" and number "123", the session is started for
                            // "31123".
                            sessionId = GetSessions().StartCall( GetPresence().ServerPort() + number, true );
                        }
                        else
                        {
                            if( Debugger.DebuggingIsActive && debugger != null )
                            {
                                debugger.Information( "Creating session with no manipulation:" );
                            }
                            sessionId = GetSessions().StartCall( number, true );
                        }
                    }
                    else
                    {
                        if( Debugger.DebuggingIsActive && debugger != null )
                        {
                            debugger.Information( "Creating session with normal full number 1" );
                        }
                        sessionId = GetSessions().StartCall( number, true );
                    }
                    if( Debugger.DebuggingIsActive && debugger != null )
                    {
                        debugger.Information( "Creating session with normal full number 2 - Magic: " + sessionId );
                    }
                    // A zero session id means StartCall failed, and the method returns false
                    // without firing any handler.
                    if( (sessionId != 0) )
                    {
                        // Offset the session id to get the call id
                        this.callId = this.handleOffset + sessionId;
                        localAddress = string.Empty;
                        remoteAddress = string.Empty;
                        remoteUri = string.Empty;
                        // When the session is missing from the table, the addresses stay empty and
                        // only a debug dump of the table is written.
                        if( GetSessions().GetCallSessions().ContainsKey( sessionId ) )
                        {
                            // A failure part way through keeps whatever was already read. If
                            // RemoteParticipant throws, localAddress is set and both remote values
                            // stay empty.
                            try
                            {
                                localAddress = GetSessions().GetCallSessions()[ sessionId ].LocalUserAtHost();
                                remoteAddress = GetSessions().GetCallSessions()[ sessionId ].RemoteParticipant().Uri.UserAtHost;
                                remoteUri = GetSessions().GetCallSessions()[ sessionId ].RemoteParticipant().Uri.Value;
                            }
                            catch
                            {
                                if( Debugger.DebuggingIsActive && debugger != null )
                                {
                                    debugger.Information( "Could not get peer name..." );
                                }
                            }
                        }
                        else
                        {
                            if( Debugger.DebuggingIsActive && debugger != null )
                            {
                                debugger.Information( "-------------------------------------" );
                                foreach( KeyValuePair<int, OcsCallSession> kvp in GetSessions().GetCallSessions() )
                                {
                                    debugger.Information( "Key = " + kvp.Key + ", Value = " + kvp.Value + "\n" );
                                }
                                debugger.Information( "*************************************" );
                            }
                        }
                        // When both ends start with the local country code, the call is treated as
                        // internal. Note that the remote address is rebuilt from the dialled
                        // number, not from the URI. Only a leading code is removed. With an empty
                        // country code StartsWith is always true, and the indexer below then
                        // requires the session to exist.
                        if( remoteAddress.StartsWith( GetPresence().ServerPort() ) && localAddress.StartsWith( GetPresence().ServerPort() ) )
                        {
                            if( Debugger.DebuggingIsActive && debugger != null )
                            {
                                debugger.Information( "Removing prefix..." );
                            }
                            remoteAddress = Regex.Replace( number, "^" + Regex.Escape( GetPresence().ServerPort() ), string.Empty );
                            localAddress = Regex.Replace( localAddress, "^" + Regex.Escape( GetPresence().ServerPort() ), string.Empty );
                            GetSessions().GetCallSessions()[ sessionId ].Domain( CallDomain.Internal );
                        }
                        if( Debugger.DebuggingIsActive && debugger != null )
                        {
                            debugger.Information( "Going up" );
                        }

                        // The dialled number has no "+", so this branch can only run when the
                        // remote address still holds the URI value, that is, when the prefix
                        // branch above was not taken.
                        if( remoteUri != null && remoteUri.Contains( "@" ) && remoteAddress.Contains( "+" ) )
                        {
                            // Get the isdn-like phone number
                            remoteAddress = remoteAddress.Split( '@' )[ 0 ];

                            // Remove the plus that might be provided on the url
                            if( remoteAddress.StartsWith( "+" ) )
                            {
                                remoteAddress = remoteAddress.Replace( "+", string.Empty );
                            }
                            if( remoteAddress.StartsWith( "%2B" ) )
                            {
                                remoteAddress = remoteAddress.Replace( "%2B", string.Empty );
                            }
                        }

                        if( Debugger.DebuggingIsActive && debugger != null )
                        {
                            debugger.Information( "Going up: " + callId + ",from: " + remoteAddress );
                        }

                        // The handlers fire in a fixed order: new call, then address info, then
                        // the Dialing state.
                        newCallHandler( callId );
                        if( Debugger.DebuggingIsActive && debugger != null )
                        {
                            debugger.Information( "Going up: " + callId );
                        }

                        // Each address is passed twice, once in each of the two slots for that
                        // side, and the last two arguments are null.
                        callStateInfoHandler( callId, localAddress, localAddress, remoteAddress, remoteAddress, null, null );

                        // callId is zero only when handleOffset plus sessionId is zero. In that
                        // case the new-call and info handlers have already fired before false is
                        // returned.
                        if( callId == 0 )
                        {
                            if( Debugger.DebuggingIsActive && debugger != null )
                            {
                                debugger.Information( "id=0" );
                            }
                            return false;
                        }
                        if( Debugger.DebuggingIsActive && debugger != null )
                        {
                            debugger.Information( "A4" );
                        }
                        // Dialing is reported only after the non-zero callId check has passed.
                        callStateHandler( callId, LineCallState.Dialing );
                        if( Debugger.DebuggingIsActive && debugger != null )
                        {
                            debugger.Information( "A5" );
                        }
                        // Busy is published only on the success path, just before the method
                        // returns true.
                        GetSessions().PublishAvailability( OcsManager.PresenceAvailability.Busy );
                        if( Debugger.DebuggingIsActive && debugger != null )
                        {
                            debugger.Information( "Successfully accepted C2C call, returning true" );
                        }
                        return true;
                    }
                    else
                    {
                        if( Debugger.DebuggingIsActive && debugger != null )
                        {
                            debugger.Information( "Failed to create session, returning false" );
                        }
                        return false;
                    }
                }
                catch( Exception innerException )
                {
                    if( Debugger.DebuggingIsActive && debugger != null )
                    {
                        debugger.Error( "Making C2C(I1) call: ", innerException );
                    }
                    // Passes the exception on to the outer handler, which logs it again and
                    // converts it to false.
                    throw innerException;
                }
            }
            catch( Exception ex )
            {
                if( Debugger.DebuggingIsActive && debugger != null )
                {
                    debugger.Error( "Making C2C: ", ex );
                }
                result = false;
            }
            finally
            {
                if( Debugger.DebuggingIsActive && debugger != null )
                {
                    debugger.StopMemberDebugging( memberName );
                }
            }
            return result;
        }
        /// <summary>
        /// Runs on a System.Timers elapsed event. The pending call is cleared only when both the
        /// timeout handler and the notify handler are set. The timer is then disposed of whether or
        /// not that happened.
        /// </summary>
        private void OnCallTimeout( object sender, ElapsedEventArgs e )
        {
            if( callTimeoutHandler != null && this.notifyHandler != null )
            {
                // Sends the "DoStopPipemode" notice before callTimeoutHandler and pendingNumber
                // are both cleared.
                notifyHandler( this, "DoStopPipemode", false );
                callTimeoutHandler -= new CallTimeoutHandler( PlaceCall );
                callTimeoutHandler = null;
                pendingNumber = null;
            }
            if( callTimeoutTimer != null )
            {
                try
                {
                    // The timer is stopped, disabled and closed, and the field is set to null so
                    // that a later call skips this block. If any step throws, the exception is
                    // ignored and the field keeps its timer.
                    callTimeoutTimer.Stop();
                    callTimeoutTimer.Enabled = false;
                    callTimeoutTimer.Close();
                    callTimeoutTimer = null;
                }
                catch( Exception )
                {
                }
            }
        }
        public void DialDTMF( string exp )
        {
        }
        /// <summary>
        /// Finds the session as callId minus handleOffset; with an offset of 1000, callId 1042 maps
        /// to session 42. It returns false when no session has that id or the inner block throws.
        /// It returns true for calls that are already answered or outbound, and also after a
        /// successful answer.
        /// </summary>
        [MethodName("AnswerCall")]
        public bool AnswerCall()
        {
            OcsCallSession currentCall = null;
            bool _tempReturn = false;
            int sessionID;
            string _debugBase = String.Empty;
            string _localAddress;
            bool _returnValue = false;
            IDebugger debugger = null;
            if( Debugger.DebuggingIsActive )
            {
                debugger = Debugger.UserDebugger.StartMemberDebugging( "AnswerCall", null );
            }
            try
            {
                try
                {
                    // If debugging is activated then write debug information to the debuglog
                    if( Debugger.DebuggingIsActive && debugger != null )
                    {
                        debugger.Information( "AnswerCall" );
                    }
                    // This reverses the offset added in PlaceCall, so callId must still hold the
                    // call being answered.
                    sessionID = callId - handleOffset;

                    if( Debugger.DebuggingIsActive )
                    {
                        if( debugger != null )
                        {
                            debugger.Information( "Answering UCC session: " + sessionID );
                        }
                    }
                    currentCall = null;
                    // Get the right session on which we are able to accept the call
                    if( GetSessions().GetCallSessions().ContainsKey( sessionID ) )
                    {
                        currentCall = GetSessions().GetCallSessions()[ sessionID ];
                    }
                    else
                    {
                        if( Debugger.DebuggingIsActive && debugger != null )
                        {
                            debugger.Information( "-------------------------------------" );
                            foreach( KeyValuePair<int, OcsCallSession> kvp in GetSessions().GetCallSessions() )
                            {
                                debugger.Information( "Key = " + kvp.Key + ", Value = " + kvp.Value + "\n" );
                            }
                            debugger.Information( "*************************************" );
                        }
                    }
                    // When the session is missing, currentCall stays null and the method returns
                    // false.
                    if( currentCall != null )
                    {
                        // Only calls that are unanswered and not outbound are accepted; all others
                        // fall through to the true return without firing any event.
                        if( !currentCall.Answered() && currentCall.Direction() != CallDirection.Outbound )
                        {
                            // Accepting call to internal, we have to check if we are able to accept
                            if( Debugger.DebuggingIsActive && debugger != null )
                            {
                                debugger.Information( "Accepting call to internal" );
                            }
                            // Accept is called only when neither the session nor the remote
                            // participant is in the connected state. Otherwise the call is just
                            // marked connected locally, without Accept.
                            if( ( currentCall.EntityState() != ConnectedSessionState ) && ( currentCall.RemoteParticipant().State != ConnectedSessionState ) )
                            {
                                // We are sure that we can accept, if something fails you will see that below...
                                if( Debugger.DebuggingIsActive && debugger != null )
                                {
                                    debugger.Information( "Calling Accept function to internal" );
                                }
                                // This logging is gated by the call controller's debug flag rather
                                // than by Debugger.DebuggingIsActive.
                                if( GetCallController().IsDebugActive() && debugger != null )
                                {
                                    if( currentCall.LocalParticipant() != null )
                                    {
                                        debugger.Information( "Accepting resumed session " );
                                    }
                                    else
                                    {
                                        debugger.Information( "Accepting regular session" );
                                    }
                                }
                                try
                                {
                                    // After Accept, a session without a local participant gets its
                                    // entity state set to the connected value. Connected is then
                                    // fired before the session is flagged as answered.
                                    currentCall.IncomingEvent().Accept();
                                    if( currentCall.LocalParticipant() == null )
                                    {
                                        currentCall.EntityState( ConnectedSessionState );
                                    }
                                    if( Debugger.DebuggingIsActive && debugger != null )
                                    {
                                        debugger.Information( "Accepted call " + callId + ", firing __CallStateEvent(CALL_CONNECTED)" );
                                    }
                                    callStateHandler( callId, LineCallState.Connected );
                                    currentCall.Answered( true );
                                    if( Debugger.DebuggingIsActive && debugger != null )
                                    {
                                        debugger.Information( "After create talking" );
                                    }
                                }
                                catch( Exception ex )
                                {
                                    if( Debugger.DebuggingIsActive && debugger != null )
                                    {
                                        debugger.Error( "Could not accept call: ", ex );
                                    }
                                    // A failed accept raises a notification and reports
                                    // Disconnected before rethrowing. The inner catch then returns
                                    // false.
                                    RaiseNotify( "Could not accept call: ", true );
                                    callStateHandler( callId, LineCallState.Disconnected );
                                    throw ex;
                                }
                            }
                            else
                            {
                                if( Debugger.DebuggingIsActive && debugger != null )
                                {
                                    debugger.Information( "Call state rang, also important for partial connect" );
                                }
                                if( !currentCall.Answered() )
                                {
                                    if( Debugger.DebuggingIsActive && debugger != null )
                                    {
                                        debugger.Information( "Blablabla" );
                                    }
                                    // This mirrors the accept path without calling Accept: the
                                    // state is set when there is no local participant, Connected
                                    // is fired and Answered is set.
                                    if( currentCall.LocalParticipant() == null )
                                    {
                                        currentCall.EntityState( ConnectedSessionState );
                                    }
                                    if( Debugger.DebuggingIsActive && debugger != null )
                                    {
                                        debugger.Information( "Accepted call " + callId + ", firing __CallStateEvent(CALL_CONNECTED)" );
                                    }
                                    callStateHandler( callId, LineCallState.Connected );
                                    currentCall.Answered( true );
                                    if( Debugger.DebuggingIsActive && debugger != null )
                                    {
                                        debugger.Information( "After create talking" );
                                    }
                                }
                            }
                            if( Debugger.DebuggingIsActive && debugger != null )
                            {
                                debugger.Information( "Mele 0" );
                            }
                            // The stored incoming event is cleared after both paths, whether
                            // Accept was called or not.
                            currentCall.IncomingEvent( null );
                            if( Debugger.DebuggingIsActive && debugger != null )
                            {
                                debugger.Information( "Mele 1" );
                            }
                            _localAddress = currentCall.LocalUri();
                            string remoteUrl;
                            string dnMin;
                            remoteUrl = string.Empty;
                            dnMin = string.Empty;
                            // Without a remote participant, remoteUrl and dnMin stay empty, which
                            // also skips the host-stripping step below.
                            if( currentCall.RemoteParticipant() != null )
                            {
                                remoteUrl = currentCall.RemoteParticipant().Uri.UserAtHost;
                                dnMin = currentCall.RemoteParticipant().Uri.Value;
                            }

                            //Remove default country code prefix, by adjusting to and from addresses
                            if( _localAddress.StartsWith( GetPresence().ServerPort() ) )
                            {
                                if( Debugger.DebuggingIsActive && debugger != null )
                                {
                                    debugger.Information( "Removing prefix..." );
                                }
                                _localAddress = Regex.Replace( _localAddress, "^" + Regex.Escape( GetPresence().ServerPort() ), string.Empty );
                                remoteUrl = Regex.Replace( remoteUrl, "^" + Regex.Escape( GetPresence().ServerPort() ), string.Empty );
                                currentCall.Domain( CallDomain.Internal );
                            }

                            // Keeps the text before the first ";", so "999;user=phone" becomes
                            // "999".
                            if( _localAddress.ToLower().Contains( "user=phone" ) )
                            {
                                if( Debugger.DebuggingIsActive && debugger != null )
                                {
                                    debugger.Information( "_localAddress before: " + _localAddress );
                                }
                                _localAddress = _localAddress.Split( ';' )[ 0 ];
                                if( Debugger.DebuggingIsActive && debugger != null )
                                {
                                    debugger.Information( "_localAddress after: " + _localAddress );
                                }
                            }
                            // Keeps the user part only, so "999@host" becomes "999".
                            if( _localAddress.ToLower().Contains( "@" ) )
                            {
                                if( Debugger.DebuggingIsActive && debugger != null )
                                {
                                    debugger.Information( "_localAddress before: " + _localAddress );
                                }
                                _localAddress = _localAddress.Split( '@' )[ 0 ];
                                if( Debugger.DebuggingIsActive && debugger != null )
                                {
                                    debugger.Information( "_localAddress after: " + _localAddress );
                                }
                            }
                            // The remote host part is removed, so "alice@host" is reported as
                            // "alice". Only inbound calls reach this point.
                            if( currentCall.Direction() == CallDirection.Inbound && dnMin != string.Empty && dnMin.Contains( "@" ) )
                            {
                                remoteUrl = remoteUrl.Split( '@' )[ 0 ];
                                if( Debugger.DebuggingIsActive && debugger != null )
                                {
                                    debugger.Information( "remoteUrl after: " + remoteUrl );
                                }
                            }
                            // As in PlaceCall, Replace removes every "+" or "%2B" in the string
                            // once the string starts with one.
                            if( _localAddress != null && _localAddress.StartsWith( "+" ) )
                            {
                                _localAddress = _localAddress.Replace( "+", string.Empty );
                            }
                            if( _localAddress != null && _localAddress.StartsWith( "%2B" ) )
                            {
                                _localAddress = _localAddress.Replace( "%2B", string.Empty );
                            }
                            if( remoteUrl != null && remoteUrl.StartsWith( "+" ) )
                            {
                                remoteUrl = remoteUrl.Replace( "+", string.Empty );
                            }
                            if( remoteUrl != null && remoteUrl.StartsWith( "%2B" ) )
                            {
                                remoteUrl = remoteUrl.Replace( "%2B", string.Empty );
                            }
                            if( Debugger.DebuggingIsActive && debugger != null )
                            {
                                debugger.Information( "LocalUrl: " + _localAddress + "/RemoteURl: " + remoteUrl );
                                debugger.Information( "Firing event CallStateInfoEvent(" + callId + "==," + _localAddress + "," + _localAddress + "," + remoteUrl + "," + remoteUrl + ",,)" );
                            }
                            // Reports the cleaned addresses in the same four-argument form that
                            // PlaceCall uses.
                            callStateInfoHandler( callId, _localAddress, _localAddress, remoteUrl, remoteUrl, null, null );
                            if( Debugger.DebuggingIsActive && debugger != null )
                            {
                                debugger.Information( "A5" );
                            }
                            // Busy is published only after an inbound call has been answered in
                            // this method.
                            GetSessions().PublishAvailability( OcsManager.PresenceAvailability.Busy );
                            _returnValue = true;
                        }
                        else
                        {
                            if( Debugger.DebuggingIsActive && debugger != null )
                            {
                                debugger.Information( "Outbound call or talking, returning true" );
                            }
                            _returnValue = true;
                        }
                    }
                }
                catch( Exception ex )
                {
                    // Catches failures from the accept path and from the address handling, and
                    // turns them into a false return.
                    if( Debugger.DebuggingIsActive && debugger != null )
                    {
                        debugger.Error( "Answering: " + ex.Message, ex );
                    }
                    _returnValue = false;
                }
                // _debugBase holds the text passed to StopMemberDebugging and stays empty when
                // debugging is off.
                _tempReturn = _returnValue;
                if( Debugger.DebuggingIsActive && debugger != null )
                {
                    _debugBase = "AnswerCall returning " + _tempReturn.ToString();
                }
                return _tempReturn;
            }
            catch( Exception _exception )
            {
                // Reached only for exceptions raised outside the inner try. It logs the whole
                // inner-exception chain and stores the last exception, then rethrows when
                // ThrowOnException is set and returns false otherwise.
                if( Debugger.DebuggingIsActive && debugger != null )
                {
                    debugger.Error( _exception );
                    for( Exception inner = _exception.InnerException; inner != null; inner = inner.InnerException )
                    {
                        debugger.InnerError( inner );
                    }

                    debugger.LastException = _exception;
                }
                if( Debugger.ThrowOnException )
                {
                    throw _exception;
                }
                if( Debugger.DebuggingIsActive && debugger != null )
                {
                    _debugBase = "AnswerCall returning FALSE";
                }
                return false;
            }
            finally
            {
                // Closes the debug scope on every exit, including the rethrow above.
                if( Debugger.DebuggingIsActive && debugger != null )
                {
                    debugger.StopMemberDebugging( _debugBase );
                }
            }
        }
    }
}
