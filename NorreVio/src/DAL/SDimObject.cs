namespace NorreVio.DAL
{
    /// <summary>
    /// Names the dialer code reads from the CRM (CN_ entity, AN_ attribute) and the texts of its
    /// debug log (MN_ member, MC_/MG_ messages).
    /// </summary>
    internal static class SDimObject
    {
        public const string CN_phonecall = "phonecall";
        public const string AN_to = "to";
        public const string AN_partyid = "partyid";

        public const string MNinitDiallingPDLItem = "GetCallingPartyFromCall";
        public const string MCGetCallingPartyFromCall = "GetCallingPartyFromCall: ";
        public const string MGTypeMatching = " has no party reference";
        public const string MCGetCallingPartyMdoIsNull = "GetCallingPartyFromCall: no metadata object";
        public const string MCGetCallingPartyGeneralURL = "GetCallingPartyFromCall: links set";
        public const string MCGetCallingPartyFromRECisNULL = "GetCallingPartyFromCall: 'to' list missing";
        public const string MCGetCallingPartyEntitiesisNull = "GetCallingPartyFromCall: no entities";
        public const string MCRetrievePhoneCallETWToPLL = "GetCallingPartyFromCall result: ";
        public const string MCGetCallingPartyFromCallFaulted = "GetCallingPartyFromCall faulted";
    }

    /// <summary>URL parts the dialer appends to CRM links.</summary>
    internal static class CommandLineParser
    {
        /// <summary>Followed by the application id.</summary>
        public const string ENTRYPOINT = "&appid=";
        /// <summary>Relative link of a phone call form, followed by the call's id.</summary>
        public const string CALLDIALOGGUID = "/main.aspx?etn=phonecall&pagetype=entityrecord&id=";
    }
}
