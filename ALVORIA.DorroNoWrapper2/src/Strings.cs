/*
 * Gives the assembly's Strings resources as properties; each read asks the shared ResourceManager
 * by key, so the text follows the current UI culture.
 */
using System.Resources;

namespace ALVORIA.DorroNoWrapper2
{
    /// <summary>
    /// The texts of Strings.resx.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// The base name has to match the embedded resource's full name, or lookups throw.
        /// </summary>
        private static readonly ResourceManager resources = new ResourceManager("ALVORIA.DorroNoWrapper2.Strings", typeof(Strings).Assembly);

        internal static string MSG_TAPI_TEST_SUCCESS => resources.GetString("MSG_TAPI_TEST_SUCCESS");
        internal static string MSG_TAPI_TEST_FAIL => resources.GetString("MSG_TAPI_TEST_FAIL");
        internal static string ERR_FATALERROR => resources.GetString("ERR_FATALERROR");
        internal static string MSG_ERROR_CHOOSE_TAPI_LINE_FIRST => resources.GetString("MSG_ERROR_CHOOSE_TAPI_LINE_FIRST");
    }
}
