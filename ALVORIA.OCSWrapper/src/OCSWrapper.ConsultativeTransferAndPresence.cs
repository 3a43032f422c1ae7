/*
 * Implements consultative call transfer and contact presence lookup for the line plugin on top of
 * the UCC API session layer. RequestTransferCallConsultative holds the current call's media,
 * switches the sessions to single-call mode and dials the target, storing the outcome in
 * IsConsultiveTransferCallActive. ConnectTransferCallConsultative later expects exactly two call
 * sessions under consecutive keys and joins them. GetPresenceInfo first routes through
 * AddContactToContactManagersDict, which lazily builds the shared contactManager, then maps the
 * contact's stored presence text to a PresenceInfoState. Each method with a debug scope uses the
 * same layout: an inner catch reports failure through RaiseNotify, an outer catch logs the whole
 * exception chain and rethrows only when Debugger.ThrowOnException is set, and a finally closes
 * the debug scope.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.UccApi;
using ALVORIA.PluginInterfaces.Interfaces;
using ALVORIA.CrmDataProvider.PerfectCoding;

namespace ALVORIA.OCSWrapper
{
	public partial class OCSWrapper : ILinePlugin
	{
		/// <summary>
		/// Starts the consult leg of a transfer and returns whether the dial succeeded. On success
		/// the inner try returns directly, so exitMessage keeps its initial text rather than the
		/// result text.
		/// </summary>
		[MethodName("RequestTransferCallConsultative")]
		public bool RequestTransferCallConsultative(string targetIdentifier)
		{
			IDebugger iDebugger = (Debugger.DebuggingIsActive ? Debugger.UserDebugger.StartMemberDebugging(StringLookup.Get(544044339), (string)null) : null);
			string exitMessage = StringLookup.Get(544044339);
			bool dialed = false;
			try
			{
				try
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information(StringLookup.Get(544041246) + targetIdentifier);
					}
					// A failed hold does not abort the transfer. It only raises a notification
					// flagged false, and dialing still goes ahead.
					if (!HoldOnMedia(true, GetSessions().GetMediaDeviceManager()))
					{
						RaiseNotify(StringLookup.Get(544044309), false);
					}
					// Single-call mode is switched on before dialing, and nothing in this method
					// switches it back off.
					GetSessions().SetSingleCall(true);
					// The outcome is kept in a field that outlives this call. The same value is
					// returned right away, so the code after the inner catch runs only when
					// something threw.
					IsConsultiveTransferCallActive = DialNumber(targetIdentifier);
					dialed = IsConsultiveTransferCallActive;
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information(StringLookup.Get(544043773) + IsConsultiveTransferCallActive.ToString());
					}
					return IsConsultiveTransferCallActive;
				}
				catch (Exception ex)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Error(StringLookup.Get(544017514) + ex.Message, ex);
					}
					RaiseNotify(StringLookup.Get(544043739), true);
					dialed = false;
				}
				// Reached only after the inner catch, so dialed is always false here.
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					exitMessage = StringLookup.Get(544017532) + dialed.ToString();
				}
				return dialed;
			}
			catch (Exception ex)
			{
				// Catches only what escapes the inner catch, such as a failure inside RaiseNotify
				// or the logger. It records each nested InnerException and keeps the top exception
				// as LastException.
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(ex);
					Exception innerException = ex.InnerException;
					while (innerException != null)
					{
						iDebugger.InnerError(innerException);
						innerException = innerException.InnerException;
					}
					iDebugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					exitMessage = StringLookup.Get(544017280);
				}
				return false;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging(exitMessage);
				}
			}
		}

		/// <summary>
		/// Joins the held original call with the consult call. The consult session's key is callId
		/// minus handleOffset, and the original call is expected one key lower. For example, callId
		/// 12 with handleOffset 10 gives consult key 2 and original key 1. A missing key raises a
		/// PluginException, which the inner catch turns into an error notification and a false
		/// result.
		/// </summary>
		[MethodName("ConnectTransferCallConsultative")]
		public bool ConnectTransferCallConsultative()
		{
			OcsCallSession consultCall = null;
			int consultKey = 0;
			IDebugger iDebugger = (Debugger.DebuggingIsActive ? Debugger.UserDebugger.StartMemberDebugging(StringLookup.Get(544043653), (string)null) : null);
			bool result = false;
			string exitMessage = StringLookup.Get(544043653);
			try
			{
				try
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information(StringLookup.Get(544015189));
					}
					// Cleared before any check, so this flag ends up false whether the transfer
					// succeeds or not.
					IsReadyToExecuteConsultativeTransfer = false;
					// Anything other than exactly two sessions, including a null collection, takes
					// the diagnostic branch and fails.
					if (GetSessions().GetCallSessions() != null && GetSessions().GetCallSessions().Count == 2)
					{
						consultCall = null;
						OcsCallSession originalCall = null;
						consultKey = callId - handleOffset;
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information(StringLookup.Get(544043631) + consultKey);
						}
						if (GetSessions().GetCallSessions().ContainsKey(consultKey))
						{
							consultCall = GetSessions().GetCallSessions()[consultKey];
							// The consult session is marked as started before the original session
							// is looked up. If that lookup then throws, the mark is already set.
							consultCall.ConsultativeTransferStarted(true);
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information(StringLookup.Get(544043598) + consultCall.CallId());
							}
						}
						else
						{
							result = false;
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information(StringLookup.Get(544043577));
							}
							// Caught by the inner catch below, which notifies and yields false.
							throw new PluginException(1307980, StringLookup.Get(544043968));
						}
						if (GetSessions().GetCallSessions().ContainsKey(consultKey - 1))
						{
							originalCall = GetSessions().GetCallSessions()[consultKey - 1];
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information(StringLookup.Get(544043949) + originalCall.CallId());
							}
						}
						else
						{
							result = false;
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information(StringLookup.Get(544043935));
							}
							throw new PluginException(1307980, StringLookup.Get(544043825));
						}
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information(StringLookup.Get(544043243));
						}
						bool isTransferSuccesful = false;
						// The assignment inside the condition always runs, whatever the debug
						// state. Only the logging depends on success. The original session is
						// passed first and the consult session second.
						if ((isTransferSuccesful = consultCall.Wrap_ConsultativeTransfer(originalCall.Session(), consultCall.Session())) && Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information(StringLookup.Get(544043155) + isTransferSuccesful.ToString());
						}
						// Reset after every attempt that reaches the join, whether the join
						// succeeded or failed.
						consultativeTransferActive = false;
						if (isTransferSuccesful)
						{
							RaiseNotify(StringLookup.Get(544043073), false);
						}
						else
						{
							RaiseNotify(StringLookup.Get(544043051), true);
						}
						result = isTransferSuccesful;
					}
					else
					{
						// On a wrong session count, writes each session's key, object, and local
						// and remote participant URIs to the debug log. The fallback text stands
						// in for a participant that is null.
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							string fallback = StringLookup.Get(544043027);
							iDebugger.Information(string.Concat(StringLookup.Get(544043037), GetSessions().GetCallSessions().Count, StringLookup.Get(544043474)));
							foreach (KeyValuePair<int, OcsCallSession> sessionEntry in GetSessions().GetCallSessions())
							{
								string entry = string.Concat(new object[]
								{
									StringLookup.Get(544021604),
									sessionEntry.Key,
									StringLookup.Get(544016343),
									sessionEntry.Value,
									StringLookup.Get(544016472),
									(sessionEntry.Value.LocalParticipant() != null) ? sessionEntry.Value.LocalParticipant().Uri.Value : fallback,
									StringLookup.Get(544016420),
									(sessionEntry.Value.RemoteParticipant() != null) ? sessionEntry.Value.RemoteParticipant().Uri.Value : fallback,
									StringLookup.Get(544016438)
								});
								iDebugger.Information(entry);
							}
							iDebugger.Information(StringLookup.Get(544016447));
						}
						RaiseNotify(StringLookup.Get(544043447), true);
						result = false;
					}
				}
				catch (Exception ex)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Error(StringLookup.Get(544017514), ex);
					}
					RaiseNotify(StringLookup.Get(544043372), true);
					result = false;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					exitMessage = StringLookup.Get(544017532) + result.ToString();
				}
				return result;
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(ex);
					Exception innerException = ex.InnerException;
					while (innerException != null)
					{
						iDebugger.InnerError(innerException);
						innerException = innerException.InnerException;
					}
					iDebugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					exitMessage = StringLookup.Get(544017280);
				}
				return false;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging(exitMessage);
				}
			}
		}

		/// <summary>
		/// Always reports failure and does not touch any session.
		/// </summary>
		public bool DropConsultativeCall()
		{
			return false;
		}

		/// <summary>
		/// Fixed at true, so callers always treat presence lookups as available.
		/// </summary>
		public bool SupportsPresenceInfo => true;

		/// <summary>
		/// Returns Unknown unless a stored presence entry matches. Errors also give Unknown, unless
		/// ThrowOnException makes the outer catch rethrow.
		/// </summary>
		[MethodName("GetPresenceInfo")]
		public PresenceInfoState GetPresenceInfo(string inContact)
		{
			IDebugger iDebugger = (Debugger.DebuggingIsActive ? Debugger.UserDebugger.StartMemberDebugging(StringLookup.Get(544043358), (string)null) : null);
			string exitMessage = StringLookup.Get(544043358);
			PresenceInfoState presenceInfoState = PresenceInfoState.Unknown;
			try
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information(StringLookup.Get(544043312) + inContact);
				}
				try
				{
					// Registration uses the full inContact, while the lookup below uses the
					// trimmed key.
					AddContactToContactManagersDict(inContact);
					string contactKey = string.Empty;
					if (contactManager != null)
					{
						// When the prefix matches, the first four characters are dropped, whatever
						// the prefix's length. Without the prefix, contactKey keeps its initial
						// value, so the untrimmed contact is never compared.
						if (inContact.StartsWith(StringLookup.Get(544015345)))
						{
							contactKey = inContact.Substring(4);
						}
						// Linear scan that stops at the first key match. The substring tests are
						// ordered and the first hit wins, so text matching both the Available and
						// Busy lookups maps to Available. Two different lookups both map to Away.
						foreach (KeyValuePair<string, string> item in contactManager.ContactsDict)
						{
							if (contactKey == item.Key)
							{
								if (item.Value.Contains(StringLookup.Get(544043267)))
								{
									presenceInfoState = PresenceInfoState.Available;
								}
								else if (item.Value.Contains(StringLookup.Get(544043283)))
								{
									presenceInfoState = PresenceInfoState.Busy;
								}
								else if (item.Value.Contains(StringLookup.Get(544043294)))
								{
									presenceInfoState = PresenceInfoState.DoNotDisturb;
								}
								else if (item.Value.Contains(StringLookup.Get(544046824)) || item.Value.Contains(StringLookup.Get(544046839)))
								{
									presenceInfoState = PresenceInfoState.Away;
								}
								else if (item.Value.Contains(StringLookup.Get(544046786)))
								{
									presenceInfoState = PresenceInfoState.Offline;
								}
								else
								{
									presenceInfoState = PresenceInfoState.Unknown;
								}
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information(string.Concat(StringLookup.Get(544015063), item.Key, StringLookup.Get(544046796), presenceInfoState.ToString()));
								}
								break;
							}
						}
					}
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information(StringLookup.Get(544046813));
					}
				}
				catch (Exception ex)
				{
					// Resets the state so a failure partway through never leaks a partly chosen
					// value.
					presenceInfoState = PresenceInfoState.Unknown;
					RaiseNotify(ex.Message, true);
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Error(StringLookup.Get(544046693), ex);
					}
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					exitMessage = StringLookup.Get(544017532) + presenceInfoState.ToString();
				}
				return presenceInfoState;
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(ex);
					Exception innerException = ex.InnerException;
					while (innerException != null)
					{
						iDebugger.InnerError(innerException);
						innerException = innerException.InnerException;
					}
					iDebugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					exitMessage = StringLookup.Get(544017280) + presenceInfoState.ToString();
				}
				return PresenceInfoState.Unknown;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging(exitMessage);
				}
			}
		}

		/// <summary>
		/// Creates the shared contactManager on the first call, subscribes the contact unless it is
		/// already known, and swallows failures after notifying. The presence event handler is
		/// attached only in the creation branch, so it is wired once per manager.
		/// </summary>
		[MethodName("AddContactToContactManagersDict")]
		internal void AddContactToContactManagersDict(string inContact)
		{
			IDebugger iDebugger = (Debugger.DebuggingIsActive ? Debugger.UserDebugger.StartMemberDebugging(StringLookup.Get(544046719), (string)null) : null);
			try
			{
				try
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information(StringLookup.Get(544043312) + inContact);
					}
					if (contactManager == null)
					{
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information(StringLookup.Get(544046625));
						}
						contactManager = new ContactManager();
						// The 'as' cast leaves Platform null if the sessions' platform is not a
						// UccPlatform.
						contactManager.Platform = GetSessions().GetPlatform() as UccPlatform;
						contactManager.Endpoint = GetSessions().GetActiveEndpoint();
						contactManager.UriManager = GetSessions().GetUriManager();
						// Platform, Endpoint and UriManager are all assigned before
						// PrepareSubscription is called.
						contactManager.PrepareSubscription();
						contactManager.ContactPresenceValueEvent += OnContactListUpdated;
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information(StringLookup.Get(544046615));
						}
					}
					// The early return for a known contact still runs the finally block that
					// closes the debug scope.
					if (contactManager.ContactsDict != null && contactManager.ContactsDict.ContainsKey(inContact))
					{
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information(StringLookup.Get(544047051));
						}
						return;
					}
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information(StringLookup.Get(544046983) + inContact);
					}
					// A false result from AddContact is only logged. It does not raise a
					// notification or an exception.
					if (contactManager.AddContact(inContact))
					{
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information(StringLookup.Get(544046946) + inContact + StringLookup.Get(544046962));
						}
					}
					else if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information(StringLookup.Get(544046972) + inContact);
					}
				}
				catch (Exception ex)
				{
					RaiseNotify(ex.Message, true);
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Error(StringLookup.Get(544026173) + ex.Message, ex);
					}
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information(StringLookup.Get(544015239));
				}
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(ex);
					Exception innerException = ex.InnerException;
					while (innerException != null)
					{
						iDebugger.InnerError(innerException);
						innerException = innerException.InnerException;
					}
					iDebugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information(StringLookup.Get(544015254));
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Empty body, so raising a call event through this member has no effect.
		/// </summary>
		public void RaiseCallEvent(LineCallState lineCallState)
		{
		}

		/// <summary>
		/// Empty body, so caller and callee details passed here are discarded.
		/// </summary>
		public void RaiseCallInfoEvent(string callerNumber, string callerFullName, string calleeNumber, string CalleeFullName)
		{
		}

		/// <summary>
		/// Private delegate type for a handler that takes a string and returns a bool.
		/// </summary>
		private delegate bool CallTimeoutHandler(string value);
	}
}
