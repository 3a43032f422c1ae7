/*
 * Handles a CTI protocol link. PrepareUrl percent-decodes the link, removes the URL prefix and
 * filters the remaining characters. Perform stores that result as the CallOut value of an
 * OutBoundCall key under the per-user application registry root. InitializeDebugging sets the
 * shared product and logging settings. The other two methods read DebuggingIsActive when they are
 * entered, so only calls made after InitializeDebugging are logged. Both methods log any exception
 * with its inner chain, then rethrow it or swallow it depending on the global ThrowOnException
 * flag.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using Microsoft.Win32;
namespace CrossBrowserLauncher
{
    using ALVORIA.CrmDataProvider.PerfectCoding;

    public class CTI : Product
    {
        /// <summary>
        /// Returns the configured URI protocol name
        /// </summary>
        public override string UrlPrefix
        {
            get
            {
                // PrepareUrl removes every occurrence of this prefix after percent-decoding, so a
                // prefix that arrives percent-encoded is removed as well.
                return "mscrm-addons.cti://";
            }
        }

        [MethodName("Perform")]
        public override void Perform(string parameter)
        {
            // The debugger is created only when debugging is active on entry, and every later log
            // call checks both the flag and null, so nothing is logged if the flag is switched on
            // partway through a call.
            IDebugger debugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive ? ALVORIA.CrmDataProvider.PerfectCoding.Debugger.UserDebugger.StartMemberDebugging("Perform") : null;
            try
            {
                // The key is opened writable so a subkey can be created beneath it. OpenSubKey
                // returns null when the key is absent, and because there is no fallback here, that
                // case ends in the catch block below.
                Microsoft.Win32.RegistryKey currentkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ALVORIA.CrmDataProvider.DPController.DPRegistryController.ApplicationRegistryRootAppDataLow, true);
                // CreateSubKey opens OutBoundCall if it already exists, so repeated calls reuse
                // the same key and overwrite its CallOut value.
                currentkey = currentkey.CreateSubKey("OutBoundCall");
                // PrepareUrl returns an empty string when it swallows an exception, and in that
                // case an empty CallOut value is written.
                currentkey.SetValue("CallOut", PrepareUrl(parameter));
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished");
                }
            }
            catch (Exception Ex)
            {
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(Ex);
                    // Follows the InnerException chain so each nested cause is logged, outermost
                    // first.
                    for (Exception ex = Ex.InnerException; ex != null; ex = ex.InnerException)
                    {
                        debugger.InnerError(ex);
                    }
                    debugger.LastException = Ex;
                }
                // With ThrowOnException off, the failure is only logged and Perform returns
                // normally, so the caller cannot tell that the value was not written.
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.ThrowOnException)
                {
                    throw Ex;
                }
                else if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("ExceptionHandling returning");
                }
            }
            finally
            {
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    // Runs on every exit path, including a rethrow, and closes the member scope
                    // opened on entry.
                    debugger.StopMemberDebugging();
                }
            }
        }

        [MethodName("PrepareUrl")]
        public override string PrepareUrl(string parameter)
        {
            IDebugger debugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive ? ALVORIA.CrmDataProvider.PerfectCoding.Debugger.UserDebugger.StartMemberDebugging("PrepareUrl") : null;
            try
            {
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(parameter);
                }

                // Shields a '+' directly after '=' from UrlDecode, which would turn it into a
                // space. For example 'n=+43%201' becomes 'n=0043%201', decodes to 'n=0043 1', and
                // the Replace after decoding restores 'n=+43 1'.
                parameter = parameter.Replace("=+", "=00");
                // Every other '+' becomes a space here, and %xx sequences become their characters.
                parameter = HttpUtility.UrlDecode(parameter);
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("encoded: " + parameter);
                }
                parameter = parameter.Replace("=00", "=+");
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("remove " + UrlPrefix);
                }
                string result = parameter.Replace(UrlPrefix, "");
                // remove everything we can't need
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(@"regex [^0-9a-zA-Z\ #_/.{?+&=;(%)}-]"); 
                }
                // Drops every character outside letters, digits, space, #, _, /, ., braces,
                // parentheses, ?, +, &, =, ;, % and -. Continuing the example, 'n=+43 1' passes
                // unchanged, while a decoded quote or comma would be removed.
                result = Regex.Replace(result, @"[^0-9a-zA-Z\ #_/.{?+&=;(%)}-]", String.Empty); // fix loss of space and underscores and regular dots
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("new: " + result);
                }

                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished");
                }
                return result;
            }
            catch (Exception Ex)
            {
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(Ex);
                    for (Exception ex = Ex.InnerException; ex != null; ex = ex.InnerException)
                    {
                        debugger.InnerError(ex);
                    }
                    debugger.LastException = Ex;
                }
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.ThrowOnException)
                {
                    throw Ex;
                }
                else if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("ExceptionHandling returning");
                }
                // A swallowed failure, such as a null parameter making Replace throw, yields an
                // empty string rather than null.
                return "";
            }
            finally
            {
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Use this to implement as many debugging options as you like.
        /// </summary>
        public override void InitializeDebugging()
        {
            try
            {
                ALVORIA.CrmDataProvider.DPController.DPRegistryController.Product = ALVORIA.CrmDataProvider.Titan.Settings.eProduct.CTI;
                // ProductType is reset to the enum's default value.
                ALVORIA.CrmDataProvider.DPController.DPRegistryController.ProductType = default(ALVORIA.CrmDataProvider.Titan.Settings.eProductType);
                try
                {
                    // If resolving the installation path throws, logs go to a log folder next to
                    // the running executable instead.
                    ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebugFolderLocation = System.IO.Path.Combine(ALVORIA.CrmDataProvider.DPController.DPRegistryController.ApplicationInstallationPath, "log");
                }
                catch (Exception)
                {
                    ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebugFolderLocation = System.IO.Path.Combine(Application.StartupPath, "log");
                }
                // Perform and PrepareUrl check this flag on entry, so only calls that start after
                // this assignment create a debugger.
                ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive = DebuggingEnabled;
                ALVORIA.CrmDataProvider.PerfectCoding.Debugger.UserDebugger.DebugFileName = "debugcbl.log";
            }
            catch (System.Exception ex)
            {
                // Any setup failure is shown in a message box and otherwise ignored, and the
                // assignments after the failing one are skipped.
                MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
