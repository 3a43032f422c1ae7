namespace ALVORIA.CrmDataProvider.ListMenuControl.Interfaces
{
    /// <summary>
    /// An entry of a list menu that the user can click and select.
    /// </summary>
    public interface IClickable
    {
        bool IsSelected { get; set; }
    }
}
