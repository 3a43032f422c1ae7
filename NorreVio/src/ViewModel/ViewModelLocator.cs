namespace NorreVio.ViewModel
{
    /// <summary>
    /// Holds the one main view model of the application.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Name of the string table the forms take their texts from.
        /// </summary>
        public const string STR_FORMSTRINGTABLE = "FormStringTable";

        private static MainViewModel _main;

        public static MainViewModel MainStatic
        {
            get { return _main ?? (_main = new MainViewModel()); }
        }

        public static MainViewModel _Main
        {
            get { return MainStatic; }
        }
    }
}
