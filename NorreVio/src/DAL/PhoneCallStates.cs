namespace NorreVio.DAL
{
    /// <summary>State and status option values of the CRM phone call activity.</summary>
    internal enum phonecall_statecode
    {
        Open = 0
    }

    internal enum phonecall_statuscode
    {
        Open = 1
    }
}
