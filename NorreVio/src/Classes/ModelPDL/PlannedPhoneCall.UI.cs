namespace NorreVio.Classes.ModelPDL
{
    /// <summary>
    /// State of a phone call activity in the CRM (its statecode).
    /// </summary>
    public enum ActivityStateCode
    {
        StateActive = 0,
        StateCompleted = 1,
        StateCanceled = 2,
    }

    public partial class PlannedPhoneCall
    {
        public ActivityStateCode ActivityStateCode { get; set; }
    }
}
