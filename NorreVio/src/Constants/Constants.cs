/*
 * Holds the fixed names the program passes to the CRM and to its settings and resource lookups.
 * These cover call log field names, the names the dialer reads, labels for exception log lines and
 * keys of localized texts. Every member is a compile-time constant, so an assembly that uses one
 * keeps the value it was built with until it is rebuilt.
 */
namespace NorreVio.Constants
{
    /// <summary>
    /// The class shares its name with its namespace, so a fully qualified reference reads
    /// NorreVio.Constants.Constants followed by the member name.
    /// </summary>
    public static class Constants
    {
        // Help links shown with parser warnings; none is configured.
        public const string Url_DateTimeFormat = "";
        /// <summary>
        /// Each help link shares its stem with a Languages label of the same name, such as
        /// NamingPatternHint or PhoneParserHelp.
        /// </summary>
        public const string Url_NamingPatternHint = "";
        public const string Url_PhoneParserHelp = "";

        // The call log: each call is saved in the entity the history query setting names (by
        // default a phone call activity), under the names the History window reads.
        public const string CallLogEntityNameKey = "ClientConfig-GetHistoryQuery";
        /// <summary>
        /// The same text is held by phonecall below and by SDimObject.CN_phonecall; they are
        /// separate constants, so changing one leaves the others as they are.
        /// </summary>
        public const string NameCallLogEntity = "phonecall";
        public const string CallLogActivityIdKey = "new_calluniqueid";
        public const string CallLogDurationKey = "new_durationsec";
        /// <summary>
        /// A call's duration is kept in two fields, seconds in new_durationsec and minutes in the
        /// standard phone call field actualdurationminutes; each is written on its own, so a writer
        /// has to fill both.
        /// </summary>
        public const string CallLogDurationInMinutesKey = "actualdurationminutes";
        public const string CallLogAssociatedLinkKey = "new_linkedactivityid";
        /// <summary>
        /// The linked record is stored as an id plus a separate type code, so both are needed to
        /// tell which entity the id belongs to.
        /// </summary>
        public const string CallLogLookupEntityIdKey = "new_linkedentityid";
        public const string CallLogLookupEntityTypeCodeKey = "new_linkedentitytypecode";
        public const string CallLogLookupGenericTypeCodeKey = "new_originatedentitytypecode";
        /// <summary>
        /// There is one lookup per customer type, matching NameAccount, NameContact and NameLead
        /// below; a call is linked through the one that fits the record's type.
        /// </summary>
        public const string CallLogLookupAccountKey = "new_accountid";
        public const string CallLogLookupContactKey = "new_contactid";
        public const string CallLogLookupLeadKey = "new_leadid";
        public const string CallLogOwnerIdKey = "new_originatedfromid";
        public const string CallLogIsOutgoingKey = "new_isoutboundcall";
        public const string CallLogCalledCallerNumberKey = "new_phonenumber";
        public const string CallLogHadConnectionKey = "new_wasconnected";
        public const string CallLogDateKey = "new_wannaken";
        public const string UserIdKey = "new_welle";
        public const string NameCallBackEntityName = "new_callback";
        /// <summary>
        /// The callback entity stores its duration in two units as well, like the call log.
        /// </summary>
        public const string CallBackEntityDurationKey = "new_duration";
        public const string CallBackEntityDurationKeyInMinutes = "new_durationinminutes";
        public const string NameAccount = "account";
        public const string NameContact = "contact";
        public const string NameLead = "lead";
        /// <summary>
        /// Standard lookup on a contact that points to its parent customer.
        /// </summary>
        public const string ParentCompanyKey = "parentcustomerid";

        // The CRM names the dialer reads.
        public const string phonecall = "phonecall";
        public const string phonecallstate = "ticallstate";
        public const string campaignactivity = "campaignactivity";
        /// <summary>
        /// The campaign activity of a call is reached through the call's regarding lookup, so this
        /// constant holds the regarding field name.
        /// </summary>
        public const string campaignactivityid = "regardingobjectid";
        public const string activityId = "activityid";
        public const string persistentcallduephonecall = "new_nextpossiblecall";
        /// <summary>
        /// Same value as campaignactivityid: the power dialer list is also reached through the
        /// regarding lookup.
        /// </summary>
        public const string persistentcallduepowerdialerlist = "regardingobjectid";
        /// <summary>
        /// scheduledend, createdon and ownerid are standard CRM activity fields, used as they are.
        /// </summary>
        public const string scheduledend = "scheduledend";
        public const string createdon = "createdon";
        public const string ownerid = "ownerid";

