namespace NorreVio.Classes
{
    /// <summary>Entities whose attribute lists the call item reads through the cache.</summary>
    public enum FilteredEntityName
    {
        Incident
    }
}
