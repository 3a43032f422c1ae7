namespace ALVORIA.CrmDataProvider.Models
{
    /// <summary>
    /// Where a search for records looks: the current organisation or all known ones.
    /// </summary>
    public enum EntitySearchScopeEnum
    {
        CurrentAko = 0,
        AllAkos
    }

    /// <summary>
    /// How a search value is matched: whole value, start of the value or anywhere in it.
    /// </summary>
    public enum SearchTypes
    {
        Exact = 0,
        BeginsWith,
        Contains
    }
}
