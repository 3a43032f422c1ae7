/*
 * Reads CRM records for a call's number and hands them to the UI. ReadCRMInfo uses the call
 * direction, the form of the number and registry settings to choose a path: load a preselected
 * outgoing record, start a background search, match a number that reads "Anonym" through
 * FindPersonalNumberMatches, or do nothing. Each path that loads data fills crmData, fires
 * crmDataReadCallback(false), runs SetDefaultAssignedCrmData and sets CrmInfoRead, then calls
 * ReadAndAssigneCrmDataComplete. That method either opens the data in the browser or fires
 * dataReadCallback. IdentifyConfParticipant resolves a number to contacts through FetchXML, and
 * SaveCallToCrm hands the item to CallRecordSaver on a background task.
 */
using GalaSoft.MvvmLight.Threading;
using ALVORIA.CrmDataProvider.PerfectCoding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using NorreVio.Controller;
using NorreVio.DAL;
using NorreVio.ViewModel;

namespace NorreVio.Classes
{
    public partial class CTICallItem : IDisposable
    {
        /// <summary>
        /// This Method is used to handover the Callback event from the PDL to this Classes. 
        /// </summary>
        public virtual void ReadAndAssigneCrmDataComplete()
        {
            // The trace message is written only in DebugMode, so it does not depend on the
            // Debugger member-debugging session used elsewhere in this class.
            if (UIController.Instance.DebugMode)
            {
                UIController.Instance.DebugMsg("Start ReadAndAssigneCrmDataComplete");
            }
            // When ReactOnLift is false, the data is shown at once in the browser. When it is
            // true, no browser is opened here, and the registered dataReadCallback is left to
            // react instead.
            if (UIController.Instance.ReactOnLift == false)
            {
                try
                {
                    // A call without a called number falls back to the controller's CallOutNumber
                    // before the browser is opened. The IsNullOrWhiteSpace test already covers the
                    // IsNullOrEmpty case.
                    if (string.IsNullOrEmpty(calledNumber) || string.IsNullOrWhiteSpace(calledNumber))
                        calledNumber = UIController.Instance.CallOutNumber;
                    OpenCrmDataInBrowser("Address Book");
                }
                catch (Exception ex)
                {
                    // Failures are not rethrown; they are wrapped with a fixed message and shown
                    // through the main view model. The caller therefore continues normally even if
                    // the browser could not be opened.
                    Exception createCallItemException = new Exception("Problem while reading and assigning the CRM Data.", ex);
                    ViewModelLocator.MainStatic.ShowException(createCallItemException);
                }
            }
            else
            {
                // With no callback registered, this branch does nothing at all.
                if (dataReadCallback != null)
                {
                    dataReadCallback("Popup from manual search");
                }
            }
        }

        /// <summary>
        /// Looks the number up in the search fields of every entity the search settings mark for
        /// calls (records whose number ends with it), assigns the hits and completes like the other
        /// branches of ReadCRMInfo.
        /// </summary>
        private void readAndAssigneCrmDataComplete(string number)
        {
            // CrmInfoReading is raised at the start and cleared only after a successful run. If a
            // query throws, the flag stays true and CrmInfoRead stays false, so later ReadCRMInfo
            // calls take its "being read" branch.
            CrmInfoReading = true;
            List<BaseMetaDataObject> hits = new List<BaseMetaDataObject>();
            // Only settings that are valid, flagged SearchOnCall and have a SearchFields list take
            // part. Hits from all such entities are collected into one list in the order of the
            // settings list.
            foreach (EntitySearchSetting setting in EntitySearch.Instance.EntitySearchSettingsList.Where(es => es.IsValid && es.SearchOnCall && es.SearchFields != null))
            {
                // ColumnSet(false) asks for no attribute values, so each returned entity carries
                // little more than its type and id.
                var query = new Microsoft.Xrm.Sdk.Query.QueryExpression(setting.CrmEntityType) { ColumnSet = new Microsoft.Xrm.Sdk.Query.ColumnSet(false) };
                // The OR filter matches a record if any one of its search fields fits the pattern.
                var numberFilter = new Microsoft.Xrm.Sdk.Query.FilterExpression(Microsoft.Xrm.Sdk.Query.LogicalOperator.Or);
                foreach (string field in setting.SearchFields)
                    numberFilter.AddCondition(field, Microsoft.Xrm.Sdk.Query.ConditionOperator.Like, "%" + number);
                query.Criteria.AddFilter(numberFilter);
                foreach (Microsoft.Xrm.Sdk.Entity entity in UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(query).Entities)
                    hits.Add(new CrmMetaDataObject(entity));
            }
            // The collected hits replace any earlier crmData, even when the list is empty.
            crmData = hits;
            if (crmDataReadCallback != null)
                crmDataReadCallback(false);
            SetDefaultAssignedCrmData();
            CrmInfoRead = true;
            CrmInfoReading = false;
            // The flags are settled before this call, so the completion step already sees
            // CrmInfoRead true and CrmInfoReading false.
            ReadAndAssigneCrmDataComplete();
        }

