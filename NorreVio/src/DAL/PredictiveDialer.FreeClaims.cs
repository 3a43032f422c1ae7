/*
 * Puts predictive-dialer phone calls back to the Unprocessed state, either one call or a batch,
 * and loads the call-state option set that the batch resets depend on. The two batch methods first
 * call ReadPDLMetadatas, which fills the shared pDStateDictionary under SyncRoot and sets
 * UIController's CanUseExtendedPowerDialing flag. They then resolve a state's option value through
 * GetIdForState, query up to 5000 matching calls, and re-read each call through IsCallClaimed
 * before calling SetPDState. FreeClaimedCall applies the same IsCallClaimed check to a single
 * call. Every public method logs only when debugging is active and rethrows only when
 * Debugger.ThrowOnException is set.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.MetaData;
using ALVORIA.CrmDataProvider.PerfectCoding;
using System;
using System.Linq;
using NorreVio.Classes.ModelPDL;
using NorreVio.Controller;

namespace NorreVio.DAL
{
    public partial class PredictiveDialer
    {
        /// <summary>
        /// Resets the current user's calls whose ticallstate equals the option value resolved for
        /// PissedOff. Failures in the metadata load and in the retrieval loop are logged and
        /// swallowed, so only errors such as a failing GetIdForState or int.Parse reach the outer
        /// catch.
        /// </summary>
        [MethodName("FreeAllMyClaimedCalls")]
        public static void FreeAllMyClaimedCalls()
        {
            // The debugger stays null unless debugging is active, which is why every log call
            // below tests both conditions.
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging();

            try
            {
                // A failed metadata load is only logged, so the query still runs against whatever
                // pDStateDictionary already holds.
                try { ReadPDLMetadatas(); }
                catch (Exception ex) { if (Debugger.DebuggingIsActive) debugger?.Error("FreeAllMyClaimedCalls ReadPDLMeta Failure: " + ex.Message + ", Source: " + ex.Source, ex); }

                #region Build Query
                var query = new QueryExpression("phonecall");
                // All columns are requested, but only each row's Id is used below, by
                // IsCallClaimed and SetPDState.
                query.ColumnSet = new ColumnSet(true);
                query.Distinct = true;
                query.Criteria.FilterOperator = LogicalOperator.And;
                // EqualUserId limits rows to calls owned by the user the connection runs as.
                query.Criteria.Conditions.Add(new ConditionExpression("ownerid", ConditionOperator.EqualUserId));
                FilterExpression excludePissedOffStatuses = new FilterExpression(LogicalOperator.Or);
                // The result is parsed with int.Parse below, so a non-numeric value throws and is
                // handled by the outer catch.
                string logical = GetIdForState(PDCallState.PissedOff.ToString());

                if (string.IsNullOrEmpty(logical))
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Error("FreeAllMyClaimedCalls failure: pdstate dictionary empty: " + pDStateDictionary.Count);
                    // The finally block still runs on this return, so member debugging is stopped
                    // and no call is changed.
                    return;
                }

                // Because the filter operator is And, a row must be owned by the current user and
                // carry exactly this ticallstate value.
                query.Criteria.AddCondition("ticallstate", ConditionOperator.Equal, new object[]
                {
                    int.Parse(logical)
                });

                query.Criteria.AddFilter(excludePissedOffStatuses);
                #endregion

                #region Paging
                // Only page 1 is requested and no further pages are fetched, so one run handles at
                // most 5000 calls.
                query.PageInfo = new PagingInfo();
                query.PageInfo.Count = 5000;
                query.PageInfo.PageNumber = 1;
                #endregion
                // Retrieval and the per-call updates have their own catch, so a failure part way
                // leaves the calls already reset as they are and is never rethrown.
                try
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("FreeAllMyClaimedCalls, retrieveMultiple before");
                    EntityCollection calls = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(query);
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("FreeAllMyClaimedCalls, retrieveMultiple after");

                    // A null collection or entity list is treated the same as no calls found.
                    if (calls != null && calls.Entities != null)
                    {
                        foreach (Entity entity in calls.Entities)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                                debugger.Information("FreeAllMyClaimedCalls, task found, guid: " + entity.Id);
                            // Each row is read again, and the call is set to Unprocessed only when
                            // its current state is PissedOff or has no ticallstate value.
                            if (!IsCallClaimed(entity.Id)) //not to be contd on dialer
                                SetPDState(entity.Id, PDCallState.Unprocessed);
                        }
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                            debugger.Information("FreeAllMyClaimedCalls, none found");
                    }
                }
                catch (Exception ex)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Error("FreeAllMyClaimedCalls: task retrieval failed due to: " + ex.Message + ", Source: " + ex.Source, ex);
                }

                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("FreeAllMyClaimedCalls, end");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    // Logs the outer exception first, then walks the InnerException chain so each
                    // nested cause is recorded in turn; LastException keeps the outermost one.
                    debugger.Error("Exception: " + ex.Message + ", StackTrace: " + ex.StackTrace);
                    var inner = ex.InnerException;
                    while (inner != null)
                    {
                        debugger.InnerError(inner);
                        inner = inner.InnerException;
                    }
                    debugger.LastException = ex;
                }

                // With ThrowOnException off, the exception is swallowed and the caller sees a
                // normal return.
                if (Debugger.ThrowOnException)
                    throw;

                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("FreeAllMyClaimedCalls, returning with exception");
            }
            finally
            {
                // Runs on every exit path, including the early return, to close the debugging
                // session opened at the top.
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Resets one call unless IsCallClaimed reports it as still held. Unlike the batch methods
        /// it loads no metadata and runs no query, and it debugs through a plugin debugger keyed to
        /// a fresh Guid rather than the user debugger.
        /// </summary>
        [MethodName("FreeClaimedCall")]
        public static void FreeClaimedCall(Guid phonecallGuid)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            }

            try
            {
                //set state to unprocessed unless it should be processed shortly
                if (IsCallClaimed(phonecallGuid))
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("FreeClaimedCall, activity should be processed soon (to be continued on PD)");
                }
                else
                {
                    // Reached when the stored state equals PissedOff or the call has no
                    // ticallstate value.
                    SetPDState(phonecallGuid, PDCallState.Unprocessed);
                }

                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("FreeClaimedCall, end");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    // Inner exceptions are logged one by one below, and the outermost is kept as
                    // LastException.
                    debugger.Error(ex);
                    var inner = ex.InnerException;
                    while (inner != null)
                    {
                        debugger.InnerError(inner);
                        inner = inner.InnerException;
                    }
                    debugger.LastException = ex;
                }

                if (Debugger.ThrowOnException)
                    throw;

                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("FreeClaimedCall, returning with exception");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Retrieves only ticallstate for the call and treats any stored value other than PissedOff
        /// as claimed. For example, a stored value equal to (int)PDCallState.Unprocessed returns
        /// true, so callers leave the call alone, while a PissedOff value or a missing attribute
        /// returns false. It compares against the enum's integer, not against pDStateDictionary.
        /// </summary>
        private static bool IsCallClaimed(Guid guid)
        {
            var activity = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve("phonecall", guid, new ColumnSet("ticallstate"));
            // A record without a ticallstate attribute falls through to false, so an empty state
            // counts as not claimed.
            if (activity != null && activity.Attributes.ContainsKey("ticallstate"))
            {
                object value = null;
                if (activity.Attributes.TryGetValue("ticallstate", out value))
                {
                    OptionSetValue stateValue = value as OptionSetValue;
                    if (stateValue.Value == (int)PDCallState.PissedOff)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resets the current user's calls that are in the Claimed state and whose ownedby equals
        /// activityGuid. There is no inner catch, so a failed retrieval or update reaches the outer
        /// catch and is rethrown when ThrowOnException is set.
        /// </summary>
        [MethodName("FreeMyClaimedCalls")]
        public static void FreeMyClaimedCalls(Guid activityGuid)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging();

            try
            {
                // As in FreeAllMyClaimedCalls, a failed load is only logged, here with the stack
                // trace.
                try { ReadPDLMetadatas(); }
                catch (Exception ex) { if (Debugger.DebuggingIsActive) debugger?.Error("FreeMyClaimedCalls ReadPDLMeta Failure: " + ex.Message + ", StackTrace: " + ex.StackTrace); }

                #region Build Query
                var query = new QueryExpression("phonecall");
                query.ColumnSet = new ColumnSet(true);
                query.Distinct = true;
                query.Criteria.FilterOperator = LogicalOperator.And;
                query.Criteria.Conditions.Add(new ConditionExpression("ownerid", ConditionOperator.EqualUserId));
                FilterExpression excludeDNCFilter = new FilterExpression(LogicalOperator.Or);
                // The And criteria require this ownedby match together with the owner and state
                // conditions added around it.
                excludeDNCFilter.AddCondition(new ConditionExpression("ownedby", ConditionOperator.Equal, activityGuid));
                // ReadPDLMetadatas sets this flag from the ticall_setting metadata, so it holds
                // the value from the last load that ran past the cached-dictionary check.
                var cannotCallTheDNCNumber = UIController.Instance.CanUseExtendedPowerDialing;
                if (cannotCallTheDNCNumber == true)
                    excludeDNCFilter.AddCondition(new ConditionExpression("ownedby", ConditionOperator.Equal, activityGuid));

                query.Criteria.AddFilter(excludeDNCFilter);

                // Uses the Claimed option value, whereas FreeAllMyClaimedCalls uses PissedOff.
                string logical = GetIdForState(PDCallState.Claimed.ToString());
                if (string.IsNullOrEmpty(logical))
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Error("FreeMyClaimedCalls failure: pdstate dictionary empty: " + pDStateDictionary.Count);
                    // Returns with no call changed, and the finally block still stops debugging.
                    return;
                }

                query.Criteria.AddCondition("ticallstate", ConditionOperator.Equal, new object[]
                {
                    int.Parse(logical)
                });
                #endregion

                #region Paging
                // The same single-page limit applies: at most 5000 calls per run.
                query.PageInfo = new PagingInfo();
                query.PageInfo.Count = 5000;
                query.PageInfo.PageNumber = 1;
                #endregion

                EntityCollection calls = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(query);

                if (calls != null && calls.Entities != null)
                {
                    foreach (Entity entity in calls.Entities)
                    {
                        // Rows matched Claimed at query time, but a call is reset only if its
                        // freshly read state equals PissedOff or is missing.
                        if (!IsCallClaimed(entity.Id)) //not to be contd on dialer
                            SetPDState(entity.Id, PDCallState.Unprocessed);
                    }
                }

                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("FreeMyClaimedCalls, end");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error("Exception: " + ex.Message + ", StackTrace: " + ex.StackTrace, ex);
                    var inner = ex.InnerException;
                    while (inner != null)
                    {
                        debugger.InnerError(inner);
                        inner = inner.InnerException;
                    }
                    debugger.LastException = ex;
                }

                if (Debugger.ThrowOnException)
                    throw;

                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("FreeMyClaimedCalls, returning with exception");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Fills the shared pDStateDictionary from the phonecall ticallstate option set and sets
        /// UIController.Instance.CanUseExtendedPowerDialing. Once the dictionary holds any entry,
        /// later calls return at once without touching metadata or the flag.
        /// </summary>
        [MethodName("ReadPDLMetadatas")]
        public static void ReadPDLMetadatas()
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging();

            try
            {
                // SyncRoot lets only one caller load at a time, so the others wait and then see
                // the filled dictionary.
                lock (SyncRoot)
                {
                    // Any entry counts as loaded, even one left by a failure part way through the
                    // option loop. An empty dictionary makes every later call retry the whole
                    // load.
                    if (pDStateDictionary.Count > 0)
                        return;
                    #region Metadata
                    MetaDataCollection metaDataCollection = MetaDataManager.Instance.GetMetaData(UIController.Instance.ManagedConnection);
                    // Without activity entities nothing is loaded: the flag keeps its previous
                    // value and the dictionary stays empty.
                    if (metaDataCollection != null && metaDataCollection.ActivityEntities != null && metaDataCollection.ActivityEntities.Count > 0)
                    {
                        try
                        {
                            var meta_dialer = metaDataCollection.Entities.Where(x => x.LogicalName == "ticall_setting").FirstOrDefault();
                            if (meta_dialer != null)
                            {
                                // The flag is true only when ticall_setting exists and its
                                // attribute metadata loads; if the entity is missing, it is set to
                                // false.
                                if (meta_dialer.AttributesOnDemand(metaDataCollection, EntityFilters.All) != null)
                                    UIController.Instance.CanUseExtendedPowerDialing = true;
                                else
                                    UIController.Instance.CanUseExtendedPowerDialing = false;
                            }
                            else
                                UIController.Instance.CanUseExtendedPowerDialing = false;

                            // If no phonecall activity entity is found, FirstOrDefault yields null
                            // and this line throws into the catch below.
                            var attributes = metaDataCollection.ActivityEntities.Where(x => x.LogicalName == "phonecall").FirstOrDefault().AttributesOnDemand(metaDataCollection, EntityFilters.All);
                            if (attributes != null)
                            {
                                string metaString = string.Empty;
                                foreach (AttributeMetadata md in attributes)
                                {
                                    metaString = metaString + md.LogicalName + ",," + Environment.NewLine;
                                    // Only the ticallstate attribute feeds the dictionary; the
                                    // other attributes are passed over.
                                    if (md.LogicalName.CompareTo("ticallstate") == 0)
                                    {
                                        // If the attribute is not enum metadata, the as-cast
                                        // yields null and the resulting exception is logged by the
                                        // catch below.
                                        OptionMetadataCollection options = (md as EnumAttributeMetadata).OptionSet.Options;
                                        string optionText = string.Empty;
                                        foreach (OptionMetadata o in options)
                                        {
                                            optionText = o.Label.UserLocalizedLabel.Label + ",," + o.Value;
                                            if (Debugger.DebuggingIsActive && debugger != null)
                                                debugger.Information("optionSet: " + optionText);
                                            // Keys are option values as strings and values are
                                            // user-localized labels, so an option with value 5 and
                                            // label L is stored as "5" mapping to L. A repeated
                                            // value keeps its first label.
                                            if (!pDStateDictionary.ContainsKey(o.Value.ToString()))
                                                pDStateDictionary.Add(o.Value.ToString(), o.Label.UserLocalizedLabel.Label);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors here are logged and not rethrown, so ThrowOnException does
                            // not apply to them.
                            if (Debugger.DebuggingIsActive && debugger != null)
                                debugger.Error("AttributesOnDemand failure: " + ex.Message + ", Source: " + ex.StackTrace.ToString());
                        }
                    }
                    else
                    {
                        // Reports the first failing condition, in the same order the guard above
                        // checks them.
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            if (metaDataCollection == null)
                                debugger.Error("AttributesOnDemand failure: metaDataCollection == null");
                            else if (metaDataCollection.ActivityEntities == null)
                                debugger.Error("AttributesOnDemand failure: metaDataCollection.ActivityEntities == null");
                            else if (metaDataCollection.ActivityEntities.Count == 0)
                                debugger.Error("AttributesOnDemand failure: metaDataCollection.ActivityEntities.Count == 0");
                        }
                    }
                    #endregion
                }
                // Not reached when the dictionary was already filled, because that path returns
                // inside the lock.
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("ReadPDLMetadatas, end");
               
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    var inner = ex.InnerException;
                    while (inner != null)
                    {
                        debugger.InnerError(inner);
                        inner = inner.InnerException;
                    }
                    debugger.LastException = ex;
                }

                // Only errors outside the inner catch, such as a failure getting the metadata
                // collection, can be rethrown here.
                if (Debugger.ThrowOnException)
                    throw;

                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("ReadPDLMetadatas, returning with exception");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.StopMemberDebugging();
            }
        }
    }
}
