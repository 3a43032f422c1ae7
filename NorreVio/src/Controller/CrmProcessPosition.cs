namespace NorreVio.Controller
{
    /// <summary>
    /// How the CRM root page window is shown.
    /// </summary>
    public enum CrmProcessPosition
    {
        ShowRegular,
        ShowBackground,
        ShowOnTop
    }
}
