/*
 * Writes call-tracking values onto CRM phone call records through the connection held by the UI
 * controller, checks a freshly read dialer list against the controller's known list to raise
 * added, removed and modified events, and works out the earliest time a call for an activity may
 * be placed. The public methods that touch the CRM, except GetFirstNextPossibleDate, follow one
 * pattern: open member debugging when debugging is active, do the CRM work, log any error with its
 * inner-exception chain, rethrow only when Debugger.ThrowOnException is set, and close debugging
 * in finally. The update methods retrieve the record first, so Update gets an entity that carries
 * its logical name and id. Retrieved attributes that must not be written are removed before
 * Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.WebServiceClient;
using ALVORIA.CrmDataProvider.PerfectCoding;
using System.ServiceModel;
using System.Windows.Media.Animation;
using NorreVio.Controller;
using NorreVio.Classes.ModelPDL;

namespace NorreVio.DAL
{
    /// <devdoc>
    /// Daten Drehscheibe für alle Predictive Dialer Funktionen
    /// </devdoc>
	public partial class PredictiveDialer
	{
		#region public static bool SetNextPossibleCall(Guid id, DateTime nextPossibleCall)
        /// <devdoc>
        ///     Setzen der nextpossible Call value für einen PhoneCall.
        /// </devdoc>
		[MethodName("SetNextPossibleCall")]
		public static bool SetNextPossibleCall(Guid id, DateTime nextPossibleCall)
		{
			
			// debugger is null when debugging is off. Every later use checks both
			// DebuggingIsActive and null, so the method also runs without a debugger.
			var debugger = Debugger.DebuggingIsActive ? Debugger.UserDebugger.StartMemberDebugging("SetNextPossibleCall", null) : null;
            try
            {
                // Only new_nextpossiblecall is retrieved, so the update carries little besides the
                // identity of the record.
                Entity phoneCall = NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve("phonecall", id, new ColumnSet("new_nextpossiblecall"));

                // Fehler wird sonst beim Update geworfen
                if (((Entity)phoneCall).Attributes.ContainsKey("new_nextpossiblecall"))
                    ((Entity)phoneCall).Attributes.Remove("new_nextpossiblecall");    

                // The value is stored in UTC. A Local or Unspecified DateTime is treated as local
                // time, so 14:00 in a UTC+2 zone is written as 12:00Z.
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("New nextpossible Call:" + nextPossibleCall.ToUniversalTime());

                ((Entity)phoneCall).Attributes.Add("new_nextpossiblecall", nextPossibleCall.ToUniversalTime());
                // Update writes the attributes present in the collection, here the new date.
                NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Update(phoneCall);
                
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("Exit method");
                // True only when both retrieve and update succeeded. A swallowed exception leads
                // to the false at the end.
                return true;
            }
            catch (Exception e)
			{
				// Logs the exception, then walks InnerException until null so nested faults are
				// logged too, and keeps the outer exception as LastException.
				if( Debugger.DebuggingIsActive && debugger != null )
				{
					debugger.Error(e);
					for(Exception ex = e.InnerException; ex != null; ex = ex.InnerException){
						debugger.InnerError(ex);
					}
					debugger.LastException = e;
				}
				// With ThrowOnException set the caller receives the exception after logging.
				// Otherwise it is swallowed and control falls through to return false.
				if(Debugger.ThrowOnException)
					throw e;
                else
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("Exit method with error");
			}
			finally
			{
				// Runs on success, on a swallowed error and on a rethrow, so member debugging is
				// always closed once opened.
				if(Debugger.DebuggingIsActive && debugger != null)
					 (debugger).StopMemberDebugging();
			}
            // Reached only when an exception was caught and not rethrown.
            return false;
		}
		#endregion public static bool SetNextPossibleCall(Guid id, DateTime nextPossibleCall)

		#region public static void SetDescription(Guid guid, string text) 
		/// <devdoc>
		///     Speichern des übergebeben Strings als Description des PhoneCalls.
		/// </devdoc>
		[MethodName("SetDescription")]
		public static void SetDescription(Guid guid, string text) 
		{
			// Same debugging and error pattern as SetNextPossibleCall, but with no result, so a
			// swallowed failure shows only in the debugger log.
			var debugger = Debugger.DebuggingIsActive ? Debugger.UserDebugger.StartMemberDebugging("SetDescription", null) : null;
			try 
			{
                // ColumnSet(false) retrieves no attribute columns. The entity serves only as an
                // update target, and adding description to it does not clash with a retrieved key.
                Entity phoneCall = NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve("phonecall", guid, new ColumnSet(false));
                ((Entity)phoneCall).Attributes.Add("description", text);
                // text is passed through unchanged, with no length or null check before the
                // update.
                NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Update(phoneCall);

                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("Exit method");
            }
            catch (Exception e)
			{
				if( Debugger.DebuggingIsActive && debugger != null )
				{
					debugger.Error(e);
					for(Exception ex = e.InnerException; ex != null; ex = ex.InnerException){
						debugger.InnerError(ex);
					}
					debugger.LastException = e;
				}
				if(Debugger.ThrowOnException)
					throw e;
                else
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("Exit method with error");
            }
			finally
			{
				if(Debugger.DebuggingIsActive && debugger != null)
					 (debugger).StopMemberDebugging();
			}
		}
		#endregion public static void SetDescription(Guid guid, string text)

		#region public static void SetPreprocessingTime(Guid guid, int paramValue) 
		/// <devdoc>
		///     Speichern des übergebenen Werts als Vorbearbeitungszeit des PhoneCalls.
		/// </devdoc>
		[MethodName("SetPreprocessingTime")]
		public static void SetPreprocessingTime(Guid guid, int paramValue) 
		{
			// Debugging wrapper as in the other update methods.
			var debugger = Debugger.DebuggingIsActive ? Debugger.UserDebugger.StartMemberDebugging("SetPreprocessingTime", null) : null;
			try 
			{
				// Logs the target id and the value before any CRM call, so a failing call can be
				// matched to its input.
				if( Debugger.DebuggingIsActive && debugger != null )
					 (debugger).Information("GUID: " + guid.ToString() + ", Value: " + paramValue);
				// No columns are retrieved; only new_preprocessingtime is added for the update.
				Entity phoneCall = NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve("phonecall", guid, new ColumnSet(false));

                // A null result is logged as "No Case found!" and nothing is written. The method
                // still finishes normally.
                if (phoneCall != null)
                {
                    ((Entity)phoneCall).Attributes.Add("new_preprocessingtime", paramValue);
                    NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Update(phoneCall);
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("No Case found!");
                }

                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("Exit method");
            }
            catch (Exception e)
			{
				if( Debugger.DebuggingIsActive && debugger != null )
				{
					debugger.Error(e);
					for(Exception ex = e.InnerException; ex != null; ex = ex.InnerException){
						debugger.InnerError(ex);
					}
					debugger.LastException = e;
				}
				if(Debugger.ThrowOnException)
					throw e;
                else
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("Exit method with error");
            }
			finally
			{
				if(Debugger.DebuggingIsActive && debugger != null)
					 (debugger).StopMemberDebugging();
			}
		}
		#endregion public static void SetPreprocessingTime(Guid guid, int paramValue)

		#region public static void SetPostprocessintTime(Guid guid, int paramValue, int durationSeconds) 
		/// <devdoc>
		///     Speichern der Nachbearbeitungszeit und der Dauer des PhoneCalls.
		/// </devdoc>
		[MethodName("SetPostprocessintTime")]
		public static void SetPostprocessintTime(Guid guid, int paramValue, int durationSeconds) 
		{
			// Debugging wrapper as in the other update methods.
			var debugger = Debugger.DebuggingIsActive ? Debugger.UserDebugger.StartMemberDebugging("SetPostprocessintTime", null) : null;
			try 
			{
				if( Debugger.DebuggingIsActive && debugger != null )
					 (debugger).Information("GUID: " + guid + ", Value: " + paramValue);

                // statuscode is loaded to decide whether the call must be reopened before writing.
                // It is removed again before the update.
                Entity phoneCall = NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve("phonecall", guid, new ColumnSet("statuscode"));
                // Both values are added before the status check. They are sent only by the Update
                // that follows any reopen.
                if (phoneCall != null)
                {

                    ((Entity)phoneCall).Attributes.Add("new_postprocessntime", paramValue);
                    ((Entity)phoneCall).Attributes.Add("new_duration", durationSeconds);

                    object outValue = null;

                    // The call is reopened only if statuscode was returned and its value differs
                    // from phonecall_statecode.Open. If the attribute is absent, TryGetValue fails
                    // and the update goes ahead directly.
                    if (((Entity)phoneCall).Attributes.TryGetValue("statuscode", out outValue) &&
                        ((outValue as OptionSetValue).Value != (int)phonecall_statecode.Open))
                    {
                        // Sets both state and status to Open. In Dynamics a closed activity cannot
                        // be updated, so the duration fields are written only after the call is
                        // open again.
                        var setStateReq = new SetStateRequest();
                        setStateReq.EntityMoniker = new EntityReference("phonecall", guid);
                        setStateReq.State = new OptionSetValue((int) phonecall_statecode.Open);
                        setStateReq.Status = new OptionSetValue((int) phonecall_statuscode.Open);
                        // The response is cast but not read. A failing SetState throws to the
                        // outer catch and skips the update.
                        var setStateResp =
                            (SetStateResponse)
                            NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Execute(
                                setStateReq);
                       
                    }
                    ((Entity)phoneCall).Attributes.Remove("statuscode");
                    // A FaultException from Update is swallowed here and never reaches the outer
                    // handler or the log. A reopen done just before it stays in effect.
                    try
                    {
                        // Because statuscode was removed, this writes new_postprocessntime and
                        // new_duration only.
                        NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Update(phoneCall);
                    }
                    catch (FaultException)
                    {
                        // ignoriere Fehler, wenn Anruf gelöscht wurde
                    }
                    
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("No Case found!");
                }

                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("Exit method");
            }
			catch (Exception e)
			{
				if( Debugger.DebuggingIsActive && debugger != null )
				{
					debugger.Error(e);
					for(Exception ex = e.InnerException; ex != null; ex = ex.InnerException){
						debugger.InnerError(ex);
					}
					debugger.LastException = e;
				}
				if(Debugger.ThrowOnException)
					throw e;
                else
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("Exit method with error");
            }
			finally
			{
				if(Debugger.DebuggingIsActive && debugger != null)
					 (debugger).StopMemberDebugging();
			}
		}
		#endregion public static void SetPostprocessintTime(Guid guid, int paramValue, int durationSeconds)

        #region public static void CheckPDL()
        /// <devdoc>
        ///     Überprüfen der PDL.
        /// </devdoc>
        [MethodName("CheckPDL")]
        public static void CheckPDL()
        {
            // Debugging wrapper. On error the log line also carries the message and the stack
            // trace.
            var debugger = Debugger.DebuggingIsActive ? Debugger.UserDebugger.StartMemberDebugging("CheckPDL", null) : null;
            try
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("Read PDL List");
                   
                // The read, the comparison and every event call happen inside pdlLock. Calls that
                // take the same lock run one after another, and event handlers run while it is
                // held.
                lock (pdlLock)
                {

                    // A null list skips all comparison and raises no events.
                    List<PDList> PDList = PredictiveDialer.ReadPredictiveDialerList();
                    // hier muss die PDL abgefragt werden ob sich die Liste geändert hat
                    if (PDList != null)
                    {
                        // Logs both counts, so a growing or shrinking list is visible in the log
                        // before any event fires.
                        if (Debugger.DebuggingIsActive && debugger != null)
                            debugger.Information("New PDL list count: " + PDList.Count + " Known PDL list count: " + NorreVio.Controller.UIController.Instance.KnownPDLList.Count);

                        // checke ob es in der neuen Liste PDLs gibt, welche es nicht gab
                        List<PDList> newPDL = new List<PDList>();
                        // checke ob in der neuen Liste PDLs stehen, welche sich geändert haben
                        List<PDList> updatedPDL = new List<PDList>();

                        // Each fresh list whose id is not a key of KnownPDLList is new. A known id
                        // counts as updated when LastModifiedDate differs, or, with an equal date,
                        // when AllPlannedCalls grew.
                        foreach (var item in PDList)
                        {
                            if (!NorreVio.Controller.UIController.Instance.KnownPDLList.ContainsKey(item.ID))
                                newPDL.Add(item);
                            else
                            {
                                if (item.LastModifiedDate != NorreVio.Controller.UIController.Instance.KnownPDLList[item.ID].LastModifiedDate)
                                {
                                    updatedPDL.Add(item);
                                }
                                else
                                {
                                    // Only growth counts. With 10 known planned calls, a fresh
                                    // count of 12 marks the list updated, while 8 with the same
                                    // date marks nothing.
                                    if (item.AllPlannedCalls > NorreVio.Controller.UIController.Instance.KnownPDLList[item.ID].AllPlannedCalls)
                                        updatedPDL.Add(item);
                                }
                            }


                        }

                        // checke ob in der alten Liste PDLs stehen, welche sich nicht mehr in der neuen Liste stehen
                        List<PDList> deletePDL = new List<PDList>();
                        // Removal check is a nested scan: each known key is searched for in the
                        // fresh list.
                        bool foundOldPDL = false;
                        // CheckPDL reads KnownPDLList but does not change it, so the same
                        // differences are reported again on the next run unless the dictionary
                        // changes between calls.
                        foreach (var item in NorreVio.Controller.UIController.Instance.KnownPDLList.Keys)
                        {
                            // Reset for each key, so one match does not carry over to the next
                            // key.
                            foundOldPDL = false;
                            foreach (var oldItem in PDList)
                            {
                                if (item == oldItem.ID)
                                {
                                    foundOldPDL = true;
                                    break;
                                }
                            }
                            // deletePDL holds the known entries, not fresh ones, because a removed
                            // list has no fresh counterpart.
                            if (!foundOldPDL)
                                deletePDL.Add(NorreVio.Controller.UIController.Instance.KnownPDLList[item]);
                        }

                        // call events
                        if (newPDL.Count > 0)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information("New PDLs found: " + newPDL.Count);
                                debugger.Information("Feuere PDLAdded Event" + NorreVio.Controller.UIController.Instance.KnownPDLList.Count);
                            }
                            // Events fire in a fixed order: added, then removed, then modified.
                            // Each fires only when its list is non-empty and a handler is
                            // attached.
                            if (addedHandler != null)
                                addedHandler(new EventArgs(), newPDL);
                        }

                        if (deletePDL.Count > 0)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information("Nonexisting PDLs found: " + deletePDL.Count);
                            }
                            if (pdlRemovedHandler != null)
                                pdlRemovedHandler(new EventArgs(), deletePDL);
                        }
                        if (updatedPDL.Count > 0)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                                debugger.Information("Ich habe updates gefunden: " + updatedPDL.Count);
                            if (pdlModifiedHandler != null)
                                pdlModifiedHandler(new EventArgs(), updatedPDL);
                        }
                    }
                    else
                    {
                        // With a null list KnownPDLList stays as it was and nothing is raised.
                        if (Debugger.DebuggingIsActive && debugger != null)
                            debugger.Information("PDL list ist null");
                    }
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("Exit method");
            }
            catch (Exception e)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error("Fehler bei Überprüfung der PDL Liste! Fehler: " + e.Message + " Stack: " + e.StackTrace, e);
                    for (Exception ex = e.InnerException; ex != null; ex = ex.InnerException)
                    {
                        debugger.InnerError(ex);
                    }
                    debugger.LastException = e;
                }
                if (Debugger.ThrowOnException)
                    throw e;
                else
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("Exit method with error");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                    (debugger).StopMemberDebugging();
            }
}
        #endregion public static void CheckPDL()

        #region private static T GetAttributeValue<T>(Entity from, string name)
        /// <devdoc>
        ///     Holt ein Attribut aus der Entity.
        /// </devdoc>
        private static T GetAttributeValue<T>(Entity from, string name)
		{
				// default(T) is the fallback: null for reference types, 0 for int,
				// DateTime.MinValue for DateTime.
				return GetAttributeOrFallback<T>(from, name, default(T));
		}
		#endregion private static T GetAttributeValue<T>(Entity from, string name)

		#region private static T GetAttributeOrFallback<T>(Entity from, string name, T defaultValue)
		/// <devdoc>
		///     Holt ein Attribut aus der Entity, falls nicht vorhanden, dann gibt es den Default Wert zurück.
		/// </devdoc>
		private static T GetAttributeOrFallback<T>(Entity from, string name, T defaultValue)
		{
			try
			{
				// The key check uses the lower-cased name, while the lookup below uses the name as
				// given.
				if (from.Attributes.Contains(name.ToLower()))
				{
					object objOut = null;
					from.Attributes.TryGetValue(name, out objOut);
					// A value of a linked entity comes wrapped in an AliasedValue.
					if (objOut is AliasedValue)
						objOut = ((AliasedValue)objOut).Value;

					// A value of another type yields the fallback. Asking for int on an
					// OptionSetValue attribute returns defaultValue, not the option number.
					if (objOut is T)
						return (T)objOut;
					else
						return defaultValue;
				}
			}
			catch
			{
				// Any exception yields the fallback. A null from or a null name throws at the key
				// check and returns defaultValue.
				return defaultValue;
			}
			// Reached when the attribute is not in the collection.
			return defaultValue;
		}
		#endregion

		#region public static DateTime GetFirstNextPossibleDate(Guid activityID)
		/// <devdoc>
		///  	Finde den frühesten NextPossibleCall bei der aktuelle Aktivität oder minimum wert
		/// </devdoc>
		public static DateTime GetFirstNextPossibleDate(Guid activityID)
		{
			// MinValue stays the result when no record gives a usable date.
			DateTime dtReturn = DateTime.MinValue;
			List<DateTime> listDt = new List<DateTime>();

			#region get the first possible date
			// Matches the phone call with the given activityid whose statuscode equals the open
			// status configured in the registry. activityid is the primary key of phonecall, so at
			// most one row matches.
			QueryExpression q = new QueryExpression("phonecall");
			q.ColumnSet = new ColumnSet(new string[] { "subject", "statecode", "new_nextpossiblecall" });
			q.Distinct = true;
			q.Criteria.AddCondition("activityid", ConditionOperator.Equal, activityID);
			ConditionExpression con = new ConditionExpression("statuscode", ConditionOperator.Equal, new OptionSetValue(RegistryController.Instance.MyPhoneCallStatus_Open).Value);
			q.Criteria.AddCondition(con);

			// The OR group accepts a statecode equal to either id resolved for "Completed" or
			// "Abgeschlossen", or a null statecode. It is ANDed with the conditions above.
			FilterExpression filter = new FilterExpression(LogicalOperator.Or);

			// GetIdForState returns text that int.Parse converts. A non-numeric result throws
			// FormatException, which this method does not catch.
			var phonecall_statecode_Completed = GetIdForState("Completed");
			var phonecall_statecode_Completed2 = GetIdForState("Abgeschlossen");
			var completedStatus = new OptionSetValue(int.Parse(phonecall_statecode_Completed));
			var completedStatus2 = new OptionSetValue(int.Parse(phonecall_statecode_Completed2));

			ConditionExpression conditionEmpty = new ConditionExpression("statecode", ConditionOperator.Equal, completedStatus.Value);
			ConditionExpression conditionNull = new ConditionExpression("statecode", ConditionOperator.Null);
			ConditionExpression conditionWrong = new ConditionExpression("statecode", ConditionOperator.Equal, completedStatus2.Value);

			filter.Conditions.Add(conditionEmpty);
			filter.Conditions.Add(conditionNull);
            filter.Conditions.Add(conditionWrong);

            q.Criteria.AddFilter(filter);

			// Only the first page of up to 5000 rows is read. No further pages are requested.
			q.PageInfo = new PagingInfo();
			q.PageInfo.Count = 5000;
			q.PageInfo.PageNumber = 1;

			var phonecalls = NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(q);

			var fetch = new QueryExpressionToFetchXmlRequest() { Query = q };
			var debug = ((QueryExpressionToFetchXmlResponse)NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Execute(fetch)).FetchXml;
			#endregion

			#region Vorbereitung
			// A null result gives MinValue.
			if (phonecalls == null || phonecalls.Entities == null)
				return DateTime.MinValue;

			// With no matching call the registry flag decides: IgnoreNextPossibleDatePDL gives the
			// current time, meaning call now. Otherwise MinValue is returned.
			if (phonecalls != null && phonecalls.Entities?.Count == 0) {
                if (RegistryController.Instance.IgnoreNextPossibleDatePDL)
                    return DateTime.Now;
                else
				    return DateTime.MinValue;
            }
            #endregion

            #region pro Aktivität mehrere Anrufe
            // Any open call or any working call without a stored date returns at once. Only
            // working calls with a stored date collect into listDt.
            foreach (var phonecall in phonecalls.Entities)
            {
                #region prüfe mit welchem Status Anruf aktuell vorliegt
                // Null rows are skipped.
                if (phonecall == null)
                    continue;

                // A row without statecode returns today's midnight. Today already has Local kind,
                // so ToLocalTime leaves it unchanged.
                if (!phonecall.Attributes.ContainsKey("statecode"))
                    return DateTime.Today.ToLocalTime();

                // A statecode key holding null returns the current time.
                object stateCodeAttribute = phonecall.Attributes["statecode"];

                if (stateCodeAttribute == null)
                    // aktuelle Zeit, falls kein Status vorhanden
                    return DateTime.Now;

                // A statecode that is not an OptionSetValue skips the row.
                Microsoft.Xrm.Sdk.OptionSetValue stateCode = stateCodeAttribute as OptionSetValue;

                if (stateCode == null)
                    // Anruf ohne Statuswert überspringen
                    continue;
                #endregion

                int detail_phonecall_statecode = stateCode.Value;
				// The numeric state is turned into a name by GetStateForId and lower-cased, so
				// only "open" and "working" change the result.
				string des = GetStateForId(detail_phonecall_statecode.ToString()).ToLower();

				// Offener Status: Anruf ist sofort möglich
				if (des.Equals("open"))
				{
					// Now already has Local kind, so the returned value is the current local time.
					dtReturn = DateTime.Now;
					dtReturn = dtReturn.ToLocalTime();
					return dtReturn;
				}

				// Arbeitsstatus: in diesem Fall NextPossibleCall vom Case holen, falls vorhanden, ansonsten sofort
				else if (des.Equals("working"))
				{
					object storedValue = null;
					// A stored date is read as UTC and converted. 10:00Z in a UTC+1 zone becomes
					// 11:00. If the cast fails, including on null, the empty catch keeps the
					// current time.
					if (phonecall.Attributes.TryGetValue("new_nextpossiblecall", out storedValue))
					{
						DateTime dt = DateTime.Now;
						try
						{
							DateTime test = (DateTime)storedValue;
							dt = test.ToLocalTime();
						}
						catch
						{
						}
						// Collected dates are compared only after the loop, so the earliest
						// working date wins over later rows.
						DateTime toAdd = dt;
						listDt.Add(toAdd);
					}
					else
					{
						// A working call with no stored date ends the search at once with the
						// current local time.
						DateTime dt = DateTime.Now;
						dtReturn = dt.ToLocalTime();
						return dtReturn;
					}
				}

				// Anderewerte: Wird nach meiner Logik ignoriert. Es sind neue Status definiert, die nicht von uns gesetzt werden.
				else
				{
					// Any other state name is skipped, so such rows leave the result unchanged.
					continue;
				}
			}
			#endregion

			#region niedrigsten Wert ausgeben (min NextPossibleDate)
			// Returns the earliest collected date. For 09:30 and 08:15 the result is 08:15.
			if (listDt.Count > 0)
			{
				return listDt.Min();
			}
			else
			{
				// No date was collected, so dtReturn is still MinValue.
				return dtReturn;
			}
			#endregion
		}
		#endregion
		
	}
}
