namespace ALVORIA.LyncWrapper2013
{
    /// <summary>
    /// Helper of a Lync 2013 wrapper; it keeps the wrapper it serves.
    /// </summary>
    internal class HelperLyncWrapper
    {
        private readonly Lync2013Wrapper wrapper;

        public HelperLyncWrapper()
        {
        }

        public HelperLyncWrapper(Lync2013Wrapper wrapper)
        {
            this.wrapper = wrapper;
        }
    }
}
