namespace ALVORIA.CrmDataProvider.Helper
{
    public static class Definitions
    {
        /// <summary>
        /// How the program signs in to the CRM: Windows account on premise, claims through an IFD or
        /// ADFS, or an online organisation.
        /// </summary>
        public enum eCrmConnectionType
        {
            OnPremise = 0,
            IFD = 1,
            ADFS = 2,
            Online = 3
        }
    }
}
