/*
 * Builds the balloon's view models from telephony call and chat items, and keeps them in sync by
 * subscribing lambdas to the items' events. CreateCallModelItem copies the call's state, CRM data
 * and display name into a CallModelPluginData, then stores each handler in a field of the call
 * item or of the model before attaching it, so that the handler can be detached later.
 * CreateChatModelItem does the same for chats, but records its handlers in the chat item's
 * MyAnonymousHandlers list, which DeregisterChatItemHandlers walks to unsubscribe them. The
 * private helpers map call state, archive state and direction onto the model's own enums and
 * maintain the conference participant list.
 */
using ALVORIA.CrmDataProvider.Helper;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Xrm.Sdk;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using NorreVio.Classes;
using NorreVio.Models;

namespace NorreVio.Balloon
{
	/// <summary>
	/// Every member is static; all per-call and per-chat state lives in the closures captured by
	/// the registered handlers.
	/// </summary>
	public class HelperMethods
	{
		#region Methoden

		/// <summary>
		/// all Chatspecific Events of the CTI ChatItem should unregistered 
		/// to allow garbage collection (EventHandlers keeping the reference to ChatItem, Chatperson etc.).
		/// </summary>
		/// <param name="inChatItem"></param>
		public static void DeregisterChatItemHandlers(CTIChatItem inChatItem)
		{
			if (inChatItem != null)
			{
				// Each recorded delegate is tried against all six events. A cast to a non-matching
				// delegate type yields null, and removing null from a default event is a no-op, so
				// one list can hold handlers of every type.
				foreach (var delItem in inChatItem.MyAnonymousHandlers)
				{
					inChatItem.ChatPersons.CollectionChanged -= delItem as NotifyCollectionChangedEventHandler;
					inChatItem.OnChatConversationPresenceEvent -= delItem as CTIChatItem.ChatConversationPresenceEventDelegate;
					inChatItem.OnChatParticipantEvent -= delItem as CTIChatItem.ChatParticipantEventDelegate;
					inChatItem.OnChatConversationIDChangedEvent -= delItem as CTIChatItem.ChatConversationIDChangedEventDelegate;
					inChatItem.OnConversationWindowHandleSetEvent -= delItem as CTIChatItem.ConversationWindowHandleSetEventDelegate;
					inChatItem.OnConversationWindowHandleListSetEvent -= delItem as CTIChatItem.ConversationWindowHandleListSetEventDelegate;
				}
				// The person collection is cleared only after the loop, because the
				// CollectionChanged unsubscribe above still needs it to be set.
				inChatItem.ChatPersons = null;
				inChatItem = null;
			}
		}

		/// <summary>
		/// Detaches the balloon's handlers from a call item (see DeregisterChatItemHandlers).
		/// </summary>
		public static void DeregisterCTICallItemHandlers(CTICallItem inCall)
		{
			// A null call is ignored.
			if (inCall != null)
				inCall.DeregisterAllEventHandlers();
		}

