using System;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace ALVORIA.OCSWrapper
{
    /// <summary>
    /// Static helpers for COM event wiring, availability text conversion and showing errors.
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// Category names a contact subscribes to; the contact manager names the same ones.
        /// </summary>
        public const string StateCategoryName = "state";
        public const string ContactCardCategoryName = "InternalContactCardInfo";
        public const string AllContactsGroupName = "All Contacts";
        public const string exquiPhoneURLBase = "exqui";
        public const string exquiPhoneURLKey = "exqui";
        public const string DefaultInvalidPhone = "-";

        /// <summary>
        /// Adds the a sink to an event source
        /// </summary>
        /// <param name="source">Event source</param>
        /// <param name="sink">Sink to add</param>
        /// <param name="cookie">Returned marker for subseqent unadvisement</param>
        public static void Advise<T>(object source, T sink, out int cookie)
        {
            // The cast is outside the try. A source that is not a connection point container
            // throws InvalidCastException to the caller instead of being ignored.
            IConnectionPointContainer cpc = (IConnectionPointContainer)source;
            cookie = 0;

            Guid g = typeof(T).GUID;
            try
            {
                IConnectionPoint cp;
                cpc.FindConnectionPoint(ref g, out cp);
                cp.Advise(sink, out cookie);
            }
            catch
            {
                // Ignore
            }
        }

        /// <summary>
        /// Removes a sink from an event source.
        /// </summary>
        /// <param name="source">The event source</param>
        /// <param name="iCookie">The marker returned from Advise</param>
        public static void Unadvise<T>(object source, int iCookie)
        {
            IConnectionPointContainer cpc = (IConnectionPointContainer)source;

            Guid g = typeof(T).GUID;
            IConnectionPoint cp;
            cpc.FindConnectionPoint(ref g, out cp);
            cp.Unadvise(iCookie);
        }

        #region Parsing Utilities 

        /// <summary>
        /// Utility method to convert OCS constants into readable strings
        /// </summary>
        /// <param name="avail">The OCS availability value</param>
        /// <returns>The string of the availability (useful for logging)</returns>
        public static string AvailabilityIntToString(int avail)
        {
            if (avail < 3000)
            {
                return StringLookup.bu(544016186);
            }
            if (avail < 6000)
                return StringLookup.bu(544043267);

            if (avail < 9000)
            {
                return StringLookup.bu(544043283);
            }

            if (avail < 12000)
                return StringLookup.bu(544067356);

            // Values from 12000 through 17999 share one text, so 15500 and 12000 read the same.
            return avail < 18000 ? StringLookup.bu(544046824) : StringLookup.bu(544046786);
        }

        /// <summary>
        /// Returns the int representaion of the OCS connection state.
        /// </summary>
        /// <param name="avail">The string connection state</param>
        /// <returns>Hard-coded, but gets the job done.</returns>
        public static int AvailabilityStringToInt(string avail)
        {
            if (avail == StringLookup.bu(544043267))
                return 3500;
            if (avail == StringLookup.bu(544043283))
                return 6500;
            if (avail == StringLookup.bu(544067356))
                return 9500;
            if (avail == StringLookup.bu(544046824))
                return 15500;
            // This compares against a different string id than the one AvailabilityIntToString
            // returns for 18000 and up. A round trip of that bucket only gives 18500 if both ids
            // yield the same text.
            if (avail == StringLookup.bu(544066801))
                return 18500;
            return 0;
        }

        #endregion
     /// <summary>
     /// Often occuring Error Report method.
     /// </summary>
     /// <param name="errorString">The error message to be reported</param>
        public static void ReportError(string errorString)
        {
            // Blocks until the user closes the box. Call it on the UI thread, and the result is
            // not used.
            DialogResult di = MessageBox.Show(errorString);
        }

    }
}
