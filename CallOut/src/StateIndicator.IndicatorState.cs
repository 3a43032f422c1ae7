public sealed partial class StateIndicator
{
    /// <summary>The value is the index of the state's image in the image list.</summary>
    public enum IndicatorState
    {
        DONE,
        UNDONE,
        SKIPPED,
        ERROR
    }
}