		/// <summary>
		/// creates a ChatModelBase from a CTIChatItem with all needed events
		/// </summary>
		/// <param name="inChatItem"></param>
		/// <param name="pluginManager"></param>
		/// <returns></returns>
		public static ChatModelBase CreateChatModelItem(CTIChatItem inChatItem, PluginManager pluginManager)
		{
			// Both inChatItem and its ChatPersons must be non-null, since both are dereferenced
			// without checks.
			var callModel = new ChatModelBase(inChatItem.ConversationObject);
			callModel.OriginalCTIChatItem = inChatItem;

			// The title comes from the first person still present. With no present person, or an
			// empty list, the title is an empty string rather than null.
			var cp = inChatItem.ChatPersons.Where(x => x.PersonIsPresent).FirstOrDefault();

			if (cp != null)
				callModel.ConversationTitle = cp.ContactName;
			else
				callModel.ConversationTitle = string.Empty;
			callModel.IsActive = inChatItem.IsActive;

			#region EventRegistration

			// Mirrors the chat item's person collection into MyChatPersons, but only while the
			// item reports its person cache clean; changes arriving at other times are ignored
			// here. Only Reset and Add are handled, so Remove, Replace and Move leave the model's
			// list as it was.
			NotifyCollectionChangedEventHandler del = ((_, x) =>
			{
				if (inChatItem.IsChatPersonCacheClean)
				{
					if (x.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
					{
						callModel.MyChatPersons.Clear();
					}
					else if (x.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && x.NewItems.Count > 0)
					{
						foreach (ChatPerson chatPerson in x.NewItems)
						{
							// Each added ChatPerson is wrapped in a new MyPersonModel, so an Add
							// of two persons appends two models in the same order.
							callModel.MyChatPersons.Add(new MyPersonModel(chatPerson));
						}
					}
				}
			});
			inChatItem.ChatPersons.CollectionChanged += del;
			// Recording the delegate is what lets DeregisterChatItemHandlers unsubscribe it. A
			// lambda not recorded here would stay attached and keep callModel reachable from the
			// chat item.
			inChatItem.MyAnonymousHandlers.Add(del);

			// Presence, participant and window-handle-list events all just recompute the title, so
			// the title logic lives in RefreshConversationTitle.
			CTIChatItem.ChatConversationPresenceEventDelegate delConvPresence = ((_) =>
			{
				callModel.RefreshConversationTitle();
			});
			inChatItem.OnChatConversationPresenceEvent += delConvPresence;
			inChatItem.MyAnonymousHandlers.Add(delConvPresence);

			CTIChatItem.ChatParticipantEventDelegate delChatParticipantEvent = ((_, person, key) =>
			{
				callModel.RefreshConversationTitle();
			});
			inChatItem.OnChatParticipantEvent += delChatParticipantEvent;
			inChatItem.MyAnonymousHandlers.Add(delChatParticipantEvent);

			CTIChatItem.ChatConversationIDChangedEventDelegate delChatConvIDChanged = (() =>
			{
				// ConversationObject is read when the event fires, so the model follows the
				// current ID rather than the one captured at creation.
				callModel.ConversationID = inChatItem.ConversationObject;
			});
			inChatItem.OnChatConversationIDChangedEvent += delChatConvIDChanged;
			inChatItem.MyAnonymousHandlers.Add(delChatConvIDChanged);

			CTIChatItem.ConversationWindowHandleSetEventDelegate delConvWinHandleSetEvent = (_) =>
			{
				// The handle is read from the chat item when the event fires; the event argument
				// is ignored.
				callModel.ConversationHandle = inChatItem.ConversationWindowHandle;
			};
			inChatItem.OnConversationWindowHandleSetEvent += delConvWinHandleSetEvent;
			inChatItem.MyAnonymousHandlers.Add(delConvWinHandleSetEvent);

			CTIChatItem.ConversationWindowHandleListSetEventDelegate delConvWinHandleListSetEvent = (_) =>
			{
				callModel.RefreshConversationTitle();
			};
			inChatItem.OnConversationWindowHandleListSetEvent += delConvWinHandleListSetEvent;
			inChatItem.MyAnonymousHandlers.Add(delConvWinHandleListSetEvent);


			#endregion EventRegistration

			return callModel;
		}

		/// <summary>
		/// creates a new CallModelPluginData from hiven CallItem Object
		/// </summary>
		/// <param name="inCall"></param>
		/// <param name="pluginManager"></param>
		/// <returns></returns>
		public static CallModelPluginData CreateCallModelItem(CTICallItem inCall, PluginManager pluginManager)
		{
			var callModel = new CallModelPluginData();
			// A fresh GUID identifies the model itself, while PluginCallID ties it back to the
			// plugin's call.
			callModel.ID = Guid.NewGuid();
			callModel.PluginCallID = inCall.UniqueCallIdentifier;
			callModel.OriginalCTICallItem = inCall;


			#region EventRegistration

			// The handler is stored on the model so it can be detached later. Whenever CRM data is
			// set, it overwrites PrimaryName with the call's CalledName, regardless of call
			// direction.
			callModel._OnCrmDataSetHandler = ((_, x) =>
			{
				callModel.PrimaryName = inCall.CalledName;
			});

			callModel.OnCrmDataSet += callModel._OnCrmDataSetHandler;

			// The plugin name is optional: with no manager, or no plugin found for the call ID,
			// CallPluginName stays unset.
			if (pluginManager != null)
			{
				ILinePlugin p = pluginManager.GetPluginForCallID(inCall.UniqueCallIdentifier);
				if (p != null)
				{
					callModel.CallPluginName = p.PluginName;
				}
			}

			// Regarded data is only wrapped when assigned data exists, so a call that has only a
			// regarded object gets neither.
			if (inCall.AssignedDataObject != null)
			{
				callModel.AssignedData = CrmMetaDataHelper.WrappCrmDataObject(inCall.AssignedDataObject);
				callModel.AssignedData.DisplayValue = inCall.AssignedDataObject.PrimaryValue;
				callModel.IsDirectNumber = inCall.AssignedDataObject.IsDirectNumber_bmdo;
				if (inCall.RegardedDataObject != null)
				{
					callModel.RegardedData = CrmMetaDataHelper.WrappCrmDataObject(inCall.RegardedDataObject);
					callModel.RegardedData.DisplayValue = inCall.RegardedDataObject.PrimaryValue;
				}
			}

			// This is the initial sync. Call state, archive state, and direction, name and number
			// are copied once here, then kept current by the handlers below.
			UpdateByCallObject_Attribut_CallStateProperty(inCall, callModel);
			UpdateByCallObject_Attribut_ArchiveAndSateProperties(inCall.ArchiveCallState, callModel);
			UpdateByCallObject_Properties(inCall, callModel);
			// Begin time falls back to IssuedDate while Start is still DateTime.MinValue. The
			// state-change handler and GetBeginDateTime repeat the same rule.
			callModel.BeginDateTime = (inCall.Start != DateTime.MinValue) ? inCall.Start : inCall.IssuedDate;
			callModel.Duration = inCall.Duration;

			// Number and name changes on either side all re-run UpdateByCallObject_Properties,
			// which re-derives PrimaryName and PhoneNumber from the call's current values rather
			// than from the event argument.
			CTICallItem.DialingEvent callNumChangedDel = (inCalledNumber =>
			{
				UpdateByCallObject_Properties(inCall, callModel);
			});
			inCall._OnCalledNumberChangedHandler += callNumChangedDel;
			inCall.OnCalledNumberChanged += inCall._OnCalledNumberChangedHandler;

			inCall._OnCallerNameChangedHandler = (outCalledName =>
			{
				UpdateByCallObject_Properties(inCall, callModel);
			});
			inCall.OnCallerNameChanged += inCall._OnCallerNameChangedHandler;

			inCall._OnCalledNameChangedHandler = (outCalledName =>
			{
				UpdateByCallObject_Properties(inCall, callModel);
			});
			inCall.OnCalledNameChanged += inCall._OnCalledNameChangedHandler;

			inCall._OnCallerNumberChangedHandler = (inCallerNumber =>
			{
				UpdateByCallObject_Properties(inCall, callModel);
			});
			inCall.OnCallerNumberChanged += inCall._OnCallerNumberChangedHandler;

			// This handler only ever switches the model into conference mode. The helper does
			// nothing when IsConference is false, so the conference labels stay after a conference
			// ends.
			inCall._OnIsConferenceChangedHandler = ((_, conferenceStarted) =>
			{
				UpdateByCallObject_Attribut_ConferenceProperties(inCall, callModel);
			});
			inCall.OnIsConferenceChanged += inCall._OnIsConferenceChangedHandler;

			// Reads the participant from the sender's list by index instead of using the event's
			// own arguments. A participant with duplicates is shown under the candidate label
			// instead of its name.
			inCall._OnConferenceParticipantJoinedHandler = ((_, participantIndex, number, name, url, isResolved) =>
			{
				try
				{
					var participant = _.ConferenceParticipants[participantIndex];
					UpdateConferenceAttributeValue(inCall, callModel, participantIndex, participant.ParticipantNumber, participant.HasDuplicate ? Application.Current.Resources["labelCandidate"].ToString() : participant.ParticipantName, participant.CrmUrl, participant.IsResolved, participant.HasDuplicate, participant.CrmRecord, participant.PotentialCrmRecordHits);
				}
				catch (Exception ex)
				{
					// Any exception, such as an index out of range, is only written to debug
					// output, and the participant is not added.
					System.Diagnostics.Debug.WriteLine(ex.Message + ex.StackTrace);
				}
			});

			// The second join event always adds the participant as unresolved under the candidate
			// label, with no URL and no CRM records.
			inCall._OnConferenceParticipantJoinedHandler2 = ((_, participantIndex, participant) =>
			{
				UpdateConferenceAttributeValue(inCall, callModel, participantIndex, participant.ParticipantNumber, Application.Current.Resources["labelCandidate"].ToString(), string.Empty, false, false, null, null);
			});

			inCall._OnConferenceParticipantRemovedHandler = ((_, participantIndex) =>
			{
				RemoveConferenceAttributeValue(inCall, callModel, participantIndex);
			});

			inCall.ConferenceParticipantJoined += inCall._OnConferenceParticipantJoinedHandler;
			inCall.ConferenceParticipantJoined2 += inCall._OnConferenceParticipantJoinedHandler2;
			inCall.ConferenceParticipantRemoved += inCall._OnConferenceParticipantRemovedHandler;

			// Uses the event's sender rather than the captured inCall. Every state change
			// refreshes the times, call state, archive state and direct-number flag; direction and
			// names are not refreshed here.
			inCall._OnCallStateChangeHandler = (sender =>
			{
				callModel.BeginDateTime = (sender.Start != DateTime.MinValue) ? sender.Start : sender.IssuedDate;
				callModel.Duration = sender.Duration;
				UpdateByCallObject_Attribut_CallStateProperty(sender, callModel);
				UpdateByCallObject_Attribut_ArchiveAndSateProperties(sender.ArchiveCallState, callModel);
				UpdateByCallObject_Identifier_Properties(sender, callModel);

				// An outgoing call that is disconnected without ever having connected, and that
				// has no dialled number, is deleted through the model's DeleteCommand.
				if (!sender.HadConnection)
				{
					if (sender.ActiveCallState == ALVORIA.PluginInterfaces.TAPI3LibComponents.CALL_STATE.CS_DISCONNECTED
								   && sender.CallDirection == PluginDataManager.CallDirection.Outgoing && string.IsNullOrEmpty(sender.CalledNumber))
						callModel.DeleteCommand.Execute(null);
				}

			});

			inCall.OnCallStateChange += inCall._OnCallStateChangeHandler;

			// Calls loaded from history get no CRM-assignment or related-cases handlers, so those
			// changes don't reach their model.
			if (!inCall.IsCallFromHistory)
			{
				inCall._OnCrmDataAssignedChangedHandler += (_ =>
				{
					callModel.RaisePropertyChanged("CrmEntityTypeImgUri");
				});
				inCall.OnCrmDataAssignedChanged += inCall._OnCrmDataAssignedChangedHandler;

				inCall._OnCrmDataAssignedRelatedCasesChangedHandler += (_ =>
				{
					// The suffix is appended to the current name; for example, "Reception" becomes
					// "Reception (Cases)". A later name update through
					// UpdateByCallObject_Properties replaces the whole name.
					callModel.PrimaryName += " (Cases)";
				});
				inCall.OnRelatedCasesGuidsChanged += inCall._OnCrmDataAssignedRelatedCasesChangedHandler;
			}

			// Re-wraps the assigned data on every read, replacing the earlier wrapper, and does
			// not copy DisplayValue the way the setup above does.
			inCall._OnCrmDataReadHandler = _ =>
			{
				callModel.AssignedData = CrmMetaDataHelper.WrappCrmDataObject(inCall.AssignedDataObject);
			};

			inCall.OnCrmDataRead += inCall._OnCrmDataReadHandler;

			#endregion EventRegistration

			return callModel;
		}

		#region PropertyHelperFunction

		/// <summary>
		/// Only the direct-number flag is refreshed. Without assigned data, the previous value
		/// stays.
		/// </summary>
		private static void UpdateByCallObject_Identifier_Properties(CTICallItem source, CallModelPluginData target)
		{
			if (source != null && target != null && source.AssignedDataObject != null)
				target.IsDirectNumber = source.AssignedDataObject.IsDirectNumber_bmdo;
		}
		private static void UpdateByCallObject_Attribut_ConferenceProperties(CTICallItem source, CallModelPluginData target)
		{
			if (source != null && target != null)
			{
				// For a conference, the conference label from the application resources replaces
				// the display name in three places: the call's own assigned data, the wrapped
				// model data and the model's PrimaryName.
				if (source.IsConference)
				{
					if (source.AssignedDataObject != null)
						source.AssignedDataObject.PrimaryValue = Application.Current.Resources["labelConference"].ToString();
					if (target.AssignedData != null)
						target.AssignedData.PrimaryName = Application.Current.Resources["labelConference"].ToString();
					target.PrimaryName = Application.Current.Resources["labelConference"].ToString();
					target.IsConferenceCall = source.IsConference;
				}
			}
		}
		private static void UpdateConferenceAttributeValue(CTICallItem source, CallModelPluginData target, int key, string value, string keyName, string CrmUrl, bool isResolved, bool hasDuplicates, CrmMetaDataObject identy, List<CrmMetaDataObject> hits)
		{
			if (source != null && target != null)
			{
				if (source.IsConference)
				{
					// With duplicates, the model's ConferenceCrmRecords list is replaced by this
					// participant's hits.
					if (hasDuplicates)
						target.ConferenceCrmRecords = hits;
					// A null or blank display name falls back to the phone number; for example,
					// keyName "  " with value "0301234" shows "0301234".
					string resolvedValue = (keyName ?? string.Empty).Trim();
					if (string.IsNullOrWhiteSpace(resolvedValue))
						resolvedValue = value;
					// Participants are numbered by the list's count at insert time, so with two
					// entries already present the new one gets the participant label plus "3". Key
					// keeps the plugin's participant index as text.
					var conferenceValue = new ConferenceAttributeValue() { Key = key.ToString(), KeyDisplayName= Application.Current.Resources["labelParticipant"].ToString() + (target.ConferenceValues.Count + 1).ToString(), Value = resolvedValue };
					conferenceValue.IsParticipantAvailable(true);
					conferenceValue.PhoneNumber = value;
					conferenceValue.CrmUrl = CrmUrl;
					conferenceValue.IsResolved = isResolved;
					conferenceValue.HasDuplicates = hasDuplicates;
					conferenceValue.Identiy = identy;
					conferenceValue.Hits = hits;
					target.AddConferenceValue(new System.Collections.Generic.List<ConferenceAttributeValue>()
					{
						conferenceValue
					});
				}
			}
		}
		/// <summary>
		/// Nothing is removed once the call is no longer flagged as a conference.
		/// </summary>
		private static void RemoveConferenceAttributeValue(CTICallItem source, CallModelPluginData target, int key)
		{
			if (source != null && target != null)
			{
				if (source.IsConference)
				{
					target.RemoveConferenceValue(key);
				}
			}
		}
		/// <summary>
		/// Maps the archive state one to one; any other value leaves the model's state as it was.
		/// </summary>
		private static void UpdateByCallObject_Attribut_ArchiveAndSateProperties(CTICallItem.ArchivedCallStates source, CallModelPluginData target)
		{
			switch (source)
			{
				case CTICallItem.ArchivedCallStates.MissedCall:
					target.ArchivedCallState = CallModelPluginData.ArchivedCallStatesEnum.MissedCall;
					break;
				case CTICallItem.ArchivedCallStates.AcceptedCall:
					target.ArchivedCallState = CallModelPluginData.ArchivedCallStatesEnum.AcceptedCall;
					break;
				case CTICallItem.ArchivedCallStates.RejectedCall:
					target.ArchivedCallState = CallModelPluginData.ArchivedCallStatesEnum.RejectedCall;
					break;
				case CTICallItem.ArchivedCallStates.Unknown:
					target.ArchivedCallState = CallModelPluginData.ArchivedCallStatesEnum.Unknown;
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// source must be non-null. States not listed here leave the model's previous CallState in
		/// place.
		/// </summary>
		private static void UpdateByCallObject_Attribut_CallStateProperty(CTICallItem source, CallModelPluginData target)
		{
			switch (source.ActiveCallState)
			{
				case ALVORIA.PluginInterfaces.TAPI3LibComponents.CALL_STATE.CS_DISCONNECTED:
					target.CallState = CallModelPluginData.CallStateEnum.Disconnected;
					break;
				case ALVORIA.PluginInterfaces.TAPI3LibComponents.CALL_STATE.CS_CONNECTED:
					target.CallState = CallModelPluginData.CallStateEnum.Connected;
					break;
				case ALVORIA.PluginInterfaces.TAPI3LibComponents.CALL_STATE.CS_HOLD:
					target.CallState = CallModelPluginData.CallStateEnum.Hold;
					break;
				case ALVORIA.PluginInterfaces.TAPI3LibComponents.CALL_STATE.CS_IDLE:
					target.CallState = CallModelPluginData.CallStateEnum.Idle;
					break;
				case ALVORIA.PluginInterfaces.TAPI3LibComponents.CALL_STATE.CS_INPROGRESS:
					target.CallState = CallModelPluginData.CallStateEnum.InProgress;
					break;
				case ALVORIA.PluginInterfaces.TAPI3LibComponents.CALL_STATE.CS_OFFERING:
					target.CallState = CallModelPluginData.CallStateEnum.Offering;
					break;
				case ALVORIA.PluginInterfaces.TAPI3LibComponents.CALL_STATE.CS_QUEUED:
					target.CallState = CallModelPluginData.CallStateEnum.Queued;
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Picks the remote party by direction: the caller for incoming calls and the called party
		/// for outgoing ones. The name is preferred, and the number is used when the name is blank;
		/// for example, an incoming call with an empty CallerName and number 0301234 shows 0301234.
		/// For any other direction, only CallDirection becomes Unknown, and name and number keep
		/// their old values.
		/// </summary>
		private static void UpdateByCallObject_Properties(CTICallItem source, CallModelPluginData target)
		{
			switch (source.CallDirection)
			{
				case PluginDataManager.CallDirection.Incoming:
					target.CallDirection = CallModelPluginData.CallDirectionEnum.Incoming;
					if (string.IsNullOrWhiteSpace(source.CallerName))
						target.PrimaryName = source.CallerNumber;
					else
						target.PrimaryName = source.CallerName;
					target.PhoneNumber = source.CallerNumber;
					break;

				case PluginDataManager.CallDirection.Outgoing:
					target.CallDirection = CallModelPluginData.CallDirectionEnum.Outgoing;

					if (string.IsNullOrWhiteSpace(source.CalledName))
						target.PrimaryName = source.CalledNumber;
					else
						target.PrimaryName = source.CalledName;
					target.PhoneNumber = source.CalledNumber;
					break;

				default:
					target.CallDirection = CallModelPluginData.CallDirectionEnum.Unknown;
					break;
			}
		}
		/// <summary>
		/// Uses the recorded End if it is set, otherwise the begin time plus Duration; for example,
		/// a begin of 10:00 with a five-minute duration gives 10:05.
		/// </summary>
		private static DateTime? GetEndDateTime(CTICallItem source)
		{
			if (source.End != DateTime.MinValue)
				return source.End;
			return GetBeginDateTime(source).Add(source.Duration);
		}
		private static DateTime GetBeginDateTime(CTICallItem source)
		{
			return (source.Start != DateTime.MinValue) ? source.Start : source.IssuedDate;
		}

		#endregion PropertyHelperFunction

		#endregion Methoden
	}
}
