namespace NorreVio.Classes.ModelPDL
{
    /// <summary>
    /// State of a planned dialer phone call. The CRM option value of each state is looked up by
    /// the member name (PredictiveDialer.GetIdForState), so only the names matter to the server.
    /// </summary>
    public enum PDCallState
    {
        Unknown,
        Unprocessed,
        Claimed,
        Unclaimed,
        Successful,
        Unsuccessful,
        Failed,
        Fail,
        NotConnected,
        Reschedule,
        Rescheduled,
        Skipped,
        Finished,
        PissedOff
    }

    /// <summary>Where a dialer list or planned call comes from.</summary>
    public enum SourceDomain
    {
        CRM,
        PowerDialerList,
        PowerdialerCampaign,
        NonCompaignActivity
    }

    public static class StringLibrary
    {
        public const string DefaultPDLString = "Default";
        public const string AllOwnerString = "All";
    }
}
