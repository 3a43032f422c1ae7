/*
 * Normalises phone numbers for CRM lookups, keeps the call's caller and called details in step
 * with change events and GUI popups, tracks conference participants, picks a default CRM record,
 * and builds the web links for a call and for a created activity. The setters write fields shared
 * across this partial class, such as calledNumber, callerNumber, calledNameText, callerName and
 * conferenceActive, and then raise the matching delegate, so subscribers find the new value
 * already stored. assignedObject and crmData tie the selection logic to both URL builders:
 * SetDefaultAssignedCrmData decides which record, if any, is assigned, and GetACXUrlForCall and
 * GetCreatedActivityUrl read that choice when composing query strings. Several methods wrap their
 * work in optional member debugging that starts on entry and stops in a finally block.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Threading;

using ALVORIA.PluginInterfaces.Interfaces;

using ALVORIA.CrmDataProvider.PerfectCoding;
using System.Runtime.CompilerServices;

using static ALVORIA.PluginInterfaces.TAPI3LibComponents;
using NorreVio.Controller;
using ALVORIA.CrmDataProvider.Helper;
#endregion
namespace NorreVio.Classes
{
    // CTI Class, which hold the information, when a call was done or incomming.

    public partial class CTICallItem : IDisposable
    {
        /// <summary>
        /// Strips international and local prefixes and punctuation so a number can be matched
        /// against CRM records. With CountryCode "+49" and AreaCode "030", "+4930123456" loses its
        /// '+' to give "4930123456", then "49" to give "30123456", then "30" to give "123456".
        /// "+4420123" does not start with "49", and its original began with '+', so the method
        /// returns "004420123" at once and skips every later cleanup step. Parse failures return
        /// the original number; failures outside that return null unless Debugger.ThrowOnException
        /// rethrows.
        /// </summary>
        [MethodName("PreprocessNumberForReadCrm")]
        private string PreprocessNumberForReadCrm(string number)
        {
            var methodInfo = Debugger.DebuggingIsActive ? Debugger.UserDebugger.StartMemberDebugging("PreprocessNumberForReadCrm") : null;
            // result only feeds the text handed to StopMemberDebugging; the value returned to the
            // caller is sNumber.
            string result = string.Empty;
            // sNumber stays null until either the international branch or the cleanup branch
            // assigns it.
            string sNumber = null;

            try
            {
                // Keeps the untouched input for the '+' / "00" test below and as the fallback when
                // parsing throws.
                var origNumber = number;

                try
                {
                    // Set once a foreign international number is recognised; it skips area-code
                    // stripping and all character cleanup so the "00" form survives intact.
                    bool keepInternationalNumber = false;

                    // A null or empty number skips prefix handling. An empty number leaves the
                    // cleanup below as an empty string, while a null number makes the first
                    // Replace throw and the inner catch returns the original null.
                    if (!string.IsNullOrEmpty(number))
                    {
                        if (Debugger.DebuggingIsActive && methodInfo != null)
                            methodInfo.Information("PreprocessNumberForReadCrm for: " + number);

                        var internationalCodesToRemove = new List<char> { '+', '0' };
                        if (Debugger.DebuggingIsActive && methodInfo != null)
                            methodInfo.Information("PreprocessNumberForReadCrm internationalCodesToRemove: " + number);

                        // TrimStart removes every leading '+' and '0', not just one, so "0030...",
                        // "+30..." and "030..." all begin with "30" afterwards; a national leading
                        // zero is dropped the same way as an international prefix.
                        number = number.TrimStart(internationalCodesToRemove.ToArray());

                        if (Debugger.DebuggingIsActive && methodInfo != null)
                            methodInfo.Information("PreprocessNumberForReadCrm internationalCodesToRemove Removed: " + number);

                        // The configured country code is trimmed the same way, so "+49", "0049"
                        // and "49" all compare equal to the trimmed number.
                        string sCountrycode =
                            RegistryController.Instance.CountryCode.TrimStart('+', '0');

                        // A country code that is empty after trimming disables the country step
                        // entirely; the area-code step still runs.
                        if (sCountrycode.Length > 0)
                        {
                            // The length check keeps Substring from throwing on a number shorter
                            // than the code, such as "4" against "49".
                            if (number.Length >= sCountrycode.Length)
                            {
                                if (number.Substring(0, sCountrycode.Length) == sCountrycode)
                                {
                                    number = number.Substring(sCountrycode.Length);
                                }
                                else if (origNumber.StartsWith("+") || origNumber.StartsWith("00"))
                                {
                                    // Only a number dialled with '+' or "00" that carries a
                                    // different country code is treated as foreign; a local "0..."
                                    // number falls through to area-code stripping. A single "00"
                                    // is put back because TrimStart removed all leading zeros.
                                    sNumber = "00" + number;
                                    keepInternationalNumber = true;
                                }
                            }
                        }

                        if (!keepInternationalNumber)
                        {
                            // Only leading zeros are trimmed from the area code ("030" becomes
                            // "30"), because the number has already lost its own. The area code is
                            // removed once, from the front, and only when no international form is
                            // being kept.
                            var sAreacode = RegistryController.Instance.AreaCode.TrimStart('0');
                            if (!string.IsNullOrEmpty(sAreacode))
                            {
                                if (number.Length >= sAreacode.Length)
                                {
                                    if (number.Substring(0, sAreacode.Length) == sAreacode)
                                        number = number.Substring(sAreacode.Length);
                                }
                            }
                        }
                    }

                    // Cleanup runs for every number not kept as international, including one that
                    // skipped prefix handling because it was empty.
                    if (!keepInternationalNumber)
                    {
                        string optionalDialOut =
                            ServerSettingsController.Instance.OptionalDialOutStrings;
                        if (Debugger.DebuggingIsActive && methodInfo != null)
                            methodInfo.Information("optionalDialOut: " + optionalDialOut);

                        if ((optionalDialOut != null) && (optionalDialOut != string.Empty))
                        {
                            // OptionalDialOutStrings is a ';'-separated list, and each entry is
                            // removed wherever it occurs in the number, not only at its start.
                            // With "9;*31#" the number "9123" becomes "123", and "4912" also
                            // becomes "412".
                            string[] optStrings = optionalDialOut.Split(new char[] {';'},
                                StringSplitOptions.RemoveEmptyEntries);
                            foreach (string optString in optStrings)
                            {
                                number = number.Replace(optString, string.Empty);
                            }
                        }
                        if (Debugger.DebuggingIsActive && methodInfo != null)
                            methodInfo.Information("PreprocessNumberForReadCrm Removed optionalDialOut: " + number);

                        // Quote and '#' characters are removed before the colon and slash handling
                        // below looks at the number.
                        number = number.Replace("\"", string.Empty); // " chars
                        number = number.Replace("#", string.Empty); // #
                        double doubledigit;
                        if (double.TryParse(number, out doubledigit) &&
                            !number.Contains(" ")) // ignore cases 510-555-1425
                        {
                            number = number.Replace(":", string.Empty); // :
                            number = number.Replace("/", string.Empty); // /
                        }

                        // ':' and '/' are removed only when the number contains no space.
                        // "030/123" becomes "030123", while "030 / 123" keeps its slash.
                        if (!number.Contains(" "))
                        {
                            number = number.Replace(":", string.Empty); // :
                            number = number.Replace("/", string.Empty); // /
                        }

                        // En dash, brackets and hyphens are removed in every case, but interior
                        // spaces are not, so "(030) 123-456" ends as "030 123456". Prefix
                        // stripping ran earlier on the raw text, so a number starting with '('
                        // keeps its area code.
                        number = number.Replace("\u2013", string.Empty); // –
                        number = number.Replace("(", string.Empty); // (
                        number = number.Replace(")", string.Empty); // )
                        number = number.Replace("[", string.Empty); // [
                        number = number.Replace("]", string.Empty); // ]
                        number = number.Replace("-", string.Empty); // - 

                        // Trim only drops outer whitespace left behind by the removals.
                        number = number.Trim();
                        sNumber = number;

                        if (Debugger.DebuggingIsActive && methodInfo != null)
                            methodInfo.Information("PreprocessNumberForReadCrm New: " + sNumber);
                    }
                }
                catch (Exception exception)
                {
                    if (Debugger.DebuggingIsActive && methodInfo != null)
                        methodInfo.Error("Error while parsing number: " + origNumber + Environment.NewLine + exception.Message,
                            exception);
                    // Any exception while normalising falls back to the unmodified input, so the
                    // caller gets the number as dialled rather than null.
                    sNumber = origNumber;
                }

                if (Debugger.DebuggingIsActive && methodInfo != null)
                {
                    if (sNumber != null)
                        result = "Number: " + sNumber.ToString();
                    else
                        result = "NumberObject is null";
                }

                return sNumber;
            }
            catch (Exception exception)
            {
                // Reached only when code outside the inner try throws, which here is the debugging
                // block that builds result. The whole inner-exception chain is logged before the
                // rethrow decision.
                if (Debugger.DebuggingIsActive && methodInfo != null)
                {
                    methodInfo.Error(exception);
                    var innerException = exception.InnerException;
                    while (innerException != null)
                    {
                        methodInfo.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    methodInfo.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                    throw exception;

                if (Debugger.DebuggingIsActive && methodInfo != null)
                {
                    if (sNumber != null)
                        result = "Number: ";
                    else
                        result = "NumberObject is null";
                }

                // Without ThrowOnException the caller receives null, unlike the inner fallback,
                // which returns the original number.
                return null;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && methodInfo != null)
                    methodInfo.StopMemberDebugging(result);
            }
        }

        /// <summary>
        /// Null or empty names are ignored, so an existing called name is never cleared. A
        /// non-empty name is stored and the handlers fire even when it equals the current one.
        /// </summary>
        private void SetCalledName(string name)
        {
            if ((name != null) && (name != string.Empty))
            {
                calledNameText = name;
                if (calledNameChangedHandlers != null)
                {
                    calledNameChangedHandlers(name);
                }
            }
        }

        /// <summary>
        /// Stores the flag first, then raises conferenceStateChanged with the sender and the new
        /// value on every call, whether or not the state actually changed.
        /// </summary>
        void SetConferenceState(bool value)
        {
            conferenceActive = value;

            if (conferenceStateChanged != null)
                conferenceStateChanged(this, value);
        }

        /// <summary>
        /// Records a participant once per number and tries to resolve it against the CRM before
        /// announcing it through conferenceParticipantJoined. Exceptions are logged when debugging
        /// is on and then swallowed; Debugger.ThrowOnException is not consulted here.
        /// </summary>
        [MethodName("AddConferenceParticipant")]
        public void AddConferenceParticipant(int inParticipantCallId, string inParticipantNumber, string inParticipantName)
        {
            IDebugger crmDebugger = null;
            if (Debugger.DebuggingIsActive)
            {
                crmDebugger = Debugger.PluginDebugger(Guid.NewGuid())
                    .StartMemberDebugging("AddConferenceParticipant",
                        null, UIController.Instance.UseLazyDebugger);
            }

            try
            {
                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.Information($"ParticipantID: {inParticipantCallId}, {inParticipantNumber}, {inParticipantName}");
                }

                // first, do some security checks
                if (UIController.Instance.LocalTAPIExt == inParticipantNumber)
                {
                    // this is coming from ourself, skip it
                    if (Debugger.DebuggingIsActive && crmDebugger != null)
                    {
                        crmDebugger.Information("Participant is current user, skipping");
                    }

                    return;
                }

                // Duplicates are found by number, not by call ID, so the same number arriving
                // under a second call ID is skipped.
                if (conferenceParticipants.Find(pp => pp.ParticipantNumber == inParticipantNumber) != null)
                {
                    if (Debugger.DebuggingIsActive && crmDebugger != null)
                    {
                        crmDebugger.Information("Participant has already been added, skipping");
                    }

                    return;
                }

                // The participant joins the list before the CRM lookup, so it stays listed even if
                // IdentifyConfParticipant throws and the joined event is never raised.
                ConferenceParticipant cp = new ConferenceParticipant(inParticipantCallId, inParticipantNumber,
                    inParticipantName);
                conferenceParticipants.Add(cp);

                List<CrmMetaDataObject> metaData = IdentifyConfParticipant(inParticipantNumber);
                // Exactly one match resolves the participant and replaces the supplied name with
                // the record's PrimaryValue. Several matches mark it as a duplicate and keep every
                // hit for the user to choose from. Null or zero matches leave it unresolved under
                // the name passed in.
                if ((metaData != null) && (metaData.Count == 1))
                {
                    cp.CrmUrl = metaData[0].CrmUrl;
                    cp.IsResolved = true;
                    cp.CrmRecord = metaData[0];
                    inParticipantName = metaData[0].PrimaryValue;
                    cp.ParticipantName = inParticipantName;
                }
                else if ((metaData != null) && (metaData.Count > 1))
                {
                    cp.HasDuplicate = true;
                    inParticipantName = "Duplicate found";
                    cp.PotentialCrmRecordHits = metaData;
                }

                if (conferenceParticipantJoined != null)
                {
                    // Subscribers get the participant after resolution, so CrmUrl, IsResolved or
                    // HasDuplicate are already set when the handler runs.
                    conferenceParticipantJoined(this, inParticipantCallId, cp);
                }

                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.Information("successfull");
                }

                return;
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.Error(exception);
                    var innerException = exception.InnerException;
                    while (innerException != null)
                    {
                        crmDebugger.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    crmDebugger.LastException = exception;
                }

                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.Information("ended with errors");
                }

                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Only raises conferenceParticipantRemoved with the call ID and does not itself change
        /// conferenceParticipants. Any exception from a handler is logged when debugging is on and
        /// then swallowed.
        /// </summary>
        [MethodName("RemoveConferenceParticipant")]
        public void RemoveConferenceParticipant(int inParticipantCallId)
        {
            IDebugger crmDebugger = null;
            if (Debugger.DebuggingIsActive)
            {
                crmDebugger = Debugger.PluginDebugger(Guid.NewGuid())
                    .StartMemberDebugging("RemoveConferenceParticipant",
                        null, UIController.Instance.UseLazyDebugger);
            }

            try
            {
                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.Information($"ParticipantID: {inParticipantCallId}");
                }

                if (conferenceParticipantRemoved != null)
                {
                    conferenceParticipantRemoved(this, inParticipantCallId);
                }

                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.Information("successfull");
                }

                return;
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.Error(exception);
                    var innerException = exception.InnerException;
                    while (innerException != null)
                    {
                        crmDebugger.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    crmDebugger.LastException = exception;
                }

                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.Information("ended with errors");
                }

                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// May show the call GUI for an outgoing call being set up, then stores the number and
        /// raises calledNumberChanged only when it differs from the stored one. Null, empty or
        /// whitespace numbers are ignored completely.
        /// </summary>
        private void SetCalledNumber(string number)
        {
            if (UIController.Instance.DebugMode)
                UIController.Instance.DebugMsg("  CallInfo changed to " + number + " old:" + calledNumber);
            if ((number != null) && (number != string.Empty) && (string.IsNullOrWhiteSpace(number) == false))
            {
                // The popup is considered only for an outgoing call still in CS_IDLE that did not
                // start from the call history. It runs before the change check, so setting the
                // same number again can still open the GUI.
                if ((CallDirection == PluginDataManager.CallDirection.Outgoing) &&
                    (ActiveCallState == CALL_STATE.CS_IDLE) && (!callFromHistory))
                {
                    // only if NOT remove call is active...
                    if (UIController.Instance.LinkedPluginDataManager != null)
                    {
                        if (UIController.Instance.LinkedPluginDataManager.GetGUI() != null)
                        {
                            // A GUI that is already visible is left alone. External numbers open
                            // it unless PreventDialingPopups is set; internal numbers open it only
                            // when InternalCall_ShowBalloon_OUT is also on.
                            if (UIController.Instance.LinkedPluginDataManager.GetGUI().Visible == false)
                            {
                                bool internalNumber =
                                    UIController.Instance.IsInternalNumber(number);
                                if (UIController.Instance.PreventDialingPopups == false)
                                {
                                    if (!internalNumber)
                                    {
                                        UIController.Instance.LinkedPluginDataManager.GetGUI().Show(null);
                                    }
                                }
                                if ((internalNumber) && (UIController.Instance.PreventDialingPopups == false) &&
                                    (RegistryController.Instance.InternalCall_ShowBalloon_OUT))
                                {
                                    UIController.Instance.LinkedPluginDataManager.GetGUI().Show(null);
                                }
                            }
                        }
                        else
                        {
                            if (UIController.Instance.DebugMode)
                                UIController.Instance.DebugMsg("LinkedPluginDataManager.GetGUI() was null!");
                        }
                    }
                }

                // The equality check keeps repeated updates with the same number from raising
                // calledNumberChanged again.
                if (number != calledNumber)
                {
                    calledNumber = number;
                    if (calledNumberChanged != null)
                    {
                        calledNumberChanged(number);
                    }
                    if (UIController.Instance.DebugMode == true)
                        UIController.Instance.DebugMsg("CallInfo changed to " + calledNumber);
                }
            }
        }

        /// <summary>
        /// Null or empty names are ignored; any other name is stored and callerNameChangedHandlers
        /// fire without checking whether the name changed.
        /// </summary>
        private void SetCallerName(string name)
        {
            if ((name != null) && (name != string.Empty))
            {
                callerName = name;
                if (callerNameChangedHandlers != null)
                {
                    callerNameChangedHandlers(name);
                }
            }
        }

        /// <summary>
        /// Updates callerNumber only for a non-blank value that differs from the current one,
        /// raises callerNumberChanged, and may then show the GUI for an incoming call. Unlike
        /// SetCalledNumber, a repeated number does nothing at all, including no popup.
        /// </summary>
        [MethodName("SetCallerNumber")]
        private void SetCallerNumber(string number)
        {
            var methodInfo = Debugger.DebuggingIsActive ? Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("CallerNumberChanged") : null;
            try
            {
                if (Debugger.DebuggingIsActive && methodInfo != null)
                    methodInfo.Information($"number: {number}, m_callerNumber: {callerNumber}");
                if ((number != null) && (number != string.Empty) && string.IsNullOrWhiteSpace(number) == false && number != callerNumber)
                {
                    callerNumber = number;

                    // The change event fires before the popup decision, so subscribers run even
                    // when no GUI is shown.
                    callerNumberChanged?.Invoke(number);
                    // only research if this happens after the ringing state
                    if (ActiveCallState == CALL_STATE.CS_OFFERING && UIController.Instance.PreventOfferingPopups)
                    {
                    }
                    else if (ActiveCallState == CALL_STATE.CS_OFFERING &&
                             UIController.Instance.LinkedPluginDataManager != null)
                    {
                        // The GUI is considered only while the call is CS_OFFERING and
                        // PreventOfferingPopups is off. A hidden GUI then opens for external
                        // numbers, and for internal numbers only when InternalCall_ShowBalloon_IN
                        // is set.
                        if (UIController.Instance.LinkedPluginDataManager.GetGUI() != null)
                        {
                            if (UIController.Instance.LinkedPluginDataManager.GetGUI().Visible == false)
                            {
                                bool internalNumber = UIController.Instance.IsInternalNumber(number);
                                if (UIController.Instance.PreventOfferingPopups == false)
                                {
                                    if (!internalNumber)
                                    {
                                        UIController.Instance.LinkedPluginDataManager.GetGUI().Show(null);
                                    }
                                }
                                if ((internalNumber) && (UIController.Instance.PreventOfferingPopups == false) &&
                                    (RegistryController.Instance.InternalCall_ShowBalloon_IN))
                                {
                                    UIController.Instance.LinkedPluginDataManager.GetGUI().Show(null);
                                }
                            }
                        }
                        else
                        {
                            // A missing GUI is only logged; by this point the number has already
                            // been stored and announced.
                            if (Debugger.DebuggingIsActive && methodInfo != null)
                                methodInfo.Error("LinkedPluginDataManager.GetGUI() was null!");
                        }
                    }
                }

                if (Debugger.DebuggingIsActive && methodInfo != null)
                    methodInfo.Information("successfull");
                return;
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && methodInfo != null)
                {
                    methodInfo.Error(exception);
                    var innerException = exception.InnerException;
                    while (innerException != null)
                    {
                        methodInfo.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    methodInfo.LastException = exception;
                }

                // When ThrowOnException is set, the exception leaves the method after logging;
                // otherwise it is swallowed.
                if (Debugger.ThrowOnException)
                    throw exception;

                if (Debugger.DebuggingIsActive && methodInfo != null)
                    methodInfo.Information("ended with errors");
                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && methodInfo != null)
                    methodInfo.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Chooses assignedObject from crmData by count. One record is selected automatically, none
        /// or a null list clears the assignment, and several keep the current assignment only if it
        /// is still among them. crmDataAssignedChangedHandlers fire only in the single-record case.
        /// </summary>
        [MethodName("SetDefaultAssignedCrmData")]
        void SetDefaultAssignedCrmData()
        {
            IDebugger crmDebugger = null;
            if (Debugger.DebuggingIsActive)
            {
                crmDebugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("SetDefaultAssignedCrmData");
            }

            try
            {
                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.Information("The number in the crmData list: " + (crmData != null ? crmData.Count.ToString() : "null"));
                }

                // check, if we just have one call, so its easy an clear in our case...
                if ((crmData != null) && (crmData.Count == 1))
                {
                    if (Debugger.DebuggingIsActive && crmDebugger != null)
                    {
                        crmDebugger.Information("There is just one CrmData item, SelectedCrmData =  the only CrmRecord, name: " + crmData[0].PrimaryValue);
                    }

                    // SetSelectedCrmData runs before the handlers, which receive assignedObject as
                    // it stands after that call.
                    SetSelectedCrmData(crmData[0]);
                    if (crmDataAssignedChangedHandlers != null)
                        crmDataAssignedChangedHandlers(assignedObject);
                }
                else if (crmData == null)
                {
                    // nothing found, so exit
                    assignedObject = null;
                    return;
                }
                else if ((crmData != null) && (crmData.Count == 0))
                {
                    assignedObject = null;
                    return;
                }
                else if ((crmData != null) && (crmData.Count > 1))
                {
                    // If select more than one number, selected data needs to indicate a reselection if it is no longer included in the data set..
                    if (!crmData.Contains(assignedObject))
                        assignedObject = null;
                    return;
                    // if more than one metadata records available, dont select anything automatically, user has to decide!
                }

                // Only the single-record branch reaches this point; the other branches return
                // early without logging success.
                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.Information("successfull");
                }

                return;
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.Error(exception);
                    var innerException = exception.InnerException;
                    while (innerException != null)
                    {
                        crmDebugger.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    crmDebugger.LastException = exception;
                }

                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.Information("ended with errors");
                }

                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && crmDebugger != null)
                {
                    crmDebugger.StopMemberDebugging();
                }
            }
        }

        // Gets the ACX URL for Call and ACX / REG Opportunity for new CTI clients... 
        public string GetACXUrlForCall()
        {
            // sUrlKeys builds up one "key=value&" pair per entry of the ACXAppIDs setting; the
            // placeholders inside the values are filled in afterwards.
            string sUrlKeys = string.Empty;

            string sAppIds = ServerSettingsController.Instance.ReadSetting("ACXAppIDs");
            string sWebUrl = ServerSettingsController.Instance.ReadSetting("ACXUrl");
            // ACXAppIDs is a ';'-separated list of entries shaped like "name=key|value". Each
            // entry needs a part after '|', since both halves are indexed below.
            string[] sAppIDs = sAppIds.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);

            string sGuid = string.Empty;
            string sNewCallUrl = string.Empty;

            foreach (string m in sAppIDs)
            {
                string[] sKeyValue = m.Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries);
                string sAppKey = sKeyValue[0];
                string sGuidKey = sKeyValue[1];

                // Only the text after the first '=' of the left half becomes the query key, so
                // "app=abc|<taskname>" yields "abc=<taskname>&". If there is no '=', IndexOf
                // returns -1 and the whole left half is used.
                sGuid = sAppKey.Substring(sAppKey.IndexOf("=") + 1);

                sUrlKeys += sGuid + "=" + sGuidKey + "&";
            }

            // Both the AddToCrmNumber prefix and the incoming caller number have '+' rewritten as
            // "00" before being joined, and a null caller number adds nothing.
            // ResolvePrefixedNumber must return at least three parts, since parts[0] to parts[2]
            // are read below.
            var mergeInformation = ServerSettingsController.Instance.AddToCrmNumber.Replace("+", "00") + (IncomingCallerNbr ?? string.Empty).Replace("+", "00");
            string[] parts = ResolvePrefixedNumber(mergeInformation);

            // With no assigned record, the metadata name and type-code tokens become empty and the
            // id token becomes Guid.Empty.
            if (assignedObject == null)
            {
                // Each token written with "&" is matched together with the separator after it, so
                // the replacement consumes that '&' too. "<Caller Number>" and "<Call Direction>"
                // are matched without it and keep theirs, and TrimEnd removes only trailing ones.
                sUrlKeys = sUrlKeys.Replace("<taskname>" + "&", parts[0]);
                sUrlKeys = sUrlKeys.Replace("<companyname>" + "&", parts[1]);
                sUrlKeys = sUrlKeys.Replace("<customername>" + "&", parts[2]);
                sUrlKeys = sUrlKeys.Replace("<metadataname>" + "&", string.Empty);
                sUrlKeys = sUrlKeys.Replace("<metadataid>" + "&", Guid.Empty.ToString());
                sUrlKeys = sUrlKeys.Replace("<metadataenttypecode>" + "&", string.Empty);
                sUrlKeys = sUrlKeys.Replace("<Caller Number>", InitialCallerID);
                sUrlKeys = sUrlKeys.Replace("<Call Direction>", direction.ToString());
                sUrlKeys = sUrlKeys.TrimEnd('&');

                // If the configured URL lacks "forward?", that text is appended before the keys;
                // otherwise the keys follow a '&'. A base "X" gives "Xforward?abc=1", while
                // "Xforward?a=b" gives "Xforward?a=b&abc=1".
                if (sWebUrl.IndexOf("forward?") < 0)
                {
                    sNewCallUrl = sWebUrl + "forward?" + sUrlKeys;
                }
                else
                {
                    sNewCallUrl = sWebUrl + "&" + sUrlKeys;
                }

                return sNewCallUrl;
            }
            else
            {
                // The record's type name, Guid and type code fill the metadata tokens. An assigned
                // object of any other type falls through to the empty string returned at the end.
                if (assignedObject is CrmMetaDataObject)
                {

                    sUrlKeys = sUrlKeys.Replace("<taskname>" + "&", parts[0]);
                    sUrlKeys = sUrlKeys.Replace("<companyname>" + "&", parts[1]);
                    sUrlKeys = sUrlKeys.Replace("<customername>" + "&", parts[2]);
                    sUrlKeys = sUrlKeys.Replace("<metadataname>" + "&", ((CrmMetaDataObject)assignedObject).EntityObjectTypeName);
                    sUrlKeys = sUrlKeys.Replace("<metadataid>" + "&",
                        ((CrmMetaDataObject)assignedObject).EntityGuid.ToString());
                    sUrlKeys = sUrlKeys.Replace("<metadataenttypecode>" + "&",
                        ((CrmMetaDataObject)assignedObject).EntityObjectTypeCode.ToString());
                    sUrlKeys = sUrlKeys.Replace("<Caller Number>", InitialCallerID);
                    sUrlKeys = sUrlKeys.Replace("<Call Direction>", direction.ToString());
                    sUrlKeys = sUrlKeys.TrimEnd('&');

                    if (sWebUrl.IndexOf("forward?") < 0)
                    {
                        sNewCallUrl = sWebUrl + "forward?" + sUrlKeys;
                    }
                    else
                    {
                        sNewCallUrl = sWebUrl + "&" + sUrlKeys;
                    }
                    return sNewCallUrl;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the link that opens a created activity. Without KOREurl it builds an entity open
        /// URL for a task; with KOREurl it builds a Start.aspx query on that host instead.
        /// </summary>
        public string GetCreatedActivityUrl(string inGuid)
        {
            if (string.IsNullOrEmpty(UIController.Instance.KOREurl))
            {
                // new Guid throws FormatException when inGuid is not a valid Guid string, and
                // nothing in this method catches it.
                Url openUrl =
                    Url.CreateUrlFromRelativeSource(
                        UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(Guids.TaskEntityID,
                            new Guid(inGuid)), UIController.Instance.ManagedConnection,
                        ServerSettingsController.Instance.ForceIFD);

                var tapiCallInfo = string.Empty;
                try
                {
                    // The call-info lookup goes through reflection, so only a plugin whose type
                    // name matches "TapiManager" and that exposes a public GetTapiCallInfo method
                    // adds anything. Any failure, including a null plugin, lands in the empty
                    // catch and leaves tapiCallInfo empty.
                    ILinePlugin currentPluginManager =
                        UIController.Instance.PluginManager.GetPluginForCallID(UniqueCallIdentifier);
                    if (currentPluginManager.GetType().Name.Like("TapiManager"))
                    {
                        System.Reflection.MethodInfo callInfo = currentPluginManager.GetType()
                            .GetMethod("GetTapiCallInfo", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                        if (callInfo != null)
                        {
                            tapiCallInfo = callInfo.Invoke(currentPluginManager, null) as string;
                            // The called and caller names are appended after a "<LogCallStart />"
                            // marker to the text the plugin returned.
                            tapiCallInfo = tapiCallInfo + "<LogCallStart /> CalledName:" + CalledName + "; CallerName: " + CallerName;
                        }
                    }
                }
                // ReSharper disable once EmptyGeneralCatchClause // Get CallInfo is possible for tapi plugins... if not move on with the call! 
                catch
                {
                }

                // The parameter is added only when there is text, so other plugins produce the
                // open URL without it.
                if (!string.IsNullOrEmpty(tapiCallInfo))
                    openUrl.Parameters.Add("tapiCallInfo", tapiCallInfo);
                var actUrl = openUrl.ToEncodedString();
                string appID = UIController.Instance.AppID;

                // A call-specific CallOutAppID overrides the global AppID, and the result is
                // appended unless it is empty or equal to Guid.Empty.
                if (!string.IsNullOrEmpty(CallOutAppID))
                    appID = CallOutAppID;

                if (!string.IsNullOrEmpty(appID) && appID != Guid.Empty.ToString())
                    actUrl = actUrl + "&AppID=" + appID;
                return actUrl;
            }
            else
            {
                string customActUrl = null;
                customActUrl = UIController.Instance.KOREurl;
                // inGuid and the organisation name are concatenated as given, without URL
                // encoding, so they must not contain characters that need escaping in a query
                // string.
                customActUrl += @"/hostfiles/Start.aspx?step=detail&ObjectType=Activity&ObjectKeyFieldName=Activity&ObjectKeyFieldValue=" + inGuid + @"&id=" + UIController.Instance.KOREorgname;
                customActUrl += @"&UserGuid=" + UIController.Instance.CrmUserObject.ID;


                // Only Contact and Account assignments add a record Guid to the TELDEFEN link;
                // other types add nothing.
                if (assignedObject != null)
                {
                    if (assignedObject.EntityObjectTypeName == "Contact")
                    {
                        customActUrl += "&ContactGuid=" + assignedObject.EntityGuid;
                    }
                    else if (assignedObject.EntityObjectTypeName == "Account")
                    {
                        customActUrl += "&AccountGuid=" + assignedObject.EntityGuid;
                    }
                }


                return customActUrl;
            }
        }
    }
} // end of namespace NorreVio.Classes
