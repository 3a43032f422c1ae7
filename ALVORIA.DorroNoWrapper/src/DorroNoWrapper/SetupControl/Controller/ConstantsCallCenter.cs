namespace ProviderInterface
{
    public static class ConstantsCallCenter
    {
        /// <summary>The window parameter used when none can be read; its original value is not known.</summary>
        public const string windowParameter = "";
    }
}
