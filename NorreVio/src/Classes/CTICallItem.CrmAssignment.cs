/*
 * Links a call item to CRM records and decides, per call, whether the client should act on it.
 * SetCRMInfoOnce loads a caller record named by the call-out values on UIController.Instance,
 * stores it in crmData and runs the completion steps in a fixed order. SetSelectedCrmData replaces
 * the assigned record, can start a background load of related records, and saves again when the
 * call is already saved. The two CheckIfOKtoProceed overloads gate further work: one allows each
 * entity GUID through once, the other checks number, direction, registry flags and the contents of
 * crmData, using static suffix matchers over exceptional number lists. Small internal setters
 * maintain the resolved and known number lists that those gates read, plus call metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xrm.Sdk;
using NorreVio.Helper;
using ALVORIA.PluginInterfaces;
using ALVORIA.CrmDataProvider;

namespace NorreVio.Classes
{
    /// <summary>
    /// this class aggregates the needed infomations
    /// </summary>
    public partial class CTICallItem : IDisposable
    {
        #region Methoden (7)

        #region MethodeMitRegion (5)

        /// <summary>
        /// Reads the caller record once from the call-out values and makes it this call's CRM data.
        /// The load runs only while assignedObject and crmData are both null and the call-out type,
        /// name and number are all non-empty; otherwise the method only logs. crmReadSuppressed is
        /// set to true on entry and is not reset here.
        /// </summary>
        [ALVORIA.CrmDataProvider.BrimeZa.MethodName("SetCRMInfoOnce")]
        public void SetCRMInfoOnce()
        {
            // The debugger exists only when debugging is active. Every log call below checks both
            // flags, so with debugging off userDebugger stays null and nothing is logged.
            ALVORIA.CrmDataProvider.BrimeZa.IDebugger userDebugger = null;
            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive)
                userDebugger = ALVORIA.CrmDataProvider.BrimeZa.Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging(XSettings.A);

            try
            {
                #region lockContext
                    crmReadSuppressed = true;

                    if (assignedObject == null && crmData == null)
                    {
                        if (!string.IsNullOrEmpty(NorreVio.Controller.UIController.Instance.CallOutType) && !string.IsNullOrEmpty(NorreVio.Controller.UIController.Instance.CallOutName) && !string.IsNullOrEmpty(NorreVio.Controller.UIController.Instance.CallOutNumber))
                        {
                            // crmData is created before the caller lookup. If that lookup fails or
                            // returns null, the list stays empty but non-null, so any later call
                            // skips the load and takes the logging-only branch.
                            crmData = new List<BaseMetaDataObject>();

                            string cType = NorreVio.Controller.UIController.Instance.CallOutType;

                            // CallOutName is parsed as a GUID, and all columns are requested. A
                            // value that is not a GUID throws here and is handled by the outer
                            // catch.
                            var crmCallerEntity = NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(cType, new Guid(NorreVio.Controller.UIController.Instance.CallOutName), new Microsoft.Xrm.Sdk.Query.ColumnSet(true));
                            // A missing caller record logs and returns before any completion step
                            // runs, so CrmInfoRead and the callback are left untouched.
                            if (crmCallerEntity == null)
                            {
                                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                                    userDebugger.Error(XSettings.B + NorreVio.Controller.UIController.Instance.CallOutName + XSettings.C);

                                return;
                            }

                            // Resolves the regarding record. Any failure in this block is
                            // swallowed so the caller record is still stored, and RegardingRecord
                            // keeps its earlier value. Failures include a missing or malformed
                            // CallOutOriginalName, a failed retrieve, or a dossier attribute that
                            // is not an EntityReference. CallOutAppID is copied before the
                            // retrieve, so it is set even when the rest fails.
                            try
                            {
                                string aType = NorreVio.Controller.UIController.Instance.CallOutOriginalType;
                                string id = NorreVio.Controller.UIController.Instance.CallOutOriginalName;

                                CallOutAppID = NorreVio.Controller.UIController.Instance.CallOutAppID;

                                var originalEntity = NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(aType, new Guid(id), new Microsoft.Xrm.Sdk.Query.ColumnSet(true));
                                if (originalEntity != null)
                                {
                                    // With IsBelsarioAndAssociateCustomization set, only a
                                    // "new_serviceappel" carrying a "new_dossierid" value yields a
                                    // regarding record: the dossier it references. Any other type
                                    // leaves RegardingRecord unchanged. Without the flag, the
                                    // original record itself is used.
                                    if (NorreVio.Controller.UIController.Instance.IsBelsarioAndAssociateCustomization)
                                    {
                                        if (aType == "new_serviceappel" && originalEntity.Attributes.ContainsKey("new_dossierid"))
                                        {
                                            object dossierValue = null;
                                            originalEntity.Attributes.TryGetValue("new_dossierid", out dossierValue);
                                            if (dossierValue != null)
                                            {
                                                var dossierReference = (EntityReference)dossierValue;
                                                if (dossierReference != null)
                                                {
                                                    // ColumnSet(false) fetches no attribute columns,
                                                    // only the record's identity, which is all the
                                                    // CrmMetaDataObject is built from here.
                                                    var dossierEntity = NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(dossierReference.LogicalName, dossierReference.Id, new Microsoft.Xrm.Sdk.Query.ColumnSet(false));
                                                    if (dossierEntity != null)
                                                    {
                                                        RegardingRecord = new CrmMetaDataObject(dossierEntity);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        RegardingRecord = new CrmMetaDataObject(originalEntity);
                                    }
                                }
                            }
                            catch { }


                            // On this path crmData ends up holding exactly one entry, the caller
                            // record.
                            CrmMetaDataObject c = new CrmMetaDataObject(crmCallerEntity);

                            this.crmData.Add(c);

                            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                                userDebugger.Information(XSettings.D + c.PrimaryValue + XSettings.E);

                            // Order matters here. The read callback is told with false, a default
                            // assignment is made, the flags mark reading as done, and the call-out
                            // number is recorded as known for AlreadyResolvedOnce. Only then does
                            // ReadAndAssigneCrmDataComplete run.
                            if (crmDataReadCallback != null)
                                crmDataReadCallback(false);

                            SetDefaultAssignedCrmData();

                            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                                userDebugger.Information(XSettings.F);


                            CrmInfoRead = true;

                            CrmInfoReading = false;
                            // RegisterKnownNumber ignores the number when callFromHistory is set.
                            RegisterKnownNumber(NorreVio.Controller.UIController.Instance.CallOutNumber);

                            ReadAndAssigneCrmDataComplete();


                            // Only the temporary call-out fields are cleared; CallOutType,
                            // CallOutName and CallOutNumber keep their values.
                            NorreVio.Controller.UIController.Instance.CallOutTmpType = NorreVio.Controller.UIController.Instance.CallOutTmpName = NorreVio.Controller.UIController.Instance.CallOutTmpNumber = null;


                            return;
                        }
                    }
                    else
                    {
                        if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                            userDebugger.Information(XSettings.G);
                    }



                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                        userDebugger.Information(XSettings.H);
                #endregion
            }
            catch (Exception ex)
            {
                // Logs the exception, walks each nested InnerException and keeps the exception as
                // LastException. With ThrowOnException set it is rethrown; otherwise the method
                // ends quietly and the caller gets no sign of failure. The other debugged methods
                // here share this handling unless noted.
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                {
                    userDebugger.Error(ex);
                    for (Exception inExc = ex.InnerException; inExc != null; inExc = inExc.InnerException)
                        userDebugger.InnerError(inExc);

                    userDebugger.LastException = ex;
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ThrowOnException)
                    throw ex;
                else
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                        userDebugger.Information(XSettings.I);
                }
            }
            finally
            {
                // Closes the debugging scope on every exit, including the early returns inside the
                // try.
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.StopMemberDebugging();
            }
        }



        /// <summary>
        /// Makes item the assigned CRM object for this call and runs the follow-up steps. Nothing
        /// happens unless item differs from the current assignedObject, so selecting the same
        /// object again neither reloads related records nor saves again.
        /// </summary>
        [ALVORIA.CrmDataProvider.BrimeZa.MethodName("SetSelectedCrmData")]
        public void SetSelectedCrmData(BaseMetaDataObject item)
        {
            ALVORIA.CrmDataProvider.BrimeZa.IDebugger userDebugger = null;
            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive)
                userDebugger = ALVORIA.CrmDataProvider.BrimeZa.Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging(XSettings.J);

            try
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                {
                    userDebugger.Information(XSettings.K + (item == null ? XSettings.L : item.PrimaryValue));
                    userDebugger.Information(XSettings.M + (assignedObject == null ? XSettings.L : assignedObject.PrimaryValue));
                }

                if (assignedObject != item)
                {
                    #region lockContext
                    assignedObject = item;

                    // Related records load only while the call is still offering, and only for
                    // "new_dossier" and "new_serviceappel" objects. The load runs on a task-pool
                    // thread through a CallDataPair holding this call item and the selected
                    // object, so this method returns without waiting for it.
                    if (NorreVio.Controller.UIController.Instance.ShowRelatedActivities)
                    {
                        if (assignedObject != null && activeState == ALVORIA.PluginInterfaces.TAPI3LibComponents.CALL_STATE.Offering)
                        {
                            // A null item clears the assignment and loads no related
                            // activities.
                            if (assignedObject.EntityObjectTypeName == "new_dossier")
                            {
                                Task.Factory.StartNew(new CallDataPair { CallItem = this, MetaData = assignedObject }.LoadRelatedRecords);
                            }
                            else if (assignedObject.EntityObjectTypeName == "new_serviceappel")
                            {
                                Task.Factory.StartNew(new CallDataPair { CallItem = this, MetaData = assignedObject }.LoadRelatedRecords);
                            }
                        }
                    }

                    if (item != null)
                        assignedObject.IsDirectNumber_bmdo = item.IsDirectNumber_bmdo;

                    // Only a call already in the Connected state is marked here as having had a
                    // connection.
                    if (ActiveCallState == ALVORIA.PluginInterfaces.TAPI3LibComponents.CALL_STATE.Connected)
                        SetHadConnection(true);

                    AssignedCrmDataObjectComplete();

                    // SaveCallToCrm runs only for a call already marked IsSaved; otherwise the new
                    // assignment is not written here.
                    if(IsSaved)
                    {
                        SaveCallToCrm();
                    }

                    #endregion
                }

                

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information(XSettings.H);
            }
            catch (Exception ex)
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                {
                    userDebugger.Error(ex);
                    for (Exception inExc = ex.InnerException; inExc != null; inExc = inExc.InnerException)
                        userDebugger.InnerError(inExc);

                    userDebugger.LastException = ex;
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ThrowOnException)
                    throw ex;
                else
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                        userDebugger.Information(XSettings.I);
                }
            }
            finally
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.StopMemberDebugging();
            }
        }

        #endregion
        #region StaticWorkingMethods (2)

        /// <summary>
        /// Returns true when at least one list entry ends with cleanedSearchString, so a partial
        /// number can hit a longer stored form. Example: entries "0145678901" and "0299" with
        /// search "5678901" give true through the first entry. An empty search string matches any
        /// non-empty list, because every string ends with the empty string. An empty list gives
        /// false.
        /// </summary>
        static bool MatchesAnyEntry(string cleanedSearchString, string[] exceptionalNumberList)
        {
            if (exceptionalNumberList.ToList().Any(exceptionalNumber => exceptionalNumber.EndsWith(cleanedSearchString)))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Tests whether comparenumber equals item or, when item contains the XSettings.N
        /// separator, lies inside the range it describes. A range needs exactly two non-empty parts
        /// that parse as Int32, and both bounds count: parts 100 and 199 accept "100", "150" and
        /// "199" but not "200". Any other part count, a parse failure, or a non-integer
        /// comparenumber gives false.
        /// </summary>
        private static bool MatchesNumberOrRange(string item, string comparenumber)
        {
            if (string.IsNullOrEmpty(item))
                return false;

            bool result = false;

            if (item.Contains(XSettings.N))
            {
                // These starting bounds are replaced by the parsed values before any comparison is
                // made.
                int rangeStart = -2147483640;
                int rangeEnd = 2147483640;
                try
                {
                    string[] rangeNumber = item.Split(new[] { XSettings.N }, StringSplitOptions.RemoveEmptyEntries);
                    if (rangeNumber != null && rangeNumber.Length == 2)
                    {
                        rangeStart = Int32.Parse(rangeNumber[0]);
                        rangeEnd = Int32.Parse(rangeNumber[1]);
                        int compareValue = Int32.Parse(comparenumber);
                        if (compareValue >= rangeStart && compareValue <= rangeEnd)
                        {
                            result = true;
                            goto FExiting;
                        }
                        else
                        {
                            result = false;
                            goto FExiting;
                        }
                    }
                }
                catch
                {
                    result = false;
                    goto FExiting;
                }

                // Both range outcomes, a part count other than two, and parse errors all arrive
                // here with result already set.
                FExiting:;
            }
            else
            {
                // Without a separator the two strings are compared ignoring letter case.
                // comparenumber must be non-null on this path, since ToUpper is called on it
                // outside any try.
                if (item.ToUpper() == comparenumber.ToUpper())
                {
                    return true;
                }

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Reports whether a number matches, by suffix, an entry of the server setting
        /// ExceptionalInternalRange. Every failure inside, including a null setting, is caught and
        /// reported as false, so a broken setting counts as no match. This method uses the shared
        /// UserDebugger, honouring UseLazyDebugger, rather than a new plugin debugger.
        /// </summary>
        [ALVORIA.CrmDataProvider.BrimeZa.MethodName("IsInExceptRangeNumber")]
        private static bool IsInExceptRangeNumber(string cIntExtNumber)
        {
            ALVORIA.CrmDataProvider.BrimeZa.IDebugger userDebugger = null;
            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive)
                userDebugger = ALVORIA.CrmDataProvider.BrimeZa.Debugger.UserDebugger.StartMemberDebugging(XSettings.O, null, NorreVio.Controller.UIController.Instance.UseLazyDebugger);

            try
            {
                bool isInExceptionRange = false;
                try
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                        userDebugger.Information(XSettings.P + cIntExtNumber + XSettings.Q + NorreVio.Controller.ServerSettingsController.Instance.ExceptionalInternalRange);

                    isInExceptionRange = MatchesExceptionalRanges(cIntExtNumber, NorreVio.Controller.ServerSettingsController.Instance.ExceptionalInternalRange);

                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                        userDebugger.Information(XSettings.R + isInExceptionRange.ToString());
                }
                catch
                {
                    isInExceptionRange = false;
                }

                return isInExceptionRange;
            }
            catch (Exception ex)
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                {
                    userDebugger.Error(ex);
                    for (Exception inExc = ex.InnerException; inExc != null; inExc = inExc.InnerException)
                        userDebugger.InnerError(inExc);

                    userDebugger.LastException = ex;
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ThrowOnException)
                    throw ex;
                else
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                        userDebugger.Information(XSettings.I);
                }

                // Reached only when ThrowOnException is off; the failure counts as no match.
                return false;
            }
            finally
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Deletes every occurrence of XSettings.AN from the list, splits it on ';' and drops empty
        /// pieces, then checks each piece with MatchesAnyEntry. Example: "5551234;;5559876" with
        /// search "9876" yields two entries and matches the second, provided the removed text does
        /// not occur in them. A null list throws here.
        /// </summary>
        private static bool MatchesExceptionalRanges(string cleanedSearchString, string exceptionalNumbersList)
        {
            char[] csplit = { ';' };
            exceptionalNumbersList = exceptionalNumbersList.Replace(XSettings.AN, string.Empty);
            string[] NumberListSplit = exceptionalNumbersList.Split(csplit, StringSplitOptions.RemoveEmptyEntries);
            bool result = MatchesAnyEntry(cleanedSearchString, NumberListSplit);

            return result;
        }


        #endregion StaticWorkingMethods
        #region NichtInterface-Methoden (7)

        #region methodeohne (7)

        /// <summary>
        /// Lets each CRM object pass once per call item. The first check for an EntityGuid records
        /// it in processedEntityGuids and returns true; every later check for the same GUID returns
        /// false. A null object returns true, and so does any exception, which this overload never
        /// rethrows. Example: checking record G twice gives true, then false.
        /// </summary>
        [ALVORIA.CrmDataProvider.BrimeZa.MethodName("CheckIfOKtoProceed")]
        private bool CheckIfOKtoProceed(BaseMetaDataObject appObject)
        {
            ALVORIA.CrmDataProvider.BrimeZa.IDebugger userDebugger = null;
            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive)
                userDebugger = ALVORIA.CrmDataProvider.BrimeZa.Debugger.UserDebugger.StartMemberDebugging(XSettings.T, null, NorreVio.Controller.UIController.Instance.UseLazyDebugger);

            bool projectAppointstedElseCreateNew = true;

            try
            {
                if (appObject != null)
                {
                    if (!processedEntityGuids.Contains(appObject.EntityGuid))
                    {
                        processedEntityGuids.Add(appObject.EntityGuid);
                        projectAppointstedElseCreateNew = true;
                    }
                    else
                    {
                        projectAppointstedElseCreateNew = false;
                    }
                }
                else
                {
                    projectAppointstedElseCreateNew = true;
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information(XSettings.AP + projectAppointstedElseCreateNew.ToString());

                return projectAppointstedElseCreateNew;
            }
            catch (Exception ex)
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                {
                    userDebugger.Error(ex);
                    for (Exception inExc = ex.InnerException; inExc != null; inExc = inExc.InnerException)
                        userDebugger.InnerError(inExc);

                    userDebugger.LastException = ex;
                }

                return true;
            }
            finally
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Decides whether this call should lead to CRM action, applying gates in a fixed order;
        /// the first gate that applies sets the result. The search number is the caller number for
        /// incoming calls and the called number otherwise. It is assigned before the try, so the
        /// out value is always set.
        /// </summary>
        [ALVORIA.CrmDataProvider.BrimeZa.MethodName("CheckIfOKtoProceed")]
        private bool CheckIfOKtoProceed(out string cleanedSearchString)
        {
            ALVORIA.CrmDataProvider.BrimeZa.IDebugger userDebugger = null;
            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive)
                userDebugger = ALVORIA.CrmDataProvider.BrimeZa.Debugger.UserDebugger.StartMemberDebugging(XSettings.T);

            string tmpLogging = string.Empty;
            bool result = false;

            if (direction == PluginDataManager.CallDirection.Incoming)
                cleanedSearchString = CallerNumber;
            else
                cleanedSearchString = CalledNumber;

            try
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information(XSettings.V + cleanedSearchString + XSettings.W + direction + XSettings.X + (crmData == null ? XSettings.Y : crmData.Count.ToString()) + XSettings.Z + (assignedObject == null ? XSettings.L : assignedObject.PrimaryValue));

                // Returns false for an empty number, for a number already marked resolved, and for
                // a call without HadConnection while ReactOnLift is on.
                if (string.IsNullOrEmpty(cleanedSearchString))
                {
                    result = false;
                    goto FExiting;
                }

                if (IsNumberResolved(cleanedSearchString))
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                        userDebugger.Information(XSettings.A0);

                    result = false;
                    goto FExiting;
                }

                if (NorreVio.Controller.RegistryController.Instance.ReactOnLift && !HadConnection)
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                        userDebugger.Information(XSettings.A1);

                    result = false;
                    goto FExiting;
                }


                // Numbers shorter than MinimumNumberLength (e.g. "123" when it is 4) and internal
                // numbers are handled first. An incoming one found in the exceptional range
                // returns true at once when CanCreateDemandeEIS is on, skipping every later gate.
                // Otherwise the InternalCall_OpenIE_IN or InternalCall_OpenIE_OUT flag for the
                // direction must be set, or the result is false.
                if (cleanedSearchString.Length < NorreVio.Controller.RegistryController.Instance.MinimumNumberLength || NorreVio.Controller.UIController.Instance.IsInternalNumber(cleanedSearchString))
                {
                    if (NorreVio.Controller.UIController.Instance.CanCreateDemandeEIS && (CallDirection == PluginDataManager.CallDirection.Incoming && IsInExceptRangeNumber(cleanedSearchString)))
                    {
                        result = true;
                        goto FExiting;
                    }


                    if (CallDirection == PluginDataManager.CallDirection.Incoming && !NorreVio.Controller.RegistryController.Instance.InternalCall_OpenIE_IN)
                    {
                        result = false;
                        goto FExiting;
                    }

                    if (CallDirection == PluginDataManager.CallDirection.Outgoing && !NorreVio.Controller.RegistryController.Instance.InternalCall_OpenIE_OUT)
                    {
                        result = false;
                        goto FExiting;
                    }
                }


                if (cleanedSearchString.Contains('@'))
                {
                    string cDomainCompare = string.Empty;
                    try
                    {
                        cDomainCompare = cleanedSearchString.Substring(cleanedSearchString.IndexOf('@') + 1);
                    }
                    catch { }

                    if (NorreVio.Controller.RegistryController.Instance.InternalDomainsList.Count(ss => ss == cDomainCompare) > 0)
                    {
                        if (CallDirection == PluginDataManager.CallDirection.Incoming && !NorreVio.Controller.RegistryController.Instance.InternalCall_OpenIE_IN)
                        {
                            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                                userDebugger.Information(XSettings.AD);

                            result = false;
                            goto FExiting;
                        }

                        if (CallDirection == PluginDataManager.CallDirection.Outgoing && !NorreVio.Controller.RegistryController.Instance.InternalCall_OpenIE_OUT)
                        {
                            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                                userDebugger.Information(XSettings.AD);

                            result = false;
                            goto FExiting;
                        }
                    }
                }

                // With no CRM match, an incoming call goes on only if IC_open_new_acc or
                // OpenActivityUnrecognized is set. An outgoing call goes on only if a record is
                // already assigned.
                if (crmData == null || crmData.Count == 0)
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                        userDebugger.Information(XSettings.AE);

                    if (CallDirection == PluginDataManager.CallDirection.Incoming)
                    {
                        if (!NorreVio.Controller.UIController.Instance.IC_open_new_acc && !NorreVio.Controller.UIController.Instance.OpenActivityUnrecognized)
                        {
                            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                                userDebugger.Information(XSettings.AD);

                            result = false;
                            goto FExiting;
                        }
                    }
                    else if (CallDirection == PluginDataManager.CallDirection.Outgoing && assignedObject == null)
                    {
                        if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                            userDebugger.Information(XSettings.AD);

                        result = false;
                        goto FExiting;
                    }
                }




                // Several matches with none assigned and no ParentRecord are ambiguous, so the
                // gate stops the call here.
                if (crmData != null && crmData.Count > 1 && assignedObject == null && ParentRecord==null)
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                        userDebugger.Information(XSettings.AD);

                    result = false;
                    goto FExiting;
                }

                // tmpLogging is filled only on this path and in the catch. A gate that jumps to
                // FExiting therefore ends the debug scope with an empty summary.
                result = true;

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                    tmpLogging = XSettings.U + result.ToString();

                FExiting:;
            }
            catch (Exception ex)
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                {
                    userDebugger.Error(ex);
                    for (Exception inExc = ex.InnerException; inExc != null; inExc = inExc.InnerException)
                        userDebugger.InnerError(inExc);

                    userDebugger.LastException = ex;
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ThrowOnException)
                    throw ex;
                else
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                        tmpLogging = XSettings.AF;
                }

                // A failure in any gate yields true when it is not rethrown, so errors do not
                // block the call.
                result = true;
            }
            finally
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.StopMemberDebugging(tmpLogging);
            }

            return result;
        }


        /// <summary>
        /// Creates a record through ControllerHelper.CreateNewDemandeEISEntity for the call's
        /// remote number, then opens it in the browser at positionDirection. The remote number is
        /// the called number for outgoing calls and the caller number otherwise. The name passed is
        /// that number, or the assigned object's PrimaryValue when one exists. The time passed is
        /// local DateTime.Now.
        /// </summary>
        [ALVORIA.CrmDataProvider.BrimeZa.MethodName("CreateDemandRecord")]
        private void CreateDemandRecord(NorreVio.Controller.RegistryController.PositionDirection positionDirection)
        {
            ALVORIA.CrmDataProvider.BrimeZa.IDebugger userDebugger = null;
            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive)
                userDebugger = ALVORIA.CrmDataProvider.BrimeZa.Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging(XSettings.AG);

            try
            {
                string cNumber = direction == PluginDataManager.CallDirection.Outgoing ? calledNumber : callerNumber;


                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information(XSettings.AH + cNumber);

                string callerName = cNumber;
                if (assignedObject != null)
                    callerName = assignedObject.PrimaryValue;


                Guid entityId = ControllerHelper.CreateNewDemandeEISEntity(DateTime.Now, cNumber, callerName, null, assignedObject);
                // An empty GUID from the create call ends the method without opening anything.
                if (entityId == Guid.Empty)
                {
                    return;
                }

                ControllerHelper.OpenUrlInInternetExplorer(CrmHelper.GetCrmEntityUrl(XSettings.AI, entityId), positionDirection, true);

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information(XSettings.H);
            }
            catch (Exception ex)
            {
                // Unlike the other debugged methods, failures here are only logged. Nothing is
                // rethrown even with ThrowOnException set, and inner exceptions are not walked.
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                {
                    userDebugger.Error(ex);
                }
            }
            finally
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.StopMemberDebugging();
            }
        }

        #endregion methodeohne (7)

        #endregion NichtInterface-Methoden (7)
        #region MethodenZurBruteForce (7)

        /// <summary>
        /// Checks for exact, case-sensitive membership in resolvedNumbers. "0612345678" and
        /// "+33612345678" count as different numbers here, unlike in the suffix matching of
        /// AlreadyResolvedOnce.
        /// </summary>
        internal bool IsNumberResolved(string number)
        {
            if (this.resolvedNumbers.Contains(number))
                return true;
            return false;
        }

        /// <summary>
        /// Reports whether phoneNumber matches a number in knownNumbers, where either may end with
        /// the other. Known "612345678" and phone "0612345678" match because the phone ends with
        /// the known number. Known "0612345678" and phone "345678" match the other way round. A
        /// null or empty phone counts as found, a null or empty list as not found, and null entries
        /// are skipped.
        /// </summary>
        [ALVORIA.CrmDataProvider.BrimeZa.MethodName("AlreadyResolvedOnce")]
        internal bool AlreadyResolvedOnce(string phoneNumber)
        {
            ALVORIA.CrmDataProvider.BrimeZa.IDebugger userDebugger = null;
            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive)
                userDebugger = ALVORIA.CrmDataProvider.BrimeZa.Debugger.UserDebugger.StartMemberDebugging(XSettings.AJ);

            string tmpLogging = string.Empty;
            bool result = false;



            try
            {
                #region context
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                        userDebugger.Information(XSettings.AK + phoneNumber);

                    bool alreadyFound = false;

                    // Errors during the scan are swallowed, and the value reached so far stands. A
                    // failure part-way therefore reports not found unless a match was already hit.
                    try
                    {
                        if (string.IsNullOrEmpty(phoneNumber))
                            alreadyFound = true;
                        else if (knownNumbers == null || knownNumbers.Count == 0)
                        {
                            alreadyFound = false;
                        }
                        else
                        {

                            foreach (string alreadyResolvedConnectedNumber in knownNumbers)
                            {
                                if (alreadyResolvedConnectedNumber != null)
                                {
                                    if (alreadyResolvedConnectedNumber.EndsWith(phoneNumber) || phoneNumber.EndsWith(alreadyResolvedConnectedNumber))
                                    {
                                        if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                                            userDebugger.Information(XSettings.AO + phoneNumber + XSettings.AL + alreadyResolvedConnectedNumber);

                                        alreadyFound = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch { }



                    result = alreadyFound;

                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                        tmpLogging = XSettings.U + result.ToString();
                #endregion
            }
            catch (Exception ex)
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                {
                    userDebugger.Error(ex);
                    for (Exception inExc = ex.InnerException; inExc != null; inExc = inExc.InnerException)
                        userDebugger.InnerError(inExc);

                    userDebugger.LastException = ex;
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                    tmpLogging = XSettings.AM;

                result = false;
            }
            finally
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.StopMemberDebugging(tmpLogging);
            }

            return result;
        }

        /// <summary>
        /// Adds phoneNumber to resolvedNumbers at most once. From then on, IsNumberResolved makes
        /// CheckIfOKtoProceed return false for that exact number.
        /// </summary>
        internal void MarkNumberResolved(string phoneNumber)
        {
            if (!this.resolvedNumbers.Contains(phoneNumber))
                this.resolvedNumbers.Add(phoneNumber);
        }

        /// <summary>
        /// Numbers are added without a duplicate check. Nothing is added when callFromHistory is
        /// set or the number is empty, which keeps the empty string, a suffix of every number, out
        /// of the list.
        /// </summary>
        internal void RegisterKnownNumber(string number)
        {
            if(!callFromHistory && !string.IsNullOrEmpty(number))
                this.knownNumbers.Add(number);
        }

        internal void SetCallDirection(PluginDataManager.CallDirection callDirection)
        {
            this.direction = callDirection;
        }

        /// <summary>
        /// Delegates to SetHadConnection, so the flag can be set to either value from outside this
        /// class.
        /// </summary>
        internal void RestoreHadConnection(bool value)
        {
            SetHadConnection(value);
        }

        internal void SetIncomingCalledNumber(string number)
        {
            this.incomingCalledNumber = number;
        }

        internal void SetIncomingCallerNumber(string newValue)
        {
            this.incomingCallerNumber = newValue;
        }

        /// <summary>
        /// The ticks are taken as UTC whatever the input's Kind, then converted to local time.
        /// Example: 12:00 passed with Kind Unspecified or Local becomes 14:00 on a machine at
        /// UTC+2, so callers must pass a UTC time.
        /// </summary>
        internal void SetCallStartTime(DateTime startTime)
        {
            DateTime utcTime = new System.DateTime(startTime.Ticks, System.DateTimeKind.Utc);
            var localTime = utcTime.ToLocalTime();
            this.callCreatedAt = localTime;
        }

        internal void SetUniqueCallIdentifier(int callIdentifier)
        {
            UniqueCallIdentifier = callIdentifier;
        }

        #endregion

        #endregion Methoden (7)
    }
}