        /// <summary>
        /// Identifies a conference participant by the given number.
        /// </summary>
        [MethodName("IdentifyConfParticipant")]
        public List<CrmMetaDataObject> IdentifyConfParticipant(string number)
        {
            List<CrmMetaDataObject> tmpList = null;
            List<CrmMetaDataObject> result = null;
            IDebugger debugger = null;
            // Every debugger call below is guarded twice, so nothing is logged when debugging is
            // off or no debugger session could be started.
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging("IdentifyConfParticipant", null, UIController.Instance.UseLazyDebugger);
            if (Debugger.DebuggingIsActive && debugger != null)
                debugger.Information($"Anrufer ist Konferenzteilnehmer: {number}");
            string info = string.Empty;

            try
            {
                tmpList = new List<CrmMetaDataObject>();
                // Work happens on a copy, so the original number is kept both for the
                // internal-number test and for the Tag of every hit.
                string resolvedNumber = number;

                // The internal test uses the number as passed in, before any prefix is removed.
                bool isInternalNumber = UIController.Instance.IsInternalNumber(number);
                string removeLeadingByResolving = UIController.Instance.RemoveLeadingByResolving;
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information($"RemoveLeadingByResolve: {removeLeadingByResolving}");
                // This strips the configured prefix only at the very start. For example, prefix
                // "0" turns "0301234" into "301234", while "1230" is left unchanged. The IndexOf
                // test is always 0 once StartsWith has matched.
                if (!string.IsNullOrEmpty(removeLeadingByResolving))
                {
                    if (resolvedNumber.StartsWith(removeLeadingByResolving))
                    {
                        int index = resolvedNumber.IndexOf(removeLeadingByResolving);
                        if (index == 0)
                        {
                            resolvedNumber = resolvedNumber.Substring(index + removeLeadingByResolving.Length);
                        }
                    }
                }

                try
                {
                    // For internal numbers, a disabled lookup for the current direction returns
                    // null before any query. Callers must therefore handle null as well as an
                    // empty list.
                    if (isInternalNumber)
                    {
                        if (direction == PluginDataManager.CallDirection.Incoming && !RegistryController.Instance.InternalCall_NumberLookup_IN)
                            return null;

                        if (direction == PluginDataManager.CallDirection.Outgoing && !RegistryController.Instance.InternalCall_NumberLookup_OUT)
                            return null;
                    }
                    EntitySearchSetting entitySearchSetting;
                    Microsoft.Xrm.Sdk.Entity entity;

                    // Escaping keeps quotes, ampersands and angle brackets in the number from
                    // breaking the XML attribute they are placed into.
                    string escapedNumber = System.Security.SecurityElement.Escape(resolvedNumber);
                    // The query finds up to 10 contacts that have an inner-linked ccm_company_role
                    // whose ccm_mk_branch has ccm_name equal to the number. Only contactid from
                    // the contact is used afterwards.
                    var builder = "<fetch top='10'>" +
                       "<entity name='contact'>" +
                           "<attribute name='fullname'/>" +
                           "<attribute name='contactid'/>" +
                           "<link-entity name='ccm_company_role' from='ccm_contactid' to='contactid' alias='bm' link-type='inner'>" +
                           "<attribute name='ccm_name'/>" +
                           "<attribute name='ccm_company_roleid'/>" +
                           "<link-entity name='ccm_mk_branch' from='ccm_mk_branchid' to='ccm_branchid' alias='ag' link-type='inner'>" +
                           "<attribute name='ccm_name'/>" +
                           "<attribute name='ccm_mk_branchid' />" +
                           "<filter type='and'>" +
                           "<condition attribute='ccm_name' operator='eq' value='" + escapedNumber + "' />" +
                           "</filter>" +
                           "</link-entity>" +
                           "</link-entity>" +
                       "</entity>" +
                   "</fetch>";

                    // Fetch returns the result as an XML string; an empty string means no response
                    // to parse.
                    var results = UIController.Instance.ManagedConnection.CrmCommunicator.Fetch(builder, false, null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("FetchXml: " + builder);
                        debugger.Information("Result: " + results);
                    }
                    // A null return here, like the internal-number returns, means no result list
                    // was built at all.
                    if (string.IsNullOrEmpty(results))
                        return null;
                    // The projection runs lazily inside the loop. A contact without a contactid
                    // element throws here, outside the per-hit try, which ends the loop; the inner
                    // catch then logs it. Hits gathered so far are still returned, unsorted.
                    foreach (var item in System.Xml.Linq.XDocument.Parse(results).Descendants("contact").Select(a => new
                    {
                        id = a.Element("contactid").Value,
                        entityname = "contact.not_relevant"
                    }))
                    {
                        if (item != null)
                        {
                            // A value that is not a valid Guid also throws outside the per-hit
                            // try, so it stops the remaining hits rather than skipping just this
                            // one.
                            Guid guid = new Guid(item.id);

                            // A contact that appears more than once, for example through several
                            // roles or branches, is added only once.
                            if (tmpList.Where(a => a.EntityGuid == guid).Count() > 0)
                                continue;

                            try
                            {
                                // All hits share the fixed entityname, so they all resolve to the
                                // same setting. A missing setting throws into the per-hit catch,
                                // which logs the error and skips the hit.
                                entitySearchSetting = EntitySearch.Instance.EntitySearchSettingsList.Where(es => es.CrmEntityType == item.entityname)
                                        .FirstOrDefault();

                                if (entitySearchSetting != null)
                                {
                                    // A setting that is not marked for calls drops the hit
                                    // silently, without an error.
                                    if (!entitySearchSetting.SearchOnCall)
                                        continue;

                                    if (entitySearchSetting.ResultFields != null)
                                    {
                                        List<string> resultFields = entitySearchSetting.ResultFields.ToList();
                                        bool hasState = false;

                                        // The state filter applies only when ActiveStatesToSearch
                                        // holds exactly one entry that is not -1. For example, { 0
                                        // } filters on state 0, while { -1 } or { 0, 1 } turn the
                                        // filter off.
                                        if (entitySearchSetting.ActiveStatesToSearch != null && entitySearchSetting.ActiveStatesToSearch.ToList() != null && entitySearchSetting.ActiveStatesToSearch.ToList().Count == 1 && entitySearchSetting.ActiveStatesToSearch[0] != -1)
                                        {
                                            hasState = true;
                                            resultFields.Add("statecode");
                                        }
                                        else
                                        {
                                            hasState = false;
                                        }
                                        string.Join(",", resultFields.ToArray());
                                        entity = null;
                                        // A failed read is swallowed and leaves entity null, so
                                        // the state test below cannot match.
                                        try
                                        {
                                            entity = EntityHelper.GetEntity(guid, item.entityname, resultFields.ToArray());
                                        }
                                        catch (Exception)
                                        {
                                            entity = null;
                                            // ignore
                                        }

                                        // With the state filter on, a hit is kept only when the
                                        // read entity has a statecode listed in
                                        // ActiveStatesToSearch. Otherwise it falls through and is
                                        // dropped, because hasState is true.
                                        if (hasState && entity != null && entity.Contains("statecode"))
                                        {
                                            Microsoft.Xrm.Sdk.OptionSetValue os = entity.GetAttributeValue<Microsoft.Xrm.Sdk.OptionSetValue>("statecode");
                                            if (entitySearchSetting.ActiveStatesToSearch.Contains(os.Value))
                                            {
                                                var stateResult = new CrmMetaDataObject(entity);
                                                stateResult.Tag = number;
                                                tmpList.Add(stateResult);
                                                continue;
                                            }
                                        }

                                        // Without a state filter, every hit is kept whatever its
                                        // state. Tag records the number as originally passed in.
                                        if (!hasState)
                                        {
                                            var stateResult = new CrmMetaDataObject(entity);
                                            stateResult.Tag = number;
                                            tmpList.Add(stateResult);
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("No result fields found.");
                                    }
                                }
                                else
                                {
                                    throw new Exception("No EntitySearchSetting present.");
                                }
                            }
                            catch (Exception ex)
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                    debugger.Error("Beim Verarbeiten eines Treffers ist ein Fehler aufgetreten. " + ex.Message, ex);
                            }
                        }
                    }

                    // order result by name
                    if (tmpList != null && tmpList.Count > 1)
                    {
                        // The second OrderBy replaces the first rather than refining it, so the
                        // final order is by EntityGuid alone; ThenBy would be needed to keep
                        // PrimaryValue as a secondary key. The cap of 50 applies only after
                        // sorting.
                        tmpList = tmpList.OrderBy(a => a.PrimaryValue).OrderBy(a => a.EntityGuid).ToList();
                        if (tmpList.Count > 50)
                            tmpList = tmpList.Take(50).ToList();
                    }
                }
                catch (Exception ex)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Error("Beim Identifizieren des Konferenzteilnehmers ist ein Fehler aufgetreten. " + ex.Message, ex);
                }
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(delegate { }));
                // result is the list even when the inner catch fired, so a partial or empty list
                // can be returned here.
                result = tmpList;
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    if (result != null)
                        info = "Gefunden: " + result.Count + " Treffer";
                    else
                        info = "Keine Treffer";
                }
            }
            catch (Exception ex)
            {
                // The whole chain of inner exceptions is logged, outermost first, and the
                // outermost is kept as LastException.
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    Exception inEx = ex.InnerException;
                    while (inEx != null)
                    {
                        debugger.InnerError(inEx);
                        inEx = inEx.InnerException;
                    }
                    debugger.LastException = ex;
                }
                // With ThrowOnException set, the error propagates to the caller. Otherwise the
                // method returns null, and the finally block still closes the debugging session.
                if (Debugger.ThrowOnException)
                    throw ex;
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    if (result != null)
                        info = "Fehler nach dem Lesen der Treffer";
                    else
                        info = "Fehler beim Lesen der Treffer";
                }
                // info is set to tell apart failures that happened after result was assigned from
                // those that happened before.
                return null;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging(info);
                }
            }
            // Possible results are: null when skipped or on error; an empty list when nothing
            // matched or every hit was filtered out; otherwise the kept hits, each Tagged with the
            // original number.
            return result;
        }

        /// <summary>
        /// Reads the CRM Info for the current Call.
        /// </summary>
        [MethodName("ReadCRMInfo")]
        public void ReadCRMInfo()
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive == true)
                debugger = Debugger.UserDebugger.StartMemberDebugging("ReadCRMInfo", null);
            try
            {
                // Returning inside the try still runs the finally block, so the debugging session
                // started above is always stopped.
                if (UIController.Instance.IsAttachedToPDL || IsParallel) return;

                // _TerminateCardPopup stays true while a number search is still due. Each branch
                // that settles the call without a search clears it.
                bool _TerminateCardPopup = true;

                // A read runs only once per call: history items, calls already read and calls with
                // a read in progress all go to the logging branch at the end.
                if (!IsCallFromHistory && !CrmInfoRead && !CrmInfoReading)
                {
                    string resolvedNumber = null;

                    // Outgoing calls resolve the called number. Any other direction reaches the
                    // incoming test below, which leaves resolvedNumber null unless the direction
                    // is Incoming and a caller number exists.
                    if (direction == PluginDataManager.CallDirection.Outgoing)
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                            debugger.Information("calledNumber:" + calledNumber);

                        resolvedNumber = PreprocessNumberForReadCrm(CalledNumber);

                        // A record type and id stored on the controller mean the user chose the
                        // record before dialling. That record is loaded directly instead of
                        // searching by number.
                        if (!string.IsNullOrEmpty(UIController.Instance.CallOutTmpType) && !string.IsNullOrEmpty(UIController.Instance.CallOutTmpName))
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                                debugger.Information("Datensatz des ausgehenden Anrufs wird gelesen");

                            crmData = new List<BaseMetaDataObject>();
                            string callOutType = UIController.Instance.CallOutTmpType;
                            // The stored name is parsed as a Guid and the record is read with all
                            // columns. A malformed id throws into the outer catch, where the
                            // stored type and name are not cleared.
                            CrmMetaDataObject callOutRecord = new CrmMetaDataObject(UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(callOutType, new Guid(UIController.Instance.CallOutTmpName), new Microsoft.Xrm.Sdk.Query.ColumnSet(true)));
                            crmData.Add(callOutRecord);
                            if (crmDataReadCallback != null)
                                crmDataReadCallback(false);
                            SetDefaultAssignedCrmData();

                            if (Debugger.DebuggingIsActive && debugger != null)
                                debugger.Information("Start ReadAndAssigneCrmDataComplete");

                            // The flags are set before ReadAndAssigneCrmDataComplete, matching the
                            // order used by the search path.
                            CrmInfoRead = true;
                            CrmInfoReading = false;
                            ReadAndAssigneCrmDataComplete();
                            // The stored record is cleared after use, so the next outgoing call
                            // does not load it again.
                            UIController.Instance.CallOutTmpType = null;
                            UIController.Instance.CallOutTmpName = null;

                            if (Debugger.DebuggingIsActive && debugger != null)
                                debugger.Information("End ReadAndAssigneCrmDataComplete");

                            // Clearing the flag skips all number handling below for this call.
                            _TerminateCardPopup = false;
                        }
                    }
                    else
                    {
                        // A caller number containing "Anonym" is kept as it is, so the check
                        // further down can route it to FindPersonalNumberMatches.
                        if (CallDirection == PluginDataManager.CallDirection.Incoming && !String.IsNullOrEmpty(CallerNumber))
                        {
                            if (!CallerNumber.Contains("Anonym"))
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                    debugger.Information("CallerNumber:" + CallerNumber);
                                // A number whose length is exactly MinimumNumberLength is used
                                // without preprocessing. Any other length goes through
                                // PreprocessNumberForReadCrm.
                                if (callerNumber.Length != RegistryController.Instance.MinimumNumberLength)
                                {
                                    resolvedNumber = PreprocessNumberForReadCrm(CallerNumber);
                                }
                                else
                                {
                                    resolvedNumber = CallerNumber;
                                }
                            }
                            else
                            {
                                resolvedNumber = CallerNumber;
                            }
                        }
                    }

                    // This block is skipped only when the preselected outgoing record was loaded.
                    if (_TerminateCardPopup)
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                            debugger.Information("resolvedNumber:" + resolvedNumber);

                        // The "ANONYM" test is on the whole string in any case. For example,
                        // "Anonym" goes to the FindPersonalNumberMatches branch, while "Anonymous"
                        // continues here.
                        if (!string.IsNullOrWhiteSpace(resolvedNumber) && resolvedNumber.Length > 0 && resolvedNumber.ToUpper() != "ANONYM")
                        {
                            // Spaces are removed before the address, length and internal checks,
                            // so "030 1234" is measured and searched as "0301234".
                            resolvedNumber = resolvedNumber.Replace(" ", string.Empty);
                            // Values containing '@' are handled as SIP-style addresses. Their
                            // domain decides whether they count as internal, and the length rule
                            // is not applied to them.
                            if (resolvedNumber.Contains('@'))
                            {
                                if (resolvedNumber.StartsWith("sip:"))
                                    resolvedNumber = resolvedNumber.Substring(4);
                                string domain = resolvedNumber.Substring(resolvedNumber.IndexOf('@') + 1);
                                // Domains are compared with InternalDomainsList ignoring case. An
                                // internal domain blocks the search only when the registry
                                // disables internal lookup for the call's direction.
                                if (RegistryController.Instance.InternalDomainsList.Count(d => string.Equals(d, domain, StringComparison.OrdinalIgnoreCase)) > 0)
                                {
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                        debugger.Information(domain + " ist eine interne Domain");
                                    if (CallDirection == PluginDataManager.CallDirection.Incoming && !RegistryController.Instance.InternalCall_NumberLookup_IN)
                                    {
                                        if (Debugger.DebuggingIsActive && debugger != null)
                                            debugger.Information("Eingehende interne Anrufe werden nicht gesucht");
                                        _TerminateCardPopup = false;
                                    }
                                    if (CallDirection == PluginDataManager.CallDirection.Outgoing && !RegistryController.Instance.InternalCall_NumberLookup_OUT)
                                    {
                                        if (Debugger.DebuggingIsActive && debugger != null)
                                            debugger.Information("Ausgehende interne Anrufe werden nicht gesucht");
                                        _TerminateCardPopup = false;
                                    }
                                }
                            }
                            else if (resolvedNumber.Length < RegistryController.Instance.MinimumNumberLength || UIController.Instance.IsInternalNumber(resolvedNumber))
                            {
                                // Numbers shorter than MinimumNumberLength, or those the
                                // controller reports as internal, are not searched when internal
                                // lookup is off for their direction.
                                if (CallDirection == PluginDataManager.CallDirection.Incoming && !RegistryController.Instance.InternalCall_NumberLookup_IN)
                                {
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                        debugger.Information("Eingehende interne Anrufe werden nicht gesucht");
                                    _TerminateCardPopup = false;
                                    // For incoming calls with CanCreateDemandeEIS, a number inside
                                    // the except range is searched even though internal lookup is
                                    // disabled.
                                    if (UIController.Instance.CanCreateDemandeEIS && direction == PluginDataManager.CallDirection.Incoming && IsInExceptRangeNumber(resolvedNumber))
                                    {
                                        _TerminateCardPopup = true;
                                    }
                                }
                                if (CallDirection == PluginDataManager.CallDirection.Outgoing && !RegistryController.Instance.InternalCall_NumberLookup_OUT)
                                {
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                        debugger.Information("Ausgehende interne Anrufe werden nicht gesucht");
                                    _TerminateCardPopup = false;
                                }
                            }

                            if (_TerminateCardPopup)
                            {
                                // Short or internal numbers mark the call as internal; outside the
                                // except-range case, disabled internal lookup ends the method here
                                // without starting a search.
                                if (resolvedNumber.Length < RegistryController.Instance.MinimumNumberLength || UIController.Instance.IsInternalNumber(resolvedNumber))
                                {
                                    // In the CanCreateDemandeEIS incoming case, the call is marked
                                    // internal and the search goes ahead without the registry
                                    // checks below.
                                    isInternalCall = true;
                                    if (UIController.Instance.CanCreateDemandeEIS && direction == PluginDataManager.CallDirection.Incoming)
                                    {
                                        if (IsInExceptRangeNumber(resolvedNumber))
                                            isInternalCall = true;
                                    }
                                    else
                                    {
                                        if (CallDirection == PluginDataManager.CallDirection.Incoming && !RegistryController.Instance.InternalCall_NumberLookup_IN)
                                            return;
                                        if (CallDirection == PluginDataManager.CallDirection.Outgoing && !RegistryController.Instance.InternalCall_NumberLookup_OUT)
                                            return;
                                        IsInternalCall = true;
                                    }
                                }
                                else
                                {
                                    // Numbers at least MinimumNumberLength long that are not
                                    // internal mark the call as external.
                                    IsInternalCall = false;
                                }

                                if (Debugger.DebuggingIsActive && debugger != null)
                                    debugger.Information("Start ReadAndAssigneCrmDataComplete");

                                // The configured prefix is stripped only after the length and
                                // internal tests, so those tests see the full number. For example,
                                // prefix "0" searches "0301234567" as "301234567".
                                string removeLeadingByResolving = UIController.Instance.RemoveLeadingByResolving;
                                if (!string.IsNullOrEmpty(removeLeadingByResolving))
                                {
                                    if (resolvedNumber.StartsWith(removeLeadingByResolving))
                                    {
                                        int index = resolvedNumber.IndexOf(removeLeadingByResolving);
                                        if (index == 0)
                                        {
                                            resolvedNumber = resolvedNumber.Substring(index + removeLeadingByResolving.Length);
                                        }
                                    }
                                }

                                // The search runs on a thread-pool thread, and ReadCRMInfo returns
                                // without waiting for it. CrmInfoReading is raised by the worker
                                // itself, so the guard at the top sees it only once the worker has
                                // started.
                                ThreadPool.QueueUserWorkItem(delegate
                                {
                                    if (UIController.Instance.DebugMode)
                                    {
                                        UIController.Instance.DebugMsg("Start readAndAssigneCrmDataComplete");
                                    }

                                    try
                                    {
                                        // Exceptions from the search are discarded here. After a
                                        // failure, no callback fires and
                                        // ReadAndAssigneCrmDataComplete is not called for this
                                        // call.
                                        readAndAssigneCrmDataComplete(resolvedNumber);
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    if (Debugger.DebuggingIsActive && debugger != null)
                                        debugger.Information("End ReadAndAssigneCrmDataComplete");
                                });

                                if (Debugger.DebuggingIsActive && debugger != null)
                                    debugger.Information("Suche wurde gestartet");
                            }
                            else
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                    debugger.Information("Keine Suche nach der Nummer");
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(resolvedNumber) && !CrmInfoRead)
                        {
                            // This branch is reached only when the resolved number reads "ANONYM"
                            // in any case. crmData is filled in place through the ref parameter.
                            crmData = new List<BaseMetaDataObject>();
                            FindPersonalNumberMatches(ref crmData, resolvedNumber);
                            if (crmDataReadCallback != null)
                                crmDataReadCallback(false);
                            SetDefaultAssignedCrmData();

                            if (Debugger.DebuggingIsActive && debugger != null)
                                debugger.Information("Start ReadAndAssigneCrmDataComplete");

                            CrmInfoRead = true;
                            ReadAndAssigneCrmDataComplete();

                            if (Debugger.DebuggingIsActive && debugger != null)
                                debugger.Information("End ReadAndAssigneCrmDataComplete");
                        }
                    }
                }
                else
                {
                    // This only explains why no read took place; the DebugMode check limits the
                    // in-progress message to debug sessions.
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        if (callFromHistory == true)
                            debugger.Information("Call from history");
                        if (CrmInfoRead == true)
                            debugger.Information("CrmInfo has already been read");
                        if (UIController.Instance.DebugMode && CrmInfoReading == true)
                            debugger.Information("CrmInfo is being read");
                    }
                }

                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("End ReadCRMInfo");
            }
            catch (Exception e)
            {
                // Errors are logged with their inner chain and not rethrown, so ReadCRMInfo never
                // fails toward its caller.
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error("Ein Fehler ist beim Lesen der CRM-Informationen aufgetreten.", e);
                    Exception inEx = e.InnerException;
                    while (inEx != null)
                    {
                        debugger.InnerError(inEx);
                        inEx = inEx.InnerException;
                    }
                    debugger.LastException = e;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("End ReadCRMInfo");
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
        /// Adds a filter for identifying callers with possibly long formatted numbers to the query.
        /// </summary>
        /// <param name="number">The number which is resolved.</param>
        /// <param name="cQ">The QueryExpression which is filled with the query data.</param>
        /// <param name="searchLength">The number of single character wildcards appended to the number.</param>
        /// <param name="wildcard">A value indicating if wildcards are appended to the number.</param>
        private static void BuildNumberFilter(string number, Microsoft.Xrm.Sdk.Query.QueryExpression cQ, int searchLength, bool wildcard)
        {
            // A number starting with "+" or with the registry ExitCode gets a single condition on
            // the criteria. Any other number gets the same condition nested inside an OR filter.
            string exCode = RegistryController.Instance.ExitCode;
            string suffix = string.Empty;

            // Each "_" is a single-character LIKE wildcard. For example, searchLength 3 with
            // wildcard gives "___", so "%301234___" matches values ending in 301234 followed by
            // exactly three characters.
            if (wildcard)
            {
                for (int i = 0; i < searchLength; i++)
                {
                    suffix += "_";
                }
            }

            // ExitCode is passed directly to StartsWith, which throws on null.
            if (number.StartsWith("+") || number.StartsWith(exCode))
            {
                cQ.Criteria.AddCondition("ccm_KernrufnummerFavorit", Microsoft.Xrm.Sdk.Query.ConditionOperator.Like, "%" + number + suffix);
            }
            else
            {
                // Each nested filter holds one condition, so it matches the same records as the
                // direct condition. Both are added to cQ.Criteria and combine with whatever
                // conditions it already holds under its operator.
                Microsoft.Xrm.Sdk.Query.FilterExpression first = new Microsoft.Xrm.Sdk.Query.FilterExpression(Microsoft.Xrm.Sdk.Query.LogicalOperator.And);
                Microsoft.Xrm.Sdk.Query.FilterExpression second = new Microsoft.Xrm.Sdk.Query.FilterExpression(Microsoft.Xrm.Sdk.Query.LogicalOperator.Or);

                first.AddCondition("ccm_KernrufnummerFavorit", Microsoft.Xrm.Sdk.Query.ConditionOperator.Like, "%" + number + suffix);

                second.AddFilter(first);
                cQ.Criteria.AddFilter(second);
            }
        }

        /// <summary>
        /// Removes the visualization link.
        /// </summary>
        public void RemoveVisualizationLink()
        {
            // This only drops the reference; the object it pointed to is not otherwise touched.
            visualization = null;
        }

        /// <summary>
        /// For Late Binding
        /// </summary>
        public void ResetCallerNumber()
        {
            // The field is set to an empty string rather than null.
            callerNumber = string.Empty;
        }
        /// <summary>
        /// For Late Binding
        /// </summary>
        public void DoWork(string workerID)
        {
        }

        /// <summary>
        /// Saves the CallItem to the Crm.
        /// </summary>
        [MethodName("SaveCallToCrm")]
        public void SaveCallToCrm()
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging("SaveCallToCrm", null);
            // The log line shows "neu erstellt" in place of an activity value when no
            // assignedObject is set yet.
            if (Debugger.DebuggingIsActive && debugger != null)
                debugger.Information(string.Concat(callerNumber, " localdialednumber: ", calledNumber, " Direction: ", direction, " duration: ", Duration, " activity id: ", assignedObject == null ? "neu erstellt" : assignedObject.PrimaryValue));
            try
            {
                if (assignedObject == null)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("PopupMetaData was null, activity should be created");
                }

                // The item is passed as the task state and saved on a separate task, so this
                // method returns before the save ends. Exceptions from SaveCall end up on the task
                // and are not seen by the catch below.
                var asyncCall = new Task((cti) => new CallRecordSaver().SaveCall((CTICallItem)cti), this);
                asyncCall.Start();

                if (assignedObject == null)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("PopupMetaData was null, activity should be created");
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("End SaveCallToCrm");
            }
            catch (Exception ex)
            {
                // This catch only covers logging and starting the task; errors are logged with
                // their inner chain and not rethrown.
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error("Beim Sichern des Telefonats in den CRM ist ein Fehler aufgetreten.", ex);
                    Exception inEx = ex.InnerException;
                    while (inEx != null)
                    {
                        debugger.InnerError(inEx);
                        inEx = inEx.InnerException;
                    }
                    debugger.LastException = ex;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("End SaveCallToCrm");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }
    }
}
