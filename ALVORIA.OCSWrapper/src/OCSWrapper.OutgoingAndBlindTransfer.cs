/*
 * Implements the outgoing-call, call-connected, transfer-info, blind-transfer, localization,
 * transfer-mode and mute-query members of a line plugin built on the UccApi. The call members
 * share two fields: OnOutgoingCall sets callId to handleOffset plus the session key, and
 * OnOutgoingCallEstablished and OnIncomingTransfer subtract handleOffset to find that session
 * again, so OnOutgoingCall has to run first for a call. Call details are read from the session in
 * GetSessions().GetCallSessions(), passed through numberProcessor and server-prefix stripping, and
 * then reported through callStateInfoHandler and callStateHandler. Each member has two try layers:
 * the inner one logs and swallows errors, and the outer one logs and rethrows only when
 * Debugger.ThrowOnException is set.
 */
using Microsoft.Office.Interop.UccApi;
using ALVORIA.CrmDataProvider.BrimeZa;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ALVORIA.OCSWrapper
{
    public partial class OCSWrapper : PluginInterfaces.Interfaces.ILinePlugin
    {
        #region ILine implementation

        /// <summary>
        /// pNewValue is the session key. The method stores callId, reads the addresses, then
        /// reports the new call, its details and the DIALING state, in that order. Example:
        /// handleOffset 1000 and pNewValue 5 give callId 1005, and the later members subtract 1000
        /// to get 5 back.
        /// </summary>
        [MethodName("OCSOutgoingCall")]
		internal void OnOutgoingCall(int pNewValue)
		{
			var sCallerId = "";
			var sTargetAddress = "";

			#region debug

			// The debugger stays null unless debugging is active, so every log call below checks
			// both the flag and the reference.
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging(MyCaller.Create());
			}

			try
			{
				try
				{
					#endregion debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("HandleCmePropertyChange:");
					}
					// callId is set before the session lookup, so the call is still reported under
					// this id when the key is missing.
					callId = handleOffset + pNewValue;

					#region debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information($"Assigned: Local: {callId}, Remote: {handleOffset}");
					}

					#endregion debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("Get calldetails:");
					}

					// When the key is missing, both addresses stay empty and the call is still
					// reported, with empty strings.
					if (GetSessions().GetCallSessions().ContainsKey(pNewValue))
					{
						try
						{
							#region GetCallDetails

							// The local user address goes into sTargetAddress and the remote
							// participant into sCallerId. With no remote participant, sCallerId
							// stays empty.
							sTargetAddress = GetSessions().GetCallSessions()[pNewValue].LocalUserAtHost();
							if (GetSessions().GetCallSessions()[pNewValue].RemoteParticipant() != null)
							{
								sCallerId = ((IUccUri)GetSessions().GetCallSessions()[pNewValue].RemoteParticipant().Uri).UserAtHost;
							}

							#endregion GetCallDetails
						}
						catch (Exception ex)
						{
							#region debug

							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Error("GetCallDetails failed", ex);
							}

							#endregion debug
						}
					}
					else
					{
						#region debug

						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information("CMECall does not contain the index!");
							foreach (KeyValuePair<int, OcsCallSession> kPair in GetSessions().GetCallSessions())
							{
								debugger.Information($"ID.{kPair.Key}, {kPair.Value}");
							}
							debugger.Information("___________________");
						}

						#endregion debug
					}

					#region parseCallerID

					// Only ids strictly longer than the minimum are processed. With a minimum of
					// 4, "1234" is left as is and "12345" goes through numberProcessor.
					if (sCallerId.Length > GetCallController().GetMinimumNumberLength())
					{
						#region debug

						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information($"parcalling pre-parse@{sCallerId}");
						}

						#endregion debug

						sCallerId = numberProcessor(this, sCallerId);

						#region debug

						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information($"parcalling post-parse@{sCallerId}");
						}

						#endregion debug
					}

					// The SIP prefix is stripped only when both addresses carry it, so the two are
					// reported in the same form. Only the leading prefix is removed.
					if (sCallerId.StartsWith(GetPresence().ServerPort()) && sTargetAddress.StartsWith(GetPresence().ServerPort()))
					{
						#region debug

						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information($"Removing sip from strings");
						}

						#endregion debug

						// Regex.Escape makes the prefix match literally, so characters such as '.'
						// or ':' in it are not read as pattern syntax.
						sCallerId = Regex.Replace(sCallerId, "^" + Regex.Escape(GetPresence().ServerPort()), string.Empty);
						sTargetAddress = Regex.Replace(sTargetAddress, "^" + Regex.Escape(GetPresence().ServerPort()), string.Empty);
					}

					#endregion parseCallerID

					#region debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information($"_sMtnNum-targetAdd: {sTargetAddress}");
						debugger.Information($"_sMtnNum-callerID: {sCallerId}");
					}

					#endregion debug

					#region DIR_IN

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information($"dcCRM.AddCall: {callId}");
					}

					// The call is announced before its details and its state, so handlers receive
					// the three events in this order.
					newCallHandler(callId);

					#endregion DIR_IN

					#region dialing

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information($"dcCRM.AddCallInfo");
					}

					// Each address is passed twice, target first and caller second. The last two
					// arguments are null.
					callStateInfoHandler(callId, sTargetAddress, sTargetAddress, sCallerId, sCallerId, null, null);

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("dcCRM.OnIncomingCall");
					}
					callStateHandler(callId,
						PluginInterfaces.Interfaces.LineCallState.LINECALLSTATE_DIALING);

					#endregion dialing
				}
				catch (Exception ex)
				{
					#region debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Error("HandleCmePropertyChange", ex);
					}

					#endregion debug
				}
				#region debug

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Exit");
				}
				return;
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(ex);
					for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
					{
						debugger.InnerError(inner);
					}

					debugger.LastException = ex;
				}
				// The exception is logged first and reaches the caller only when ThrowOnException
				// is set. Otherwise the method returns normally.
				if (Debugger.ThrowOnException)
				{
					throw ex;
				}

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Exit");
				}

				return;
			}
			finally
			{
				// Runs on every exit, including a rethrow, and closes the debugging scope opened
				// at the start.
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging();
				}
			}
			#endregion debug
		}

		/// <summary>
		/// Recovers the session key from callId, reads and normalizes the remote address into
		/// sCallerId, and reports CONNECTED for callId. It depends on callId and handleOffset as
		/// OnOutgoingCall left them.
		/// </summary>
		[MethodName("OCSOutgoingCallEstablished")]
		internal void OnOutgoingCallEstablished()
		{
			var sCallerId = "";

			#region debug

			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging(MyCaller.Create());
			}

			try
			{
				try
				{
					#endregion debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("CMECallback Outgoing");
					}

					// Example: callId 1005 with handleOffset 1000 gives key 5.
					int iLocalID = callId - handleOffset;

					#region debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information($"Assigned: Local: {iLocalID}, Remote: {callId}");
					}

					#endregion debug

					if (GetSessions().GetCallSessions().ContainsKey(iLocalID))
					{
						try
						{
							#region GetCallDetails

							GetSessions().GetCallSessions()[iLocalID].LocalUserAtHost();
							if (GetSessions().GetCallSessions()[iLocalID].RemoteParticipant() != null)
							{
								sCallerId = ((IUccUri)GetSessions().GetCallSessions()[iLocalID].RemoteParticipant().Uri).UserAtHost;
							}

							#endregion GetCallDetails
						}
						catch (Exception ex)
						{
							#region debug

							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Error("GetCallDetails failed", ex);
							}

							#endregion debug
						}
					}
					else
					{
						#region debug

						// The session keys are listed only when the call controller's debug flag
						// and the debugger are both active.
						if (GetCallController().IsDebugActive())
						{
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("CMECall does not contain the index!");
							}

							foreach (KeyValuePair<int, OcsCallSession> kPair in GetSessions().GetCallSessions())
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information($"ID.{kPair.Key}, {kPair.Value}");
								}
							}

							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("___________________");
							}
						}

						#endregion debug
					}

					#region parseCallerID

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information($"instanceMinLeng {GetCallController().GetMinimumNumberLength()}, sLen {sCallerId.Length}");
					}

					if (sCallerId.Length > GetCallController().GetMinimumNumberLength())
					{
						#region debug

						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information($"parcalling pre-parse@{sCallerId}");
						}

						#endregion debug

						sCallerId = numberProcessor(this, sCallerId);

						#region debug

						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information($"parcalling post-parse@{sCallerId}");
						}

						#endregion debug
					}

					// Only the caller id is checked and stripped here, because this method reads
					// no target address.
					if (sCallerId.StartsWith(GetPresence().ServerPort()))
					{
						#region debug

						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information($"{sCallerId} starts with sip {GetPresence().ServerPort()}");
						}

						#endregion debug

						string _result = Regex.Replace(sCallerId, "^" + Regex.Escape(GetPresence().ServerPort()), string.Empty);

						sCallerId = _result;

						#region debug

						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information($"results in {sCallerId}");
						}

						#endregion debug
					}

					#endregion parseCallerID

					#region debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("Invoking SC_CONNECTED");
					}

					#endregion debug

					// CONNECTED is reported even when the session was missing or its lookup
					// failed, because this call sits outside those branches.
					callStateHandler(callId, PluginInterfaces.Interfaces.LineCallState.LINECALLSTATE_CONNECTED);
				}
				catch (Exception ex)
				{
					#region debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Error("HandleCmePropertyChange", ex);
					}

					#endregion debug
				}
				#region debug

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Exit");
				}
				return;
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(ex);
					for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
					{
						debugger.InnerError(inner);
					}

					debugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw ex;
				}

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Exit");
				}

				return;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging();
				}
			}
			#endregion debug
		}

		/// <summary>
		/// Recovers the session key like OnOutgoingCallEstablished and reports call details for
		/// callId. The roles are the reverse of OnOutgoingCall: the local address is the caller and
		/// the remote one is the target. No state change is reported.
		/// </summary>
		[MethodName("IncomingTransfer")]
		internal void OnIncomingTransfer()
		{
			#region debug

			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging(MyCaller.Create());
			}

			try
			{
				try
				{
					#endregion debug

					#region debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("Process fme event");
					}

					#endregion debug

					#region Process FMC

					int iLocalID = callId - handleOffset;

					#region debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information($"ID: {iLocalID}");
					}

					#endregion debug

					#region Get Call details

					// A key of zero or less reports nothing. Example: callId 1000 with
					// handleOffset 1000 gives 0, and the method ends after logging.
					if (iLocalID > 0)
					{
						string sCallerId = string.Empty, sTargetAddress = string.Empty;
						if (GetSessions().GetCallSessions().ContainsKey(iLocalID))
						{
							try
							{
								// These values skip numberProcessor and prefix stripping, so they
								// are reported as read from the session.
								sCallerId = GetSessions().GetCallSessions()[iLocalID].LocalUserAtHost();
								if (GetSessions().GetCallSessions()[iLocalID].RemoteParticipant() != null)
								{
									sTargetAddress = ((IUccUri)GetSessions().GetCallSessions()[iLocalID].RemoteParticipant().Uri).UserAtHost;
								}

								#region debug

								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information($"CallerIDTransfer: {sCallerId}");
									debugger.Information($"targetIDTransfer: {sTargetAddress}");
								}

								#endregion debug
							}
							catch (Exception ex)
							{
								#region debug

								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Error("GetCallDetails failed", ex);
								}

								#endregion debug
							}
						}
						else
						{
							#region debug

							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("CMECall does not contain the index!");
							}

							foreach (KeyValuePair<int, OcsCallSession> kPair in GetSessions().GetCallSessions())
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information($"ID.{kPair.Key}, {kPair.Value}");
								}
							}

							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("___________________");
							}

							#endregion debug
						}

						#region news3

						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information($"callbackids {callId}, {sCallerId}, {sCallerId}, {sTargetAddress}, {sTargetAddress}");
						}

						// Also reached when the key is missing; the details are then reported as
						// empty strings.
						callStateInfoHandler(callId, sCallerId, sCallerId, sTargetAddress, sTargetAddress, null, null);

						#endregion news3
					}

					#endregion Get Call details

					#endregion Process FMC
				}
				catch (Exception ex)
				{
					#region debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Error("_pFCMECallback", ex);
					}

					#endregion debug
				}
				#region debug

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Exit");
				}
				return;
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(ex);
					for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
					{
						debugger.InnerError(inner);
					}

					debugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw ex;
				}

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("Exit");
				}

				return;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging();
				}
			}
			#endregion debug
		}

		/// <summary>
		/// Returns "n/a" when no localizer is set, and the request unchanged when the delegate is
		/// bound to this instance, so that delegate is not invoked. Otherwise it returns the
		/// delegate's result. Any exception yields the request unchanged.
		/// </summary>
		internal string LocalizeString(string sPlugin, string sRequest)
		{
			try
			{
				string sResponse = "n/a";
				if (localizer == null) return sResponse;

				sResponse = sRequest;
				if (localizer.Target == this) return sResponse;

				sResponse = localizer(sPlugin, sRequest);

				return sResponse;
			}
			catch
			{
				return sRequest;
			}
		}

		/// <summary>
		/// Transfers the call to another destination usin a SingleStep transfer
		/// </summary>
		/// <param name="targetIdentifier">The destination phone number to which the call should be sent</param>
		/// <returns>true on success, false otherwise</returns>
		[MethodName("TransferCallBlind")]
		public bool TransferCallBlind(string targetIdentifier)
		{
			#region debug

			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging(MyCaller.Create());
			}

			// debug starts as caller info, may be replaced by an exit text below, and is handed to
			// StopMemberDebugging in the finally block.
			var debug = MyCaller.Create();
			bool boResult = false;
			bool blResult;
			try
			{
				try
				{
					#endregion debug

					#region debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information($"targetIdentifier: {targetIdentifier}");
					}

					#endregion debug

					#region get local ID

					// Uses the first active call. A value of zero or less means there is none, and
					// the method returns false at the else branch, still passing through the
					// finally block.
					int iLocalID = GetSessions().GetFirstActiveCallId();

					if (iLocalID > 0)
					{
						#region debug

						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information($"iLocalId: {iLocalID}");
						}

						#endregion debug

						if (GetSessions().GetCallSessions().ContainsKey(iLocalID))
						{
							var cmeCall = GetSessions().GetCallSessions()[iLocalID];

							// A null entry throws a PluginException, which the inner catch turns
							// into RaiseNotify and a false result.
							if (cmeCall == null)
							{
								boResult = false;
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("cmeCall = null");
								}

								throw new PluginInterfaces.Interfaces.
									PluginException(1307980,
										"cmeCall = null");
							}

							#region remove protocol

							// Keeps only digits, '&' and '+'. Example: "ext 12-34" becomes "1234".
							var regex = new
								Regex("[^0-9&+]",
								RegexOptions.Compiled | RegexOptions.IgnoreCase);

							targetIdentifier = regex.Replace(targetIdentifier, String.Empty);

							// Numbers no longer than the minimum get the server prefix prepended
							// unless AutoLogin is on. Longer numbers go through numberProcessor.
							// Example with a minimum of 4: "1234" becomes ServerPort() followed by
							// "1234", and "0123456" is processed.
							if (targetIdentifier.Length <= GetCallController().GetMinimumNumberLength())
							{
								if (!GetPresence().AutoLogin())
								{
									if (!targetIdentifier.Contains("sip:"))
									{
										targetIdentifier = GetPresence().ServerPort() + targetIdentifier;
									}

									#region debug

									if (Debugger.DebuggingIsActive && debugger != null)
									{
										debugger.Information($"Appending ext: {targetIdentifier}");
									}

									#endregion debug
								}
							}
							else
							{
								if (!targetIdentifier.Contains("sip:"))
								{
									#region debug

									if (Debugger.DebuggingIsActive && debugger != null)
									{
										debugger.Information("Parcall:");
									}

									#endregion debug

									targetIdentifier = numberProcessor(this, targetIdentifier);

									#region debug

									if (Debugger.DebuggingIsActive && debugger != null)
									{
										debugger.Information($"Parcall: {targetIdentifier}");
									}

									#endregion debug
								}
							}

							#endregion remove protocol

							#region debug

							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information($"Destination: {targetIdentifier}");
							}

							#endregion debug

							// Set before the transfer request and left set whatever the request
							// returns.
							GetSessions().SetTelDeferred(true);

							// The return value of Wrap_BlindTransfer becomes the method's result.
							// CallHandle + 1 is passed as the handle argument.
							if (cmeCall.Wrap_BlindTransfer(cmeCall.Session(),
								targetIdentifier, CallHandle + 1))
							{
								#region debug

								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information($"dcPlugin.TExe {targetIdentifier}");
								}

								#endregion debug

								boResult = true;
							}
							else
							{
								boResult = false;
								#region debug

								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("dcPlugin.RequestError(TRANSFERERUN)");
								}

								#endregion debug

								// A failed request notifies with "TRANSFER" and true, and the
								// method returns false.
								notifyHandler(this, "TRANSFER", true);
								new Exception("Transfer failed");
							}
						}
						else
						{
							// The PluginException is thrown only while a debugger is active. That
							// path then reaches the catch below and calls RaiseNotify. Without a
							// debugger, the method returns false with no notification.
							boResult = false;

							#region debug

							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information($"CMECall does not contain the index {iLocalID} ({callId})!");
								throw new PluginInterfaces.Interfaces.
									PluginException(1307980,
										$"CMECall does not contain the index!");
							}

							#endregion debug
						}
					}
					else
					{
						#region debug

						if (Debugger.DebuggingIsActive && debugger != null)
						{
							debugger.Information($"CallerAPI: Local ID is 0.");
						}

						#endregion debug

						return false;
					}

					#endregion get local ID
				}
				catch (Exception ex)
				{
					boResult = false;
					RaiseNotify("TransferCallBlind", true);

					#region debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Error("Transfer", ex);
					}

					#endregion debug
				}
				blResult = boResult;

				#region debug

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debug = "Exit:" + blResult.ToString();
				}
				return blResult;
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(ex);
					for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
					{
						debugger.InnerError(inner);
					}

					debugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw ex;
				}

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debug = "Exit:false";
				}
				return false;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging(debug);
				}
			}

			#endregion debug
		}

		public PluginInterfaces.Interfaces.SupportedTransferModes SupportedTransferModes
		{
			get
			{
				// ORs the transfer-mode flags of TransferModeEx and casts the result to
				// SupportedTransferModes.
				return (PluginInterfaces.Interfaces.SupportedTransferModes)(PluginInterfaces.Interfaces.TransferModeEx.TRANSFERMODE_SINGLESTEP |
						   PluginInterfaces.Interfaces.TransferModeEx.TRANSFERMODE_SINGLESTEP | PluginInterfaces.Interfaces.TransferModeEx.TRANSFERMODE_ONESTEP);
			}
		}

		/// <summary>
		/// Returns whether the audio device of the call is muted
		/// </summary>
		/// <param name="pHold">Not used</param>
		/// <param name="pMediaDeviceManager"></param>
		/// <returns>true if the audio device is muted, false otherwise</returns>
		[MethodName("HoldOnMedia")]
		public bool HoldOnMedia(bool pHold, IUccMediaDeviceManager pMediaDeviceManager)
		{
			#region debug

			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging(MyCaller.Create());
			}

			var debug = MyCaller.Create();
			bool boRes = false;
			bool bIsMuted = false;
			try
			{
				try
				{
					#endregion debug

					if (pMediaDeviceManager == null)
					{
						// MessageBox.Show is modal, so this call blocks until the box is
						// dismissed, and then the method returns false.
						System.Windows.Forms.MessageBox.Show("Null dev manager", "T");
						return false;
					}

					else
					{
						var devices = pMediaDeviceManager.GetDevices(UCC_MEDIA_TYPES.UCCMT_AUDIO, UCC_MEDIA_DIRECTIONS.UCCMD_SEND_RECEIVE);
						if (devices.Count > 0)
						{
							foreach (IUccMediaDevice device in devices)
							{
								if (device.MediaType == UCC_MEDIA_TYPES.UCCMT_AUDIO)
								{
									// A device that is not an IUccAudioMediaDevice makes the cast
									// yield null, and the property read throws. The catch below
									// logs it, and the state read before that point is returned.
									bIsMuted = (device as IUccAudioMediaDevice).IsMuted;
								}
							}
						}
					}
				}
				catch (Exception exc)
				{
					#region debug

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Error("HoldOnMedia: " + exc.Message, exc);
					}

					#endregion debug

					boRes = false;
				}

				// This overwrites the false set in the catch, so after an error mid-loop the mute
				// state read so far is returned (false if none was read).
				boRes = bIsMuted;

				#region debug

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debug = "Exit:" + boRes.ToString();
				}
				return boRes;
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(ex);
					for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
					{
						debugger.InnerError(inner);
					}
					debugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw ex;
				}

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debug = "Exit:" + false.ToString();
				}
				return false;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging(debug);
				}
			}
			#endregion debug
		}

		#endregion ILine implementation
	}
}
