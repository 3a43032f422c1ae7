/*
 * Looks up the current state of one predictive-dialer call-log record by its call id and, where
 * the record is free or due again, claims it for this client. GetPDState builds a QueryExpression,
 * has the server convert it to FetchXML, runs that fetch through the UIController managed
 * connection and reads the status, claim and processed fields from the first result element of the
 * returned XML. A missing status or an OpenClaimed status leads to SetPDState(Claimed) followed by
 * IsLastClaimFromMe, which picks Unprocessed or Claimed. A Reschedule status does the same only
 * once its processed time has passed, and other known labels map straight to a PDCallState.
 * Handled errors end in PDCallState.Unknown, and only the outer handler can rethrow, when
 * Debugger.ThrowOnException is set.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk;
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.CrmDataProvider.WebService;
using ALVORIA.CrmDataProvider.Titan.Settings;
using System;
using System.Globalization;
using System.Xml.Linq;
using NorreVio.Classes.ModelPDL;
using NorreVio.Controller;
using NorreVio.ViewModel;

namespace NorreVio.DAL
{
    public partial class PredictiveDialer
    {
        /// <summary>
        /// Returns the PDCallState of the open record whose call id equals id. Unknown covers no
        /// fetch result, an unreadable status, an unmatched label and handled errors. Calling it
        /// can change server data, because several branches claim the record before answering.
        /// </summary>
        [MethodName("GetPDState")]
        public static PDCallState GetPDState(Guid id)
        {
            // debugger stays null unless debugging is active, which is why every trace line checks
            // both DebuggingIsActive and debugger != null, and why the finally block stops member
            // debugging only in that case.
            IDebugger debugger = null;
            if(Debugger.DebuggingIsActive) debugger = Debugger.UserDebugger.StartMemberDebugging(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, null);
            try
            {
                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("Entering PredictiveDialer.GetPDState: " + id.ToString());

                // Instantiate QueryExpression QUERYPDSTATE
                var QUERYPDSTATE = new QueryExpression(Titan_pd_calllog_scheduled.SchemaNameTitan_PD_CallLog);

                // Add the status, claim and processed columns to QUERYPDSTATE.ColumnSet
                QUERYPDSTATE.ColumnSet = new ColumnSet(Titan_pd_calllog_scheduled.FieldNameTitan_PD_CallLog_status, Titan_pd_calllog_scheduled.FieldNameTitan_Client_claimed, Titan_pd_calllog_scheduled.FieldNameTitan_Processed);
                
                
                // Define filter QUERYPDSTATE.Criteria
                var QUERYPDSTATE_1 = new ConditionExpression(Titan_pd_calllog_scheduled.FieldNameStatuscode, ConditionOperator.Equal, new OptionSetValue(RegistryController.Instance.MyPhoneCallStatus_Open).Value);
                // Only records whose statuscode equals the open phone-call status configured in
                // RegistryController are considered; the call-id condition added below goes into
                // the same criteria filter, so a record must match both.
                QUERYPDSTATE.Criteria.AddCondition(QUERYPDSTATE_1);
                
                // The number of records per page to retrieve.
                QUERYPDSTATE.PageInfo.Count = 1;

                // Initialize the page number.
                QUERYPDSTATE.PageInfo.PageNumber = 1;
                // Both conditions end up in the same filter, and with PageInfo.Count set to 1 only
                // the first matching record comes back.
                QUERYPDSTATE.Criteria.Conditions.Add(new ConditionExpression(Titan_pd_calllog_scheduled.SchemaNameTitan_PD_Call_ID, ConditionOperator.Equal, id));

                if (Debugger.DebuggingIsActive) if (debugger != null) debugger.Information("Execute CRMGetFetchXML request.");

                // Wrap QueryExpression in FetchXML request message.
                var fetchRequest2 = new QueryExpressionToFetchXmlRequest
                {
                    Query = QUERYPDSTATE
                };

                if (Debugger.DebuggingIsActive) if (debugger != null) debugger.Information("Create fetch request");

                XDocument doc = null;

                try
                {
                    // The server turns the query into FetchXML through
                    // QueryExpressionToFetchXmlRequest, then a separate Fetch call on the same
                    // CrmCommunicator runs it and returns the result set as an XML string.
                    String fetchXml = ((QueryExpressionToFetchXmlResponse)UIController.Instance.ManagedConnection.CrmCommunicator.Execute(fetchRequest2)).FetchXml;

                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("FetchXML: " + fetchXml);

                    var fetchResult = UIController.Instance.ManagedConnection.CrmCommunicator.Fetch(fetchXml);

                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("FetchXML Output: " + fetchResult.ToString());

                    // A null fetch result skips all parsing and returns Unknown at the end of this
                    // block.
                    if (fetchResult != null)
                    {
                        doc = XDocument.Parse(fetchResult);
                        XElement status = null;
                        XElement claimTime = null;
                        XElement processedOn = null;

                        try
                        {
                            // Element returns null for a missing child, so a document without a
                            // result element makes the chained call throw and the method returns
                            // Unknown here; a result without a status child leaves status null and
                            // is handled below as an unclaimed record.
                            status = doc.Root.Element("result").Element(Titan_pd_calllog_scheduled.FieldNameTitan_PD_CallLog_status);
                        }
                        catch (Exception ex)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("FetchXML Error: " + ex.Message);
                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("Query Response does not include STATUS.");

                            return PDCallState.Unknown;
                        }

                        try
                        {
                            // The claim and processed values are optional: a failed lookup is only
                            // traced and leaves the element null.
                            claimTime = doc.Root.Element("result").Element(Titan_pd_calllog_scheduled.FieldNameTitan_Client_claimed);
                        }
                        catch (Exception ex)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("FetchXML Error: " + ex.Message);
                        }

                        try
                        {
                            // processedOn supplies the reschedule time that the Reschedule case
                            // compares with now.
                            processedOn = doc.Root.Element("result").Element(Titan_pd_calllog_scheduled.FieldNameTitan_Processed);
                        }
                        catch (Exception ex)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("FetchXML Error: " + ex.Message);
                        }

                        var claimBy = Guid.Empty;

                        try
                        {
                            Guid.Parse(claimTime.Value);
                        }
                        catch { }


                        // A record whose status element is missing or carries no attributes is
                        // treated as never claimed and is claimed right away.
                        if (status == null || status.HasAttributes == false)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("Call has status NULL => unclaimed");

                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("claim pd_call_id (" + id.ToString() + ")");

                            // The claim is written first and IsLastClaimFromMe is asked
                            // afterwards; true yields Unprocessed, false yields Claimed.
                            SetPDState(id, PDCallState.Claimed);

                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("claimed pd_call_id (" + id.ToString());

                            var result = PDCallState.Unknown;

                            if (IsLastClaimFromMe(id))
                                result = PDCallState.Unprocessed;
                            else
                                result = PDCallState.Claimed;

                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("IsLastClaimFromMe: " + result.ToString());

                            return result;
                        }
                        else if (status != null && status.HasAttributes == true)
                        {
                            // The status label is read from the name attribute; a status element
                            // with attributes but no name attribute skips the switch and returns
                            // Unknown further down.
                            var statusAttribute = status.Attribute("name");

                            if (statusAttribute != null)
                            {
                                String statusLabel = statusAttribute.Value;

                                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("XStatus: " + statusLabel);

                                PDCallState result = PDCallState.Unknown;

                                // The label is matched against the
                                // Titan_pd_calllog_scheduled_Status constants. OpenClaimed repeats
                                // the claim path of the unclaimed case, while Claimed, Successful,
                                // Failed and NotConnected map to the PDCallState of the same name
                                // without writing anything.
                                switch (statusLabel)
                                {
                                    case Titan_pd_calllog_scheduled_Status.OpenClaimed:
                                        {
                                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("claim pd_call_id (" + id.ToString() + ")");

                                            SetPDState(id, PDCallState.Claimed);

                                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("claimed pd_call_id (" + id.ToString());

                                            if (IsLastClaimFromMe(id))
                                                result = PDCallState.Unprocessed;
                                            else
                                                result = PDCallState.Claimed;

                                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("IsLastClaimFromMe: " + result.ToString());

                                            break;
                                        }
                                    case Titan_pd_calllog_scheduled_Status.Claimed:
                                        result = PDCallState.Claimed;
                                        break;                                 
                                    case Titan_pd_calllog_scheduled_Status.Successful:
                                        result = PDCallState.Successful;
                                        break;
                                    case Titan_pd_calllog_scheduled_Status.Failed:
                                        result = PDCallState.Failed;
                                        break;
                                    case Titan_pd_calllog_scheduled_Status.NotConnected:
                                        result = PDCallState.NotConnected;
                                        break;
                                    // Reschedule is the result unless the processed time can be
                                    // read and is not in the future; a missing processed element
                                    // or formattedvalue attribute keeps Reschedule.
                                    case Titan_pd_calllog_scheduled_Status.Reschedule:
                                        result = PDCallState.Reschedule;
                                        if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("PDCallState is in 'Reschedule' state - check, if it is claimed by me and re-encouraged later.");
                                        if (processedOn != null && processedOn.HasAttributes == true)
                                        { 

                                            // formattedvalue carries the user-formatted date and
                                            // time and gives the date part; utcdate is used
                                            // further down only for its time of day.
                                            var claimTimeAttribute = processedOn.Attribute("formattedvalue");

                                            var claimTimeAttributeUTC = processedOn.Attribute("utcdate");

                                            if (claimTimeAttribute != null)
                                            {
                                                String ct = claimTimeAttribute.Value;

                                                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("ClaimTimeFormatted: " + ct);

                                                DateTime parsedClaimDateTime = DateTime.MinValue;

                                                try
                                                {
                                                    // DateTime.Parse with the current culture is the
                                                    // first attempt; on failure a chain of fallback
                                                    // parses follows in the catch block.
                                                    parsedClaimDateTime = DateTime.Parse(claimTimeAttribute.Value);
                                                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("parsedClaimDateTime: " + parsedClaimDateTime.ToString());
                                                }
                                                catch (Exception eParse)
                                                {
                                                    try
                                                    {
                                                        if (Debugger.DebuggingIsActive && debugger != null) debugger.Error("Failed to parse '" + eParse.Message);

                                                        // The date format comes from the UserSettings of the
                                                        // communicator when it is a CrmService2011 with
                                                        // settings loaded, otherwise from
                                                        // UserSettings.CurrentUserSettings; the time format
                                                        // strings are only traced.
                                                        var service = ALVORIA.CrmDataProvider.ManagedConnection.Instance.CrmCommunicator as CrmService2011;
                                                        String dateFormat = String.Empty;
                                                        if (service != null && service.UserSettings  != null)
                                                        {
                                                            dateFormat = service.UserSettings.DateFormatString;
                                                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Error ("message UserSettings.DateFormatString: (" + dateFormat);
                                                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Error ("message UserSettings.TimeFormatString: (" + service.UserSettings.TimeFormatString); 
                                                        }
                                                        else
                                                        {
                                                            dateFormat = UserSettings.CurrentUserSettings.DateFormatString;
                                                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Error ("AlternativeCRMUserSettings.DateFormatString: (" + dateFormat); 
                                                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Error ("AlternativeCRMUserSettings.TimeFormatString: (" + UserSettings.CurrentUserSettings.TimeFormatString); 
                                                        }
                                                        try
                                                        {
                                                            // ParseExact needs the whole value to match the date
                                                            // format, so a formattedvalue that also carries a
                                                            // time fails here and falls to a plain Parse with
                                                            // the CRM user's localized culture; if that throws
                                                            // as well, control reaches the catch below.
                                                            parsedClaimDateTime = DateTime.ParseExact(claimTimeAttribute.Value, dateFormat, CultureInfo.CurrentCulture.DateTimeFormat);
                                                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("claimTime parsed with CurrentCulture.DateTimeFormat: " + parsedClaimDateTime.ToLongDateString());  
                                                        }
                                                        catch
                                                        {
                                                            parsedClaimDateTime = DateTime.Parse(claimTimeAttribute.Value, UIController.Instance.ManagedConnection.CRMLocalizedUserCultureInfo.DateTimeFormat);
                                                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("claimTime parsed with Crm-User-Settings: " + parsedClaimDateTime.ToLongDateString());  
                                                        }
                                                    
                                                    }
                                                    catch (Exception eParseCulture)
                                                    {
                                                        // With debugging active, every date-time pattern of
                                                        // the current culture is tried in turn and the last
                                                        // one that parses wins, since the loop never stops
                                                        // early. If none matches, parsedClaimDateTime stays
                                                        // DateTime.MinValue, which compares earlier than now
                                                        // and so leads to a claim below.
                                                        if (Debugger.DebuggingIsActive && debugger != null)
                                                        {
                                                            debugger.Error("Failed to parse '" + ct + "': " + eParseCulture.Message + " [" + eParseCulture.StackTrace);
                                                            var currentCultureInfo = CultureInfo.CurrentCulture;
                                                            foreach (var dateTimeFormatType in currentCultureInfo.DateTimeFormat.GetAllDateTimePatterns())
                                                            {
                                                                debugger.Error("DateTimeFormatType: " + dateTimeFormatType);
                                                                DateTime tryParsedClaimTime;

                                                                try
                                                                {
                                                                    tryParsedClaimTime = DateTime.ParseExact(ct, dateTimeFormatType, currentCultureInfo, DateTimeStyles.None);
                                                                    debugger.Error("DateTimeFormat[" + dateTimeFormatType + "]:" + tryParsedClaimTime.ToLongDateString());
                                                                    parsedClaimDateTime = tryParsedClaimTime;
                                                                }
                                                                catch
                                                                { }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Without debugging, this break leaves the switch at
                                                            // once, skipping the time comparison, so the method
                                                            // returns Reschedule.
                                                            break;
                                                        }
                                                    }
                                                }

                                                DateTime parsedClaimDateTimeUTC = DateTime.MinValue;
                          
                                                // Without a non-empty utcdate attribute the
                                                // formatted date-time is compared exactly as parsed.
                                                if (claimTimeAttributeUTC != null && string.IsNullOrEmpty(claimTimeAttributeUTC.Value) == false)
                                                {
                                                    try
                                                    {
                                                        if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("parseDateTimeUTC: " + claimTimeAttributeUTC.Value + " with " + UserSettings.CurrentUserSettings.TimeFormatString);
                                                        TimeSpan timeUTC = new TimeSpan();
                                                        DateTime parsedTime;
                                                        // utcdate is read with the user's time format and
                                                        // the invariant culture, and TryParseExact reports a
                                                        // mismatch by returning false rather than by
                                                        // throwing.
                                                        if (DateTime.TryParseExact(claimTimeAttributeUTC.Value, UserSettings.CurrentUserSettings.TimeFormatString, CultureInfo.InvariantCulture,
                                                            DateTimeStyles.AssumeLocal, out parsedTime))
                                                        {
                                                            timeUTC = DateTime.SpecifyKind(parsedClaimDateTime.Date.Add(parsedTime.TimeOfDay), DateTimeKind.Utc).ToLocalTime().TimeOfDay;
                                                        }

                                                        // The date part comes from formattedvalue and the
                                                        // time of day from utcdate. For example, a
                                                        // formattedvalue that parses to midnight of a day
                                                        // plus a utcdate that parses as 14:30 gives that day at
                                                        // the local time of 14:30 UTC, 16:30 at UTC+2. If
                                                        // utcdate does not match the time format, timeUTC stays
                                                        // zero and the date alone is used.
                                                        parsedClaimDateTimeUTC = parsedClaimDateTime.Add(timeUTC);
                                                    }
                                                    catch (Exception eTime)
                                                    {
                                                        // If combining date and time throws, the formatted
                                                        // date-time is used unchanged, the same as the
                                                        // branch without utcdate.
                                                        if (Debugger.DebuggingIsActive && debugger != null) debugger.Error("Failed to parse '" + claimTimeAttributeUTC.ToString() + "' with " + UserSettings.CurrentUserSettings.TimeFormatString + ".", eTime);
                                                        parsedClaimDateTimeUTC = parsedClaimDateTime;
                                                    }
                                                }
                                                else
                                                {
                                                    parsedClaimDateTimeUTC = parsedClaimDateTime;
                                                }

                                                try
                                                {
                                                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("parsedClaimDateTime: " + parsedClaimDateTimeUTC.ToString() + "[" + parsedClaimDateTimeUTC.ToUniversalTime().ToString() + "] [" + parsedClaimDateTimeUTC.Kind);
                                                    // A reschedule time at or before now makes the call
                                                    // due again, so it is claimed and checked like the
                                                    // unclaimed case; a later time keeps Reschedule. For
                                                    // example, a processed time two hours ago gives
                                                    // Unprocessed or Claimed, while one an hour ahead
                                                    // returns Reschedule.
                                                    if (parsedClaimDateTimeUTC.CompareTo(DateTime.Now.ToLocalTime()) <= 0)
                                                    {
                                                        SetPDState(id, PDCallState.Claimed);

                                                        if (IsLastClaimFromMe(id))
                                                            result = PDCallState.Unprocessed;
                                                        else
                                                            result = PDCallState.Claimed;

                                                        if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("IsLastClaimFromMe: " + result.ToString());
                                                    }
                                                    else
                                                    {
                                                        if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("Reschedule time is in future. Leave as it is.");
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failure while claiming is only traced; result
                                                    // keeps Reschedule unless the IsLastClaimFromMe
                                                    // branch had already assigned it.
                                                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Error("Error: " + ex.Message);
                                                }

                                            }
                                            else
                                            {
                                                if (Debugger.DebuggingIsActive && debugger != null) debugger.Error ("ClaimTimeAttribute = null!");
                                            }
                                        }
                                        else
                                        {
                                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Error ("claimTime = null!");
                                        }
                                        break;
                                    default:
                                        result = PDCallState.Unknown;
                                        break;
                                }

                                return result;
                            }
                        }

                        // Reached when the status element has attributes but no name attribute.
                        return PDCallState.Unknown;
                    }

                    return PDCallState.Unknown;
                }
                catch (Exception ex)
                {
                    // Any exception inside the fetch-and-parse block is wrapped, shown to the user
                    // through the main view model and turned into Unknown; it is not rethrown, so
                    // ThrowOnException does not apply to it.
                    var eex = new Exception("Error GET PD Call - Log State!", ex);
                    ViewModelLocator.MainStatic.ShowException(eex);
                }

                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("Parse FetchString");

                return PDCallState.Unknown;
            }
            catch (Exception e)
            {
                // The outer catch covers failures outside the inner block, such as building the
                // query or the first trace calls; the whole inner-exception chain is traced and
                // the exception is kept as LastException.
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(e);
                    var inner = e.InnerException;
                    while (inner != null)
                    {
                        debugger.InnerError(inner);
                        inner = inner.InnerException;
                    }
                    debugger.LastException = e;
                }

                // With ThrowOnException set, the exception leaves the method; otherwise Unknown is
                // returned.
                if (Debugger.ThrowOnException) throw e;
                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("Leaving PredictiveDialer.GetPDState");
                return PDCallState.Unknown;

            }
            finally
            {
                // Stopping member debugging here runs on every exit path, including the early
                // returns and a rethrow.
                if (Debugger.DebuggingIsActive)
                {
                    if (debugger != null) debugger.StopMemberDebugging();
                }
            }
        }
    }
}
