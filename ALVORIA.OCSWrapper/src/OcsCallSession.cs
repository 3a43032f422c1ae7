/*
 * Wraps one audio call made through the UCC session API and receives the session, call-control and
 * participant events for it. For an outbound call, StartSession creates the session, builds a tel:
 * or sip: URI from the dialed number depending on which of the manager's endpoints the session
 * manager is, adds the remote party, then assigns local and remote participants and subscribes
 * this object to their events. Wrap_BlindTransfer and Wrap_ConsultativeTransfer start transfers.
 * OnStateChanged and OnTransferProgress then react to state changes by calling into the
 * OcsManager's wrapper to answer, drop, swap or notify. State shared between calls lives in the
 * manager: its call-session dictionary keyed by call id and its deferred and capped transfer
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.UccApi;
using ALVORIA.CrmDataProvider.BrimeZa;
using MiscFunc = System.Windows.Forms.MessageBox;

namespace ALVORIA.OCSWrapper
{
	/// <summary>
	/// Implements four UCC event-sink interfaces; StartSession and the transfer methods register
	/// this instance through OcsManager.AdviseEvents, so the callbacks below only fire for objects
	/// that have been advised.
	/// </summary>
	internal sealed class OcsCallSession : _IUccSessionEvents, _IUccSessionCallControlEvents, _IUccSessionParticipantEvents, _IUccSessionParticipantCollectionEvents
	{
		/// <summary>
		/// Entity-state values that participant State and transfer TransferState are compared
		/// against; StateIdle is also the starting value of entityState.
		/// </summary>
		private const UCC_SESSION_ENTITY_STATE StateIdle = (UCC_SESSION_ENTITY_STATE)1;

		private const UCC_SESSION_ENTITY_STATE StateConnecting = (UCC_SESSION_ENTITY_STATE)2;

		private const UCC_SESSION_ENTITY_STATE StateConnected = (UCC_SESSION_ENTITY_STATE)3;

		private const UCC_SESSION_ENTITY_STATE StateDisconnected = (UCC_SESSION_ENTITY_STATE)5;

		/// <summary>
		/// Change reasons that OnStateChanged compares against when the local participant
		/// disconnects, to tell a platform drop from a normal hang-up.
		/// </summary>
		private const UCC_PARTICIPANT_STATE_CHANGE_REASON ReasonNormal = (UCC_PARTICIPANT_STATE_CHANGE_REASON)0;

		private const UCC_PARTICIPANT_STATE_CHANGE_REASON ReasonPlatformDrop = (UCC_PARTICIPANT_STATE_CHANGE_REASON)3;

		/// <summary>
		/// Session type passed to CreateSession in StartSession.
		/// </summary>
		private const UCC_SESSION_TYPE AudioVideoSession = (UCC_SESSION_TYPE)1;

		/// <summary>
		/// Media type passed to CreateChannel when the new participant supports audio/video.
		/// </summary>
		private const UCC_MEDIA_TYPES AudioMedia = (UCC_MEDIA_TYPES)1;

		/// <summary>
		/// Leaves manager, session manager and direction unset, so the methods that go through
		/// manager need an instance built with the four-argument constructor.
		/// </summary>
		public OcsCallSession()
		{
			this.ConsultativeTransferStarted(false);
		}

		/// <summary>
		/// Only records the call key, session manager, owning OcsManager and direction; no UCC
		/// session is created here, that happens in StartSession.
		/// </summary>
		[MethodName("OCSCall")]
		public OcsCallSession(int sessionKey, CallDirection direction, IUccSessionManager sessionManager, OcsManager ocsManager)
		{
			IDebugger debugger;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging("OCSCall", null);
			}
			else
			{
				debugger = null;
			}
			try
			{
				// callId is the key this call has in the manager's call-session dictionary and the
				// id placed in the operation context of AddParticipant.
				this.callId = sessionKey;
				this.SessionManager(sessionManager);
				this.manager = ocsManager;
				this.Direction(direction);
				this.ConsultativeTransferStarted(false);
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Do DialCall sessionKey=" + this.callId.ToString() + " callDirection=" + direction.ToString());
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Exit DialCall");
				}
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(ex);
					// Walks the whole InnerException chain so every nested cause is logged, not
					// just the outermost.
					for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						debugger.InnerError(innerException);
					}
					debugger.LastException = ex;
				}
				// With ThrowOnException off the exception is swallowed and the object keeps
				// whatever fields were set before the failure.
				if (Debugger.ThrowOnException)
				{
					throw;
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Exit DialCall");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					// The finally block pairs StopMemberDebugging with the earlier
					// StartMemberDebugging on every exit path, including a rethrow.
					debugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Lock-free add: the delegate read is combined with the new handler and written back only
		/// if the field still holds what was read; if another thread changed it meanwhile,
		/// CompareExchange returns the newer value and the loop retries with it.
		/// </summary>
		public void AddConsultativeTransferHandler(OcsCallSession.ConsultativeTransferHandler handler)
		{
			OcsCallSession.ConsultativeTransferHandler current = this.consultativeTransferHandler;
			OcsCallSession.ConsultativeTransferHandler original;
			do
			{
				original = current;
				OcsCallSession.ConsultativeTransferHandler combined = (OcsCallSession.ConsultativeTransferHandler)Delegate.Combine(original, handler);
				// CompareExchange returns the value that was in the field before the call, so
				// equality with original means the write took place.
				current = Interlocked.CompareExchange(ref this.consultativeTransferHandler, combined, original);
			}
			while (current != original);
		}

		/// <summary>
		/// Same retry loop as the add; Delegate.Remove drops the last occurrence of handler, leaves
		/// the list unchanged if it is absent, and yields null when the only handler is removed.
		/// </summary>
		public void RemoveConsultativeTransferHandler(OcsCallSession.ConsultativeTransferHandler handler)
		{
			OcsCallSession.ConsultativeTransferHandler current = this.consultativeTransferHandler;
			OcsCallSession.ConsultativeTransferHandler original;
			do
			{
				original = current;
				OcsCallSession.ConsultativeTransferHandler remaining = (OcsCallSession.ConsultativeTransferHandler)Delegate.Remove(original, handler);
				current = Interlocked.CompareExchange(ref this.consultativeTransferHandler, remaining, original);
			}
			while (current != original);
		}

		/// <summary>
		/// outboundAllowed gates the session-creation step of StartSession; when false an outbound
		/// call must already have its Session set.
		/// </summary>
		internal bool OutboundAllowed()
		{
			return this.outboundAllowed;
		}

		internal void OutboundAllowed(bool value)
		{
			this.outboundAllowed = value;
		}

		/// <summary>
		/// Getter and setter pairs are written as overloaded methods; changing callId does not
		/// re-key the manager's dictionary.
		/// </summary>
		public int CallId()
		{
			return this.callId;
		}

		public void CallId(int value)
		{
			this.callId = value;
		}

		public IUccSessionParticipant LocalParticipant()
		{
			return this.localParticipant;
		}

		public void LocalParticipant(IUccSessionParticipant value)
		{
			this.localParticipant = value;
		}

		public IUccSessionParticipant RemoteParticipant()
		{
			return this.remoteParticipant;
		}

		public void RemoteParticipant(IUccSessionParticipant value)
		{
			this.remoteParticipant = value;
		}

		/// <summary>
		/// Prefers the local participant's live State; the stored entityState is only reported
		/// while there is no local participant, such as the StateConnecting value StartSession
		/// sets.
		/// </summary>
		public UCC_SESSION_ENTITY_STATE EntityState()
		{
			if (this.LocalParticipant() != null)
			{
				return this.LocalParticipant().State;
			}
			return this.entityState;
		}

		public void EntityState(UCC_SESSION_ENTITY_STATE value)
		{
			this.entityState = value;
		}

		public IUccSessionManager SessionManager()
		{
			return this.sessionManager;
		}

		public void SessionManager(IUccSessionManager value)
		{
			this.sessionManager = value;
		}

		public IUccSession Session()
		{
			return this.session;
		}

		public void Session(IUccSession value)
		{
			this.session = value;
		}

		public IUccSessionCallControl CallControl()
		{
			return this.callControl;
		}

		public void CallControl(IUccSessionCallControl value)
		{
			this.callControl = value;
		}

		public CallDirection Direction()
		{
			return this.direction;
		}

		public void Direction(CallDirection value)
		{
			this.direction = value;
		}

		public CallDomain Domain()
		{
			return this.domain;
		}

		public void Domain(CallDomain value)
		{
			this.domain = value;
		}

		public bool Answered()
		{
			return this.answered;
		}

		public void Answered(bool value)
		{
			this.answered = value;
		}

		public IUccIncomingSessionEvent IncomingEvent()
		{
			return this.incomingEvent;
		}

		public void IncomingEvent(IUccIncomingSessionEvent value)
		{
			this.incomingEvent = value;
		}

		/// <summary>
		/// Reads the local and remote participant again from the session, the way StartSession
		/// assigns them.
		/// </summary>
		internal void Refresh()
		{
			// Requires Session to be non-null; each participant found overwrites the previous
			// choice, so with more than one participant on a side the last one enumerated is kept.
			foreach (IUccSessionParticipant participant in this.Session().Participants)
			{
				if (participant.IsLocal == (this.Direction() == CallDirection.Outbound))
				{
					this.LocalParticipant(participant);
				}
				else
				{
					this.RemoteParticipant(participant);
				}
			}
		}

		public bool ConsultativeTransferStarted()
		{
			return this.consultativeTransferStarted;
		}

		public void ConsultativeTransferStarted(bool value)
		{
			this.consultativeTransferStarted = value;
		}

		/// <summary>
		/// Returns an empty string rather than null while no local participant is assigned.
		/// </summary>
		public string LocalUserAtHost()
		{
			if (this.localParticipant != null)
			{
				return this.localParticipant.Uri.UserAtHost;
			}
			return string.Empty;
		}

		public string LocalUri()
		{
			if (this.localParticipant != null)
			{
				return this.localParticipant.Uri.Value;
			}
			return string.Empty;
		}

		/// <summary>
		/// The local side decides first and the remote side can only turn true into false. Example:
		/// local Disconnected with no remote gives true; local Disconnected with remote Connected
		/// gives false. A missing remote counts as terminated.
		/// </summary>
		public bool AreParticipantsTerminated()
		{
			bool result;
			if (this.LocalParticipant() != null)
			{
				result = (this.LocalParticipant().State == StateDisconnected);
			}
			else
			{
				result = (this.EntityState() == StateDisconnected);
			}
			if (this.RemoteParticipant() != null)
			{
				result = (result && this.RemoteParticipant().State == StateDisconnected);
			}
			return result;
		}

		/// <summary>
		/// Same shape as AreParticipantsTerminated: local Connected with no remote participant
		/// assigned gives true, so a one-sided call can count as both connected.
		/// </summary>
		public bool AreBothConnected()
		{
			bool result;
			if (this.LocalParticipant() != null)
			{
				result = (this.LocalParticipant().State == StateConnected);
			}
			else
			{
				result = (this.EntityState() == StateConnected);
			}
			if (this.RemoteParticipant() != null)
			{
				result = (result && this.RemoteParticipant().State == StateConnected);
			}
			return result;
		}

		/// <summary>
		/// Unlike IsLocalConnected there is no fallback here; without a remote participant the
		/// answer is always false.
		/// </summary>
		public bool IsRemoteConnected()
		{
			if (this.RemoteParticipant() != null)
			{
				return this.RemoteParticipant().State == StateConnected;
			}
			return false;
		}

		/// <summary>
		/// Falls back to EntityState(), which itself reads the stored entityState when no local
		/// participant exists.
		/// </summary>
		public bool IsLocalConnected()
		{
			if (this.LocalParticipant() != null)
			{
				return this.LocalParticipant().State == StateConnected;
			}
			return this.EntityState() == StateConnected;
		}

		/// <summary>
		/// Returns true only once participants are assigned and events advised; any failure returns
		/// false. When the call is inbound or outboundAllowed is false, no session is created and
		/// Session must have been set beforehand.
		/// </summary>
		[MethodName("StartSession")]
		internal bool StartSession(string number)
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging("StartSession", null);
			}
			string exitMessage = string.Empty;
			bool started = false;
			bool result;
			try
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Do StartSession number = " + number);
				}
				try
				{
					// Both conditions are needed for this method to create its own session and
					// dial; every other case only wires up the existing session.
					if (this.Direction() == CallDirection.Outbound && this.outboundAllowed)
					{
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("Use EP to Create Session");
						}
						try
						{
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("Create Session");
							}
							// A failure here returns false before any participant, domain or event
							// state is touched.
							this.Session(this.SessionManager().CreateSession(AudioVideoSession, null));
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("End Create Session");
							}
						}
						catch (Exception ex)
						{
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Error("Session Creation failed!", ex);
							}
							started = false;
							result = started;
							return result;
						}
						IUccSessionParticipant uccSessionParticipant = null;
						// Domain starts as External and becomes Internal when the number's length
						// is at most the configured minimum. Example with a minimum of 4: "1234"
						// is Internal, "12345" stays External.
						this.Domain(CallDomain.External);
						// A null number throws here, and the catch further down turns that into a
						// false result.
						if (number.Length <= this.manager.GetOcsWrapper().GetCallController().GetMinimumNumberLength())
						{
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("Domain Detected : Because keypad entry is less than minimum digit sequence configured");
							}
							this.Domain(CallDomain.Internal);
						}
						try
						{
							UccUri uri = null;
							// The session manager is cast to IUccEndpoint so the manager can
							// compare it with its primary and proxy endpoints; the branch taken
							// decides the URI form.
							if (this.manager.IsPrimaryEndpoint((IUccEndpoint)this.SessionManager()))
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("SipPhone");
								}
								if (!number.Contains("@telephony.example"))
								{
									// The nu() flag of the presence settings chooses which of the two dtg values, ei() or
									// eh(), goes into the URI.
									if (!this.manager.GetOcsWrapper().GetPresence().nu())
									{
										uri = this.manager.GetUriManager().ParseUri("tel:" + number + "@telephony.example;dtg=" + this.manager.GetOcsWrapper().GetPresence().ei() + ";user=phone");
									}
									else
									{
										uri = this.manager.GetUriManager().ParseUri("tel:" + number + "@telephony.example;dtg=" + this.manager.GetOcsWrapper().GetPresence().eh() + ";user=phone");
									}
								}
								else
								{
									uri = this.manager.GetUriManager().ParseUri("tel:" + number);
								}
							}
							else if (this.manager.IsProxyEndpoint((IUccEndpoint)this.SessionManager()))
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("AVPhone");
								}
								// For the proxy endpoint the number only receives a "sip:" prefix,
								// with no host or parameters added.
								uri = this.manager.GetUriManager().ParseUri("sip:" + number);
							}
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("uri.Value = " + uri.Value);
							}
							// The participant is created here but not yet added to the session;
							// AddParticipant below does that once its media channel is set up.
							uccSessionParticipant = this.Session().CreateParticipant(uri, this.manager.GetContext());
						}
						catch (Exception ex)
						{
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Error("End. Could not Create Participant for " + number + " -this session is not usable.", ex);
							}
							// The user sees a modal message box and the method returns false; the
							// session created above stays assigned to Session.
							MiscFunc.Show("This number is not dialable. Please re-enter the number and dial without adding additional characters", "Number not dialable", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							started = false;
							result = started;
							return result;
						}
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("succeeded.");
						}
						// Only an audio/video participant gets an audio channel; any other
						// participant type is added to the session without one.
						IUccAudioVideoSessionParticipant uccAudioVideoSessionParticipant = uccSessionParticipant as IUccAudioVideoSessionParticipant;
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("Call to CreateChannel.");
						}
						if (null != uccAudioVideoSessionParticipant)
						{
							IUccMediaChannel uccMediaChannel = uccAudioVideoSessionParticipant.CreateChannel(AudioMedia, null);
							if (null != uccMediaChannel)
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("CreateChannel succeeded.");
								}
								// The preferred media is set on the channel before AddChannel, so
								// the participant is added with that preference already in place.
								uccMediaChannel.PreferredMedia = 3;
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("Set preferred media to Audio.");
								}
								uccAudioVideoSessionParticipant.AddChannel(uccMediaChannel);
							}
						}
						UccOperationContext uccOperationContext = new UccOperationContext();
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("Operation Context initialized with sessionKey= ");
						}
						// Tags the AddParticipant operation with callId, the same key used for
						// this call in the manager's dictionary.
						uccOperationContext.Initialize(this.callId, null);
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("Add Participant with operationContext.");
						}
						this.Session().AddParticipant(uccSessionParticipant, uccOperationContext);
					}
					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("Find local participants & set.");
					}
					// Runs for both directions. Outbound: the participant marked IsLocal becomes
					// LocalParticipant and the other RemoteParticipant. Inbound the roles are
					// reversed: the IsLocal one is stored as RemoteParticipant and the other as
					// LocalParticipant.
					foreach (IUccSessionParticipant sessionParticipant in this.Session().Participants)
					{
						if (sessionParticipant.IsLocal)
						{
							if (this.Direction() == CallDirection.Outbound)
							{
								this.LocalParticipant(sessionParticipant);
							}
							else
							{
								this.RemoteParticipant(sessionParticipant);
							}
						}
						else if (this.Direction() == CallDirection.Outbound)
						{
							this.RemoteParticipant(sessionParticipant);
						}
						else
						{
							this.LocalParticipant(sessionParticipant);
						}
					}
					if (Debugger.DebuggingIsActive && debugger != null)
					{
						// This logging has its own try because RemoteParticipant can be null here,
						// as on a conference join, and reading its Uri would throw.
						try
						{
							debugger.Information("SessionType = " + this.Direction().ToString());
							debugger.Information("remote = " + this.RemoteParticipant().Uri.Value);
							if (this.LocalParticipant() != null)
							{
								debugger.Information("local = " + this.LocalParticipant().Uri.Value);
							}
							else
							{
								debugger.Information("local is null");
							}
						}
						catch (Exception ex)
						{
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Error("Could not find Remote Participant. This should ONLY be possible on conf join session.", ex);
							}
						}
					}
					if (null != this.Session())
					{
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("BUGFIX - Add SessionParticipant event handler to all participants");
						}
						// Subscribes this instance to participant-collection and session events of
						// Session; when an incoming event was stored, its session is subscribed
						// for session events too.
						OcsManager.AdviseEvents<_IUccSessionParticipantCollectionEvents>(this.Session(), this);
						OcsManager.AdviseEvents<_IUccSessionEvents>(this.Session(), this);
						if (null != this.incomingEvent)
						{
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("Add event handler to Session");
							}
							OcsManager.AdviseEvents<_IUccSessionEvents>(this.incomingEvent.Session, this);
						}
					}
					if (null != this.LocalParticipant())
					{
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("CUSTOM HANLDER");
						}
						// Subscribing to the local participant's events is what delivers
						// OnStateChanged for it; without a local participant no such events arrive
						// for that side.
						OcsManager.AdviseEvents<_IUccSessionParticipantEvents>(this.LocalParticipant(), this);
					}
					else
					{
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("Manually set this property to false because we will most likely not get the stateChanged event and it is needed for Resume");
						}
						// Storing StateConnecting makes EntityState() and IsLocalConnected()
						// report that value until a local participant is assigned.
						this.EntityState(StateConnecting);
					}
					if (null != this.RemoteParticipant())
					{
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("Add OcsCallSession OnStateChanged to SessionParticipant");
						}
						OcsManager.AdviseEvents<_IUccSessionParticipantEvents>(this.RemoteParticipant(), this);
					}
					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("Clear All discover flags");
						debugger.Information("uri.Value = " + this.LocalUserAtHost());
					}
					// Set only after all wiring above has completed; an exception anywhere in
					// between leaves started false.
					started = true;
				}
				catch (Exception ex)
				{
					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Error("Exception Encountered", ex);
					}
					started = false;
				}
				result = started;
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					exitMessage = "Exit StartSession result =" + started.ToString();
				}
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(ex);
					for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						debugger.InnerError(innerException);
					}
					debugger.LastException = ex;
				}
				// The outer catch only sees exceptions from outside the inner try, such as from
				// the tracing calls, and also reports false.
				started = false;
				result = started;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging(exitMessage);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true once BlindTransfer has been issued with a non-null URI; a null session, a
		/// session without call control, a null URI or any exception all give false. As a side
		/// effect, SessionManager is replaced by the manager chosen for the destination.
		/// </summary>
		[MethodName("Wrap_BlindTransfer")]
		internal bool Wrap_BlindTransfer(IUccSession session, string destination, int operationId)
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging("Wrap_BlindTransfer", null);
			}
			string exitMessage = "Wrap_BlindTransfer";
			bool result;
			try
			{
				if (session != null)
				{
					IUccSessionCallControl uccSessionCallControl = session as IUccSessionCallControl;
					if (uccSessionCallControl != null)
					{
						// A null result means no suitable manager, in which case the current one
						// is kept.
						IUccSessionManager appropriateManager = this.GetAppropriateSessionManager(destination);
						if (appropriateManager == null)
						{
							appropriateManager = this.SessionManager();
						}
						// Storing the chosen manager matters because the endpoint checks below,
						// and any later call on this object, read SessionManager().
						this.SessionManager(appropriateManager);
						// Call-control events are advised before the transfer starts so the
						// transfer's progress reaches this instance.
						OcsManager.AdviseEvents<_IUccSessionCallControlEvents>(uccSessionCallControl, this);
						UccUri uri = null;
						try
						{
							// Any existing scheme prefix is stripped so the right one can be added
							// back, e.g. "sip:1234" becomes "1234" before the endpoint check.
							destination = destination.Replace("tel:", string.Empty);
							destination = destination.Replace("sip:", string.Empty);
							if (this.manager.IsPrimaryEndpoint((IUccEndpoint)this.SessionManager()))
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("SipPhone");
								}
								if (!destination.Contains("@telephony.example"))
								{
									// Short destinations get the ServerPort() prefix before the URI is
									// built. With a minimum length of 4, "123" becomes ServerPort() +
									// "123", while "1234" is also prefixed and "12345" is not.
									if (destination.Length <= this.manager.GetOcsWrapper().GetCallController().GetMinimumNumberLength())
									{
										if (Debugger.DebuggingIsActive && debugger != null)
										{
											debugger.Information("Domain Detected : Because keypad entry is less than minimum digit sequence configured");
										}
										destination = this.manager.GetOcsWrapper().GetPresence().ServerPort() + destination;
									}
									// Unlike StartSession, this path always uses the ei() value
									// for dtg, without consulting nu().
									uri = this.manager.GetUriManager().ParseUri("tel:" + destination + "@telephony.example;dtg=" + this.manager.GetOcsWrapper().GetPresence().ei() + ";user=phone");
								}
								else
								{
									uri = this.manager.GetUriManager().ParseUri("tel:" + destination);
								}
							}
							else if (this.manager.IsProxyEndpoint((IUccEndpoint)this.SessionManager()))
							{
								string sipUri = "sip:" + destination;
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("AVPhone = " + sipUri);
								}
								uri = this.manager.GetUriManager().ParseUri(sipUri);
							}
							UccOperationContext uccOperationContext = new UccOperationContext();
							// operationId, passed in by the caller, tags the transfer operation
							// instead of callId.
							uccOperationContext.Initialize(operationId, null);
							if (null != uri)
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("Execute BlindTransfer to " + uri.Value);
								}
								uccSessionCallControl.BlindTransfer(uri, uccOperationContext);
								result = true;
							}
							else
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("URI is nothing.");
								}
								result = false;
							}
						}
						catch (Exception ex)
						{
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Error("Exception Encountered with BlindTransfer.", ex);
							}
							// The new exception carries the endpoint URI, message and stack trace,
							// but the bare catch below turns it into a false result, so callers
							// only see the boolean.
							throw new Exception(((IUccEndpoint)this.SessionManager()).Uri.Value + "\r\n" + ex.Message + "\r\n" + ex.StackTrace);
						}
					}
					else
					{
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("Session Not Transfer Capable.");
						}
						result = false;
					}
				}
				else
				{
					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("session is nothing.");
					}
					result = false;
				}
			}
			catch
			{
				// Catches everything, including the exception built above, so this method never
				// throws to its caller.
				result = false;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging(exitMessage);
				}
			}
			return result;
		}

		[MethodName("GetAppropriateSessionManager")]
		private IUccSessionManager GetAppropriateSessionManager(string number)
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging("GetAppropriateSessionManager", null);
			}
			string exitMessage = string.Empty;
			IUccSessionManager uccSessionManager = null;
			try
			{
				if (number.Contains("@telephony.example"))
				{
					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("Dialed string = " + number + " --> returning Internal Session Manager");
					}
					// Returning from inside the try still runs the finally block, so the tracing
					// is closed on this path too.
					return this.manager.PrimaryEndpoint as IUccSessionManager;
				}
				if (this.manager.GetActiveEndpoint() == this.manager.ProxyEndpoint)
				{
					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("Dialed string = " + number + " --> returning External Session Manager");
					}
					// The as-cast yields null when the proxy endpoint object is not an
					// IUccSessionManager, which callers treat the same as no manager.
					uccSessionManager = this.manager.ProxyEndpoint as IUccSessionManager;
				}
				else if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Dialed string = " + number + " --> External is not registered. Returning nothing!");
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					if (null != uccSessionManager)
					{
						exitMessage = "Exit GetAppropriateSessionMgr Result=" + uccSessionManager.ToString();
					}
					else
					{
						exitMessage = "Exit GetAppropriateSessionMgr Result= is NOTHING";
					}
				}
				return uccSessionManager;
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(ex);
					for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						debugger.InnerError(innerException);
					}
					debugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw;
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					if (null != uccSessionManager)
					{
						exitMessage = StringLookup.bu(544017280);
					}
					else
					{
						exitMessage = StringLookup.bu(544017271);
					}
				}
				// When ThrowOnException is off, a failure is reported as null, which
				// Wrap_BlindTransfer answers by keeping the current session manager.
				return null;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging(exitMessage);
				}
			}
		}

		/// <summary>
		/// Advises call-control events on both sessions, then asks the original session to transfer
		/// to the consult session. Returns false when session has no call control or the transfer
		/// call throws.
		/// </summary>
		[MethodName("Wrap_ConsultativeTransfer")]
		public bool Wrap_ConsultativeTransfer(IUccSession session, IUccSession consultSession)
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging("Wrap_ConsultativeTransfer", null);
			}
			string exitMessage = "Wrap_ConsultativeTransfer";
			bool result = false;
			try
			{
				try
				{
					IUccSessionCallControl uccSessionCallControl = session as IUccSessionCallControl;
					if (uccSessionCallControl != null)
					{
						OcsManager.AdviseEvents<_IUccSessionCallControlEvents>(session, this);
						OcsManager.AdviseEvents<_IUccSessionCallControlEvents>(consultSession, this);
						UccOperationContext uccOperationContext = new UccOperationContext();
						UccContext uccContext = new UccContext();
						// The named property travels in the operation context and marks the
						// transfer as started from this side.
						uccContext.AddNamedProperty("ConsultativeTransfer_from_thisOCS", "Y");
						uccOperationContext.Initialize(1234, uccContext);
						// The flag is raised before ConsultativeTransfer so state events raised
						// during the transfer already see it; it stays true even if the call below
						// throws.
						this.ConsultativeTransferStarted(true);
						uccSessionCallControl.ConsultativeTransfer(consultSession, uccOperationContext);
						result = true;
					}
					else
					{
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("ExtSession Not CallControl Capable.");
						}
						result = false;
					}
				}
				catch (Exception ex)
				{
					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Error(string.Empty, ex);
					}
					result = false;
				}
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(ex);
					for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						debugger.InnerError(innerException);
					}
					debugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw;
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					exitMessage = "Exit Wrap_ConsultativeTransfer Result=" + false.ToString();
				}
				result = false;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging(exitMessage);
				}
			}
			return result;
		}

		/// <summary>
		/// Empty implementations are required by the session-events interface; adding and removing
		/// participants are not acted on here.
		/// </summary>
		public void OnAddParticipant(IUccSession session, IUccOperationProgressEvent eventData)
		{
		}

		public void OnRemoveParticipant(IUccSession session, IUccOperationProgressEvent eventData)
		{
		}

		/// <summary>
		/// The call is removed from the manager's dictionary, keyed by CallId, only while the
		/// wrapper's IsCallingOut flag is false.
		/// </summary>
		[MethodName("OnTerminate")]
		public void OnTerminate(IUccSession session, IUccOperationProgressEvent eventData)
		{
			// If this call's key is missing, the dictionary is dumped to the trace instead of
			// removed from; Remove itself reports whether an entry was found.
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging("OnTerminate", null);
			}
			try
			{
				if (!this.manager.GetOcsWrapper().IsCallingOut)
				{
					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("Removing outbound call " + this.callId.ToString());
					}
					if (null != this.manager.GetCallSessions() && !this.manager.GetCallSessions().ContainsKey(this.CallId()))
					{
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("Attempted Removing outbound call " + this.callId.ToString() + " failed due to Outbound Key Mismatch!");
							string noUri = "null";
							foreach (KeyValuePair<int, OcsCallSession> keyValuePair in this.manager.GetCallSessions())
							{
								string message = string.Concat(new object[]
								{
									"Key: ",
									keyValuePair.Key,
									"; OCSCall: ",
									keyValuePair.Value,
									"; Local: ",
									(null != keyValuePair.Value.LocalParticipant()) ? keyValuePair.Value.LocalParticipant().Uri.Value : noUri,
									"; Remote: ",
									(null != keyValuePair.Value.RemoteParticipant()) ? keyValuePair.Value.RemoteParticipant().Uri.Value : noUri,
									"\r\n"
								});
								debugger.Information(message);
							}
							debugger.Information("-End- ObCall Dictionary");
						}
					}
					else if (this.manager.GetCallSessions().Remove(this.CallId()) && Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("Successfully Removed outbound call.");
					}
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Exit OnTerminate");
				}
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(ex);
					for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						debugger.InnerError(innerException);
					}
					debugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw;
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Exit OnTerminate");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Participant-endpoint events are required by the participant-events interface but need no
		/// handling here.
		/// </summary>
		public void OnAddParticipantEndpoint(IUccSessionParticipant participant, IUccOperationProgressEvent eventData)
		{
		}

		public void OnRemoveParticipantEndpoint(IUccSessionParticipant participant, IUccOperationProgressEvent eventData)
		{
		}

		/// <summary>
		/// Dispatches on participant.State rather than eventData.NewState. Connected answers
		/// inbound calls and signals consultative-transfer readiness on outbound ones; Disconnected
		/// releases the media hold, clears the transfer flags, picks a drop path, then may re-point
		/// LocalParticipant at a remaining leg. Other states only produce the dictionary dump at
		/// the end.
		/// </summary>
		[MethodName("OnStateChanged")]
		public void OnStateChanged(IUccSessionParticipant participant, UccSessionParticipantStateChangedEvent eventData)
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging("OnStateChanged", null);
			}
			try
			{
				try
				{
					try
					{
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("Do OnStateChanged state=" + participant.State.ToString());
							// The logging has its own empty catch because the casts to the event
							// class or the Uri reads can throw, and logging must not stop the
							// state handling.
							try
							{
								debugger.Information(string.Concat(new object[]
								{
									"participant=",
									participant.Uri.Value,
									"; oldstate=",
									eventData.OldState,
									"; newstate=",
									eventData.NewState,
									"; reason=",
									eventData.Reason,
									"; text=",
									((UccSessionParticipantStateChangedEventClass)eventData).StatusText,
									"; code=",
									((UccSessionParticipantStateChangedEventClass)eventData).StatusCode,
									";"
								}));
							}
							catch
							{
							}
						}
						// A repeated state is logged but not returned early; the switch below runs
						// anyway.
						if (eventData.OldState == eventData.NewState && Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("duplicate state, do check anyway");
						}
						switch (participant.State)
						{
						// This case runs for the Connected state of either participant, so the
						// both-connected checks below decide whether anything happens.
						case StateConnected:
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("SESSION_ENTITY_STATE_ESTABLISHED");
								debugger.Information("outbound key=" + this.CallId());
							}
							// Answered() makes AnswerCall run once per inbound call; if AnswerCall
							// returns false, Answered stays false and the next Connected event
							// with both sides up tries again.
							if (this.AreBothConnected() && this.Direction() == CallDirection.Inbound && !this.Answered())
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("Attempt answering call.");
								}
								this.Answered(this.manager.GetOcsWrapper().AnswerCall());
							}
							if (this.AreBothConnected() && this.Direction() == CallDirection.Outbound)
							{
								// Requires a dictionary entry for this CallId whose
								// ConsultativeTransferStarted is set, and an event from the
								// non-local participant. The flag read is the dictionary entry's,
								// which need not be this instance.
								if (null != this.manager.GetCallSessions() && this.manager.GetCallSessions().ContainsKey(this.CallId()) && this.manager.GetCallSessions()[this.CallId()].ConsultativeTransferStarted() && !participant.IsLocal)
								{
									this.manager.GetOcsWrapper().IsReadyToExecuteConsultativeTransfer = true;
									if (this.consultativeTransferHandler != null)
									{
										// Invokes every handler added through
										// AddConsultativeTransferHandler, passing this call's id.
										this.consultativeTransferHandler(this.callId);
									}
								}
								// OnOutgoingCallEstablished() runs on every outbound event in which both sides are
								// connected, whether or not a transfer is pending.
								this.manager.GetOcsWrapper().OnOutgoingCallEstablished();
							}
							break;
						case StateDisconnected:
						{
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("SESSION_ENTITY_STATE_CONNECTED user=" + participant.Uri.Value + "; state=" + eventData.NewState.ToString());
								debugger.Information("Participants in Session : " + participant.Session.Participants.Count + StringLookup.bu(544020066));
								debugger.Information("ObOCSSession Count : " + this.CallId());
								foreach (IUccSessionParticipant uccSessionParticipant in participant.Session.Participants)
								{
									debugger.Information("\tLoop thru participants list. Uri =  " + uccSessionParticipant.Uri.Value);
								}
							}
							// Media hold is released on every disconnect event, before deciding
							// whether the call should be dropped.
							this.manager.GetOcsWrapper().HoldOnMedia(false, this.manager.GetMediaDeviceManager());
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								bool participantsTerminated = this.AreParticipantsTerminated();
								debugger.Information("dropCall = " + participantsTerminated.ToString());
							}
							// Both wrapper transfer flags are cleared on any disconnect, so a
							// pending consultative transfer does not survive a leg going down.
							this.manager.GetOcsWrapper().IsConsultiveTransferCallActive = false;
							this.manager.GetOcsWrapper().IsReadyToExecuteConsultativeTransfer = false;
							// Three drop paths: a remote participant's disconnect with all sides
							// terminated calls ParticipantDropCall; a local one with the
							// platform-drop reason calls DropCall; a local one with the normal
							// reason searches the dictionary. Other reasons skip all three, and
							// the swap logic below runs in every case.
							if (this.AreParticipantsTerminated() && !participant.IsLocal)
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("Call was terminated remotely. With reason: " + eventData.Reason.ToString());
									try
									{
										debugger.Information("SIP URI of " + participant.Uri.Value);
									}
									catch
									{
									}
									debugger.Information("Calling ParticipantDropCall");
								}
								this.manager.GetOcsWrapper().ParticipantDropCall(participant);
							}
							else if (this.AreParticipantsTerminated() && participant.IsLocal && eventData.Reason == ReasonPlatformDrop)
							{
								// Only a non-null dictionary lacking this call's key skips the
								// drop; a null dictionary or a present key both lead to DropCall.
								if (null != this.manager.GetCallSessions() && !this.manager.GetCallSessions().ContainsKey(this.callId))
								{
									if (Debugger.DebuggingIsActive && debugger != null)
									{
										debugger.Information(StringLookup.bu(544020360) + this.CallId() + StringLookup.bu(544020337));
									}
								}
								else
								{
									if (Debugger.DebuggingIsActive && debugger != null)
									{
										debugger.Information(StringLookup.bu(544020318));
										debugger.Information("SIP URI of " + ((null != this.LocalParticipant()) ? this.LocalParticipant().Uri.Value : "null"));
										debugger.Information("Registered Platform did the drop so we should drop the PBX Call.");
									}
									this.manager.GetOcsWrapper().DropCall();
								}
							}
							else if (this.AreParticipantsTerminated() && participant.IsLocal && eventData.Reason == ReasonNormal)
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("Call was terminated locally with reason normal");
								}
								if (this.manager.GetCallSessions().Count > 0)
								{
									if (Debugger.DebuggingIsActive && debugger != null)
									{
										debugger.Information("Outbound Calls unclaimed by dialplan " + this.manager.GetCallSessions().Count.ToString() + StringLookup.bu(544019536));
									}
									string noUri = "null";
									// -1 means no dictionary entry has this call's CallId; it
									// stays -1 if the loop finds none.
									int terminatedKey = -1;
									foreach (KeyValuePair<int, OcsCallSession> keyValuePair in this.manager.GetCallSessions())
									{
										string message = string.Concat(new object[]
										{
											"Key: ",
											keyValuePair.Key,
											"; OCSCall: ",
											keyValuePair.Value,
											"; Local: ",
											(null != keyValuePair.Value.LocalParticipant()) ? keyValuePair.Value.LocalParticipant().Uri.Value : noUri,
											"; Remote: ",
											(null != keyValuePair.Value.RemoteParticipant()) ? keyValuePair.Value.RemoteParticipant().Uri.Value : noUri,
											"\r\n"
										});
										if (Debugger.DebuggingIsActive && debugger != null)
										{
											debugger.Information(message);
										}
										// Matches by each stored session's CallId, not by
										// dictionary key; if several match, the last one
										// enumerated wins.
										if (keyValuePair.Value.CallId() == this.CallId())
										{
											terminatedKey = keyValuePair.Key;
										}
									}
									if (-1 != terminatedKey)
									{
										if (Debugger.DebuggingIsActive && debugger != null)
										{
											debugger.Information("Call terminated from Session Key = " + terminatedKey + " adding to cache.");
										}
										// The id-specific OCSDropCall is tried first, and the
										// general DropCall runs only when it returns false.
										if (!this.manager.GetOcsWrapper().OCSDropCall(this.CallId()))
										{
											this.manager.GetOcsWrapper().DropCall();
										}
										if (Debugger.DebuggingIsActive && debugger != null && this.manager.GetCallSessions().Count != 0)
										{
											debugger.Information("Outbound Calls still unclaimed after this call process ");
											foreach (KeyValuePair<int, OcsCallSession> keyValuePair in this.manager.GetCallSessions())
											{
												string message = string.Concat(new object[]
												{
													"Key: ",
													keyValuePair.Key,
													"; OCSCall: ",
													keyValuePair.Value,
													"; Local: ",
													(null != keyValuePair.Value.LocalParticipant()) ? keyValuePair.Value.LocalParticipant().Uri.Value : noUri,
													"; Remote: ",
													(null != keyValuePair.Value.RemoteParticipant()) ? keyValuePair.Value.RemoteParticipant().Uri.Value : noUri,
													"\r\n"
												});
												debugger.Information(message);
											}
										}
									}
									else if (Debugger.DebuggingIsActive && debugger != null)
									{
										debugger.Information("Terminated session not managed by Obj Call Manager with key " + this.callId + ". This session MAY be YAMAG client session");
									}
								}
								else if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("No Outbound Calls unclaimed by dialplan");
								}
							}
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information(StringLookup.bu(544019754));
							}
							// Reached after any of the drop branches above, so the swap checks run
							// even when a drop was just requested.
							if (null != this.LocalParticipant())
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information(StringLookup.bu(544019718));
								}
								// With exactly two participants, index 2 is read first; if that
								// throws, index 1; if both throw, terminatingRemote stays null and
								// only a trace entry results.
								if (this.LocalParticipant().Session.Participants.Count == 2)
								{
									if (Debugger.DebuggingIsActive && debugger != null)
									{
										debugger.Information("remote = " + this.LocalParticipant().Uri.Value + " ; Terminating state = ");
									}
									IUccSessionParticipant terminatingRemote = null;
									try
									{
										terminatingRemote = (IUccSessionParticipant)this.LocalParticipant().Session.Participants[2];
									}
									catch
									{
										try
										{
											terminatingRemote = (IUccSessionParticipant)this.LocalParticipant().Session.Participants[1];
										}
										catch
										{
										}
									}
									if (null != terminatingRemote)
									{
										// The IsDebugActive check only controls extra tracing of
										// the remaining participant's URI; it does not change the
										// swap decision.
										if (this.manager.GetOcsWrapper().GetCallController().IsDebugActive())
										{
											if (null != terminatingRemote.Uri)
											{
												try
												{
													if (Debugger.DebuggingIsActive && debugger != null)
													{
														debugger.Information("Monitored TerminatingRemote2 = " + terminatingRemote.Uri.Value.ToString());
													}
												}
												catch
												{
													if (Debugger.DebuggingIsActive && debugger != null)
													{
														debugger.Information("Monitored TerminatingRemote = " + terminatingRemote.Uri.ToString());
													}
												}
											}
											else if (Debugger.DebuggingIsActive && debugger != null)
											{
												debugger.Information("Monitored TerminatingRemote3 = " + terminatingRemote.ToString());
											}
										}
										bool swap = false;
										if (Debugger.DebuggingIsActive && debugger != null)
										{
											bool remoteConnected = this.IsRemoteConnected();
											debugger.Information("CurrentIncomingEstablished = " + remoteConnected.ToString());
										}
										// The swap happens when both remaining legs are connected,
										// or when both are still connecting, which is the held
										// case. In either case the other party becomes
										// LocalParticipant and OnIncomingTransfer() is called.
										if (this.IsRemoteConnected() && terminatingRemote.State == StateConnected)
										{
											if (Debugger.DebuggingIsActive && debugger != null)
											{
												debugger.Information("Incoming Established");
											}
											swap = true;
										}
										if (null != this.RemoteParticipant() && this.RemoteParticipant().State == StateConnecting && terminatingRemote.State == StateConnecting)
										{
											if (Debugger.DebuggingIsActive && debugger != null)
											{
												debugger.Information("Outgoing Held");
											}
											swap = true;
										}
										if (swap)
										{
											this.LocalParticipant(terminatingRemote);
											if (Debugger.DebuggingIsActive && debugger != null)
											{
												debugger.Information("Set Call participant to Swap with");
											}
											this.LocalParticipant(terminatingRemote);
											this.manager.GetOcsWrapper().OnIncomingTransfer();
										}
									}
									else if (Debugger.DebuggingIsActive && debugger != null)
									{
										debugger.Information("Monitored TerminatingRemote is null");
									}
								}
								else if (this.LocalParticipant().Session.Participants.Count > 0)
								{
									if (Debugger.DebuggingIsActive && debugger != null)
									{
										debugger.Information("Hold network has been initiated!  Swapping with the other party.");
									}
									this.Session(this.LocalParticipant().Session);
									this.manager.GetOcsWrapper().OnIncomingTransfer();
								}
								else if (this.LocalParticipant().Session.Participants.Count == 0 && Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("Remote is calling session has two parties.");
								}
							}
							else
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("CallingSession is null");
								}
								// With no local participant at all on a disconnect, the wrapper's
								// DropCall runs.
								this.manager.GetOcsWrapper().DropCall();
							}
							break;
						}
						}
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("About to drops played.");
						}
						// Only traces entries still in the dictionary; nothing is removed from it
						// here.
						if (null != this.manager.GetCallSessions() && this.manager.GetCallSessions().Count > 0)
						{
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("The following list of outbound call objects WERE not cleared this way");
							}
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								string noUri = "null";
								foreach (KeyValuePair<int, OcsCallSession> keyValuePair in this.manager.GetCallSessions())
								{
									string message = string.Concat(new object[]
									{
										"Key: ",
										keyValuePair.Key,
										"; OCSCall: ",
										keyValuePair.Value,
										"; Local: ",
										(null != keyValuePair.Value.LocalParticipant()) ? keyValuePair.Value.LocalParticipant().Uri.Value : noUri,
										"; Remote: ",
										(null != keyValuePair.Value.RemoteParticipant()) ? keyValuePair.Value.RemoteParticipant().Uri.Value : noUri,
										"\r\n"
									});
									debugger.Information(message);
								}
								debugger.Information("-End-");
							}
						}
						else if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("There are NO active outbound calls at this point");
						}
					}
					catch (Exception ex)
					{
						// Exceptions from the state handling are logged and swallowed here, so
						// ThrowOnException below only applies to failures outside this inner try.
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Error("Exception Encountered" + ex.StackTrace, ex);
						}
					}
					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("Exit OnStateChanged");
					}
				}
				catch (Exception ex)
				{
					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Error(ex);
						for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
						{
							debugger.InnerError(innerException);
						}
						debugger.LastException = ex;
					}
					if (Debugger.ThrowOnException)
					{
						throw;
					}
					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("Exit OnStateChanged");
					}
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Trace-only handler: it logs only while the call controller reports an active call and
		/// swallows every exception, including those from tracing.
		/// </summary>
		[MethodName("OnParticipantAdded")]
		public void OnParticipantAdded(IUccSession session, UccSessionParticipantCollectionEvent eventData)
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging("OnParticipantAdded", null);
			}
			try
			{
				if (this.manager.GetOcsWrapper().GetCallController().IsCallActive())
				{
					string message = "Do OnParticipantAdded";
					try
					{
						message = message + " sessionType=" + session.Type.ToString();
						message = message + " participantsInSession=" + session.Participants.Count;
						message = message + " participant=" + eventData.Participant.Uri.Value;
						message = message + " participantSessionsInSession=" + eventData.Participant.Session.Participants.Count;
						message = message + " participantstate=" + eventData.Participant.State.ToString();
					}
					catch
					{
					}
					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information(message);
					}
					// A single participant in the session is traced as an incoming call; no action
					// follows.
					if (session.Participants.Count == 1 && Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("Incoming Call.");
					}
				}
			}
			catch
			{
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Trace-only handler; every exception, including reads of the removed participant, is
		/// swallowed.
		/// </summary>
		[MethodName("OnParticipantRemoved")]
		public void OnParticipantRemoved(IUccSession session, UccSessionParticipantCollectionEvent eventData)
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging("OnParticipantRemoved", null);
			}
			try
			{
				string message = "Do OnParticipantRemoved";
				try
				{
					message = message + " sessionType=" + session.Type.ToString();
					message = message + " participant=" + eventData.Participant.Uri.Value;
					message = message + " participantstate=" + eventData.Participant.State.ToString();
				}
				catch
				{
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information(message);
				}
			}
			catch
			{
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Trace-only handler for the alternate event.
		/// </summary>
		[MethodName("OnAlternate")]
		public void OnAlternate(IUccSession session, IUccOperationProgressEvent eventData)
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging("OnAlternate", null);
			}
			try
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Do OnAlternate");
				}
			}
			catch
			{
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Logs the referred-by and referred-to URIs of an incoming transfer only; it is a
		/// different method from the wrapper's OnIncomingTransfer() called in OnStateChanged.
		/// </summary>
		[MethodName("OnIncomingTransfer")]
		public void OnIncomingTransfer(IUccSession session, UccIncomingSessionTransferEvent eventData)
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging("OnIncomingTransfer", null);
			}
			try
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Do OnIncomingTransfer referredBy=" + eventData.ReferredBy.Value + " referredTo=" + eventData.ReferredTo.Value);
				}
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(ex);
					for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						debugger.InnerError(innerException);
					}
					debugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw;
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Exit OnIncomingTransfer");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Acts only when the manager's deferred or capped flag is set; deferred is checked first,
		/// so when both are set only its branch runs. In each branch the participant whose Uri.User
		/// equals the local participant's user is handled by TransferState. Any failure in the
		/// inner try calls DropCall and is rethrown to the outer catch.
		/// </summary>
		[MethodName("OnTransferProgress")]
		public void OnTransferProgress(IUccSession session, UccSessionTransferProgressEvent eventData)
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging("OnTransferProgress", null);
			}
			try
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					string message = string.Concat(new object[]
					{
						"Do OnTransferProgress state=",
						eventData.TransferState.ToString(),
						";num participants=",
						session.Participants.Count,
						";SoftDropDueToTransfer=",
						this.manager.IsTelDeferred().ToString(),
						";HardDropDueToTransfer=",
						this.manager.IsCallCapped().ToString()
					});
					debugger.Information(message);
				}
				try
				{
					// The state traced for each participant is the transfer's state, not the
					// participant's own.
					if (session.Participants.Count > 0 && null != session.LocalParticipant && Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("Participant[0]=" + session.LocalParticipant.Uri.Value + "\tState=" + eventData.TransferState.ToString());
					}
					if (session.Participants.Count > 1 && Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("Participant[1]=" + ((IUccSessionParticipant)session.Participants[1]).Uri.Value + "\tState=" + eventData.TransferState.ToString());
						debugger.Information("Participant[2]=" + ((IUccSessionParticipant)session.Participants[2]).Uri.Value + "\tState=" + eventData.TransferState.ToString());
					}
					if (this.manager.IsTelDeferred())
					{
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("SoftDropDueToTransfer=true BEFORE");
						}
						foreach (IUccSessionParticipant uccSessionParticipant in session.Participants)
						{
							// Matching is by the user part of the URI, so this picks the entry
							// with the same user as the session's local participant, and only when
							// the transfer reached the Connected value.
							if (uccSessionParticipant.Uri.User == session.LocalParticipant.Uri.User && eventData.TransferState == StateConnected)
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("Dropping consult call, participant with uri of [" + uccSessionParticipant.Uri.User + "] will be dropped with participants.count=" + session.Participants.Count);
								}
								// The participant is removed while its collection is being
								// enumerated; the break that follows ends the loop instead of
								// continuing the enumeration.
								session.RemoveParticipant(uccSessionParticipant, null);
								// Clearing the deferred flag means later progress events for this
								// transfer do nothing in this branch.
								this.manager.SetTelDeferred(false);
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("Dropped consult call, participant with uri of [" + uccSessionParticipant.Uri.User + "] was dropped.  Participant count should be 1.  CurrentCount=" + session.Participants.Count);
								}
								this.manager.GetOcsWrapper().RaiseNotify(StringLookup.bu(544022292), false);
								this.manager.GetOcsWrapper().DropCall();
								break;
							}
							// On a Disconnected transfer the dictionary is traced and media hold
							// released only when entries exist; the deferred flag is cleared
							// either way and the loop ends.
							if (uccSessionParticipant.Uri.User == session.LocalParticipant.Uri.User && eventData.TransferState == StateDisconnected)
							{
								try
								{
									if (Debugger.DebuggingIsActive && debugger != null)
									{
										debugger.Information(StringLookup.bu(544021750));
									}
									if (this.manager.GetCallSessions().Count > 0)
									{
										string noUri = "null";
										foreach (KeyValuePair<int, OcsCallSession> keyValuePair in this.manager.GetCallSessions())
										{
											string message = string.Concat(new object[]
											{
												"Key: ",
												keyValuePair.Key,
												"; OCSCall: ",
												keyValuePair.Value,
												"; Local: ",
												(null != keyValuePair.Value.LocalParticipant()) ? keyValuePair.Value.LocalParticipant().Uri.Value : noUri,
												"; Remote: ",
												(null != keyValuePair.Value.RemoteParticipant()) ? keyValuePair.Value.RemoteParticipant().Uri.Value : noUri,
												"\r\n"
											});
											if (Debugger.DebuggingIsActive && debugger != null)
											{
												debugger.Information(message + StringLookup.bu(544021572) + this.manager.GetCallSessions().Count);
											}
										}
										this.manager.GetOcsWrapper().HoldOnMedia(false, this.manager.GetMediaDeviceManager());
									}
									this.manager.SetTelDeferred(false);
									if (Debugger.DebuggingIsActive && debugger != null)
									{
										debugger.Information("Dropped consult call, participant with uri of [" + uccSessionParticipant.Uri.User + StringLookup.bu(544021597));
									}
									break;
								}
								catch (Exception ex)
								{
									if (Debugger.DebuggingIsActive && debugger != null)
									{
										debugger.Error("Exception Encountered", ex);
									}
									// A failure in the disconnect handling drops the call, and the
									// foreach then goes on to the next participant.
									this.manager.GetOcsWrapper().DropCall();
								}
							}
						}
					}
					else if (this.manager.IsCallCapped())
					{
						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("HardDropDueToTransfer=true BEFORE");
						}
						foreach (IUccSessionParticipant sessionParticipant in session.Participants)
						{
							if (sessionParticipant.Uri.User == session.LocalParticipant.Uri.User && eventData.TransferState == StateConnected)
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("Dropping consult call, participant with uri of [" + sessionParticipant.Uri.User + "] will be dropped with participants.count=" + session.Participants.Count);
								}
								// Same removal as the deferred branch, but this one clears the
								// capped flag instead.
								session.RemoveParticipant(sessionParticipant, null);
								this.manager.SetCallCapped(false);
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("Dropped consult call, participant with uri of [" + sessionParticipant.Uri.User + "] was dropped.  Participant count should be 1.  CurrentCount=" + session.Participants.Count);
								}
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("Drops for outbound consult should be completed!");
								}
								this.manager.GetOcsWrapper().RaiseNotify(StringLookup.bu(544022292), false);
								// A second DropCall is issued when the dictionary still has
								// entries after the first. Example: one entry remains after the
								// first drop, so DropCall runs twice.
								this.manager.GetOcsWrapper().DropCall();
								if (this.manager.GetCallSessions().Count > 0)
								{
									this.manager.GetOcsWrapper().DropCall();
								}
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									string noUri = "null";
									foreach (KeyValuePair<int, OcsCallSession> keyValuePair in this.manager.GetCallSessions())
									{
										string message = string.Concat(new object[]
										{
											"Key: ",
											keyValuePair.Key,
											"; OCSCall: ",
											keyValuePair.Value,
											"; Local: ",
											(null != keyValuePair.Value.LocalParticipant()) ? keyValuePair.Value.LocalParticipant().Uri.Value : noUri,
											"; Remote: ",
											(null != keyValuePair.Value.RemoteParticipant()) ? keyValuePair.Value.RemoteParticipant().Uri.Value : noUri,
											"\r\n"
										});
										debugger.Information(message);
									}
									debugger.Information("-End- ObCall Dictionary");
								}
								break;
							}
							// Unlike the deferred branch, a Disconnected transfer here calls
							// DropCall without clearing the capped flag and without a break, so
							// later participants are still checked.
							if (sessionParticipant.Uri.User == session.LocalParticipant.Uri.User && eventData.TransferState == StateDisconnected)
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("[HardDropDueToTransfer finished]drop to play!");
								}
								this.manager.GetOcsWrapper().DropCall();
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									string noUri = "null";
									foreach (KeyValuePair<int, OcsCallSession> keyValuePair in this.manager.GetCallSessions())
									{
										string message = string.Concat(new object[]
										{
											"Key: ",
											keyValuePair.Key,
											"; OCSCall: ",
											keyValuePair.Value,
											"; Local: ",
											(null != keyValuePair.Value.LocalParticipant()) ? keyValuePair.Value.LocalParticipant().Uri.Value : noUri,
											"; Remote: ",
											(null != keyValuePair.Value.RemoteParticipant()) ? keyValuePair.Value.RemoteParticipant().Uri.Value : noUri,
											"\r\n"
										});
										debugger.Information(message);
									}
									debugger.Information("-End- ObCall Dictionary");
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Error("Exception Encountered", ex);
					}
					// The call is dropped before the exception is rethrown, so a failed transfer
					// step never leaves the call up.
					this.manager.GetOcsWrapper().DropCall();
					throw;
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Exit OnTransferProgress");
				}
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(ex);
					for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						debugger.InnerError(innerException);
					}
					debugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					// With ThrowOnException off, the exception is swallowed here after DropCall
					// has already run above.
					throw;
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Exit OnTransferProgress");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Produces e.g. "OCSCall.7" for callId 7; the dictionary dumps show this text for each
		/// stored session.
		/// </summary>
		public override string ToString()
		{
			return "OCSCall." + this.callId.ToString();
		}

		/// <summary>
		/// Multicast handler list, changed only through AddConsultativeTransferHandler and
		/// RemoveConsultativeTransferHandler; null when no handler is attached.
		/// </summary>
		private OcsCallSession.ConsultativeTransferHandler consultativeTransferHandler;

		private bool outboundAllowed;

		private int callId;

		private IUccSessionParticipant localParticipant;

		private IUccSessionParticipant remoteParticipant;

		/// <summary>
		/// Only consulted while no local participant is assigned; StartSession sets it to
		/// StateConnecting in that case.
		/// </summary>
		private UCC_SESSION_ENTITY_STATE entityState = StateIdle;

		private IUccSessionManager sessionManager;

		private IUccSession session;

		private IUccSessionCallControl callControl;

		private CallDirection direction;

		/// <summary>
		/// External by default; StartSession changes it to Internal for short outbound numbers.
		/// </summary>
		private CallDomain domain = CallDomain.External;

		/// <summary>
		/// Set from AnswerCall's result in OnStateChanged to stop repeated answering of an inbound
		/// call.
		/// </summary>
		private bool answered;

		/// <summary>
		/// When set before StartSession, the session it carries is also subscribed for session
		/// events.
		/// </summary>
		private IUccIncomingSessionEvent incomingEvent;

		/// <summary>
		/// Gives access to the wrapper, endpoints, URI parsing and the shared call-session
		/// dictionary; it stays null after the parameterless constructor.
		/// </summary>
		private OcsManager manager;

		/// <summary>
		/// Set false by both constructors and true by Wrap_ConsultativeTransfer; OnStateChanged
		/// reads it through the dictionary entry for this call's id.
		/// </summary>
		private bool consultativeTransferStarted;

		/// <summary>
		/// Receives the id of the call whose consultative transfer has become ready.
		/// </summary>
		public delegate void ConsultativeTransferHandler(int callId);
	}
}
