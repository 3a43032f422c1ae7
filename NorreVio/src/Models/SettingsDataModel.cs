namespace NorreVio.Models
{
    /// <summary>The settings set a dial-out record is shown with.</summary>
    public class SettingsDataModel
    {
    }
}