        /// <summary>Labels of the exception log lines.</summary>
        public static class Languages
        {
            /// <summary>
            /// Each label heads one part of an exception entry; the four ErrorCode labels tell
            /// codes apart by source: COM, custom, organisation and plug-in.
            /// </summary>
            public const string ComErrorCode = "Com Error Code";
            public const string ConfigureColumnsBlacklist = "Configure Columns Blacklist";
            public const string CustomErrorCode = "Custom Error Code";
            public const string DateTimeFormat = "Date Time Format";
            public const string DetailExceptionType = "Detail Exception Type";
            public const string DetailInnerExceptionType = "Detail Inner Exception Type";
            public const string Exception = "Exception";
            public const string InnerException = "Inner Exception";
            public const string NamingPatternHint = "Naming Pattern Hint";
            public const string OrganisationErrorCode = "Organisation Error Code";
            public const string PhoneParserHelp = "Phone Parser Help";
            public const string PluginErrorCode = "Plugin Error Code";
            public const string StackTrace = "Stack Trace";
        }

        /// <summary>Keys of the localized texts (the key is the resource name).</summary>
        public static class Translations
        {
            /// <summary>
            /// Each value equals its constant's name, so renaming a resource needs both the name
            /// and the value changed together.
            /// </summary>
            public const string CommonKey = "CommonKey";
            /// <summary>
            /// The five Dialog_ keys give the button and details texts of the message dialogs.
            /// </summary>
            public const string Dialog_Cancel = "Dialog_Cancel";
            public const string Dialog_Details = "Dialog_Details";
            public const string Dialog_OK = "Dialog_OK";
            public const string Dialog_ThirdOption = "Dialog_ThirdOption";
            public const string Dialog_Yes = "Dialog_Yes";
            public const string Error10021 = "Error10021";
            public const string Error4546789 = "Error4546789";
            public const string Error4546789Desc = "Error4546789Desc";
            /// <summary>
            /// Most warnings come in pairs, one key for the short text and the same key ending in
            /// Desc for its details, for example NoProductWarning and NoProductWarningDesc.
            /// </summary>
            public const string NoProductWarning = "NoProductWarning";
            public const string NoProductWarningDesc = "NoProductWarningDesc";
            public const string NoZipQuotaWarning = "NoZipQuotaWarning";
            public const string NoZipQuotaWarningDesc = "NoZipQuotaWarningDesc";
            public const string PhoneParserDateFormatWarning = "PhoneParserDateFormatWarning";
            public const string PhoneParserErrorWrongRecordsExDesc = "PhoneParserErrorWrongRecordsExDesc";
            public const string PhoneParserErrorWrongRecordsExWarning = "PhoneParserErrorWrongRecordsExWarning";
            public const string PhoneParserFailedRecords = "PhoneParserFailedRecords";
            public const string PhoneParserFullParse = "PhoneParserFullParse";
            public const string PhoneParserFullParseDesc = "PhoneParserFullParseDesc";
            public const string PhoneParserFullParseWarning = "PhoneParserFullParseWarning";
            public const string PhoneParserIPFormatWarning = "PhoneParserIPFormatWarning";
            public const string PhoneParserIPFormatWarningDesc = "PhoneParserIPFormatWarningDesc";
            public const string PhoneParserMatURLWarning = "PhoneParserMatURLWarning";
            public const string PhoneParserNoDiff = "PhoneParserNoDiff";
            public const string PhoneParserNoDiffDesc = "PhoneParserNoDiffDesc";
            public const string PhoneParserOutdatedData62 = "PhoneParserOutdatedData62";
            public const string PhoneParserOutdatedData63 = "PhoneParserOutdatedData63";
            public const string PhoneParserRecordFieldsError = "PhoneParserRecordFieldsError";
            public const string PhoneParserRecordFieldsErrorDesc = "PhoneParserRecordFieldsErrorDesc";
            public const string PhoneParserWarning1307986 = "PhoneParserWarning1307986";
            public const string PhoneParserWarning1307986Desc = "PhoneParserWarning1307986Desc";
            public const string PhoneParserWarning1307987 = "PhoneParserWarning1307987";
            public const string PhoneParserWarning1307987Desc = "PhoneParserWarning1307987Desc";
            public const string Phone_NotFoundWarning = "Phone_NotFoundWarning";
            public const string Phone_NotFoundWarningDesc = "Phone_NotFoundWarningDesc";
            public const string Phone_NotValidDesc = "Phone_NotValidDesc";
            public const string Phone_NotValidResultDesc = "Phone_NotValidResultDesc";
            public const string Phone_NotValidShort = "Phone_NotValidShort";
            public const string Phone_WrongVersion = "Phone_WrongVersion";
            public const string Phone_WrongVersionDesc = "Phone_WrongVersionDesc";
            /// <summary>
            /// CommonKey and ResourcesKey are keys like the others and follow the same
            /// name-equals-value rule.
            /// </summary>
            public const string ResourcesKey = "ResourcesKey";
        }
    }
}
