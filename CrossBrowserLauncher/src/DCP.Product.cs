/*
 * Handles a DCP protocol link for printing. PrepareUrl decodes the link, removes the URL prefix
 * and keeps only a narrow set of characters. Perform writes that result as the PRINT value under
 * the per-user application registry root, creating the key path when it cannot be opened, then
 * starts the PrintInWord helper from the program folder, passing ButtonClickFix through unchanged.
 * InitializeDebugging sets the shared product and logging settings, which the other methods read
 * on entry. Failures are logged with their inner exceptions, then rethrown or swallowed according
 * to ThrowOnException.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Reflection;

namespace CrossBrowserLauncher
{
    using ALVORIA.CrmDataProvider.PerfectCoding;

    public class DCP : Product
    {
        /// <summary>
        /// Leaves ButtonClickFix at its default of false.
        /// </summary>
        public DCP()
        {
        }

        public DCP(bool clickFix)
        {
            ButtonClickFix = clickFix;
        }

        /// <summary>
        /// Read only by Perform, which passes it unchanged to PrintInWord.StartWord.
        /// </summary>
        public bool ButtonClickFix { get; set; }

        /// <summary>
        /// Returns the configured URI protocol name
        /// </summary>
        public override string UrlPrefix
        {
            get
            {
                // This is the same prefix DCP2 uses, so both classes accept the same links.
                // PrepareUrl removes every occurrence of it after decoding.
                return "mscrm-addons.dcp://";
            }
        }

        [MethodName("Perform")]
        public override void Perform(string parameter)
        {
            // The debugger exists only if debugging was active on entry, and every later log call
            // checks both conditions.
            IDebugger debugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive ? ALVORIA.CrmDataProvider.PerfectCoding.Debugger.UserDebugger.StartMemberDebugging("Perform") : null;
            try
            {
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("Access registry");
                }
                RegistryKey currentkey = null;
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    // The diagnostic reads have their own try, so a failure while gathering them
                    // is only logged and does not stop the registry write.
                    try
                    {
                        debugger.Information("Product: " + ALVORIA.CrmDataProvider.ManagedConnection.Instance.Product);
                        debugger.Information("ProductType: " + ALVORIA.CrmDataProvider.ManagedConnection.Instance.ProductType);
                        debugger.Information("registryroot: " + ALVORIA.CrmDataProvider.Helper.DPRessourceController.GetString("registryroot"));
                        debugger.Information("Access registry @" + ALVORIA.CrmDataProvider.DPController.DPRegistryController.ApplicationRegistryRootAppDataLow);
                        debugger.Information("Version: " + Assembly.GetExecutingAssembly().GetName().Version);
                    }
                    catch (System.Exception ex)
                    {
                        debugger.Information("debugging problem: " + ex.ToString());
                    }
                }

                // An exception while opening, such as missing write permission, is logged and
                // leaves currentkey null, which sends control to the create path below.
                try
                {
                    currentkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ALVORIA.CrmDataProvider.DPController.DPRegistryController.ApplicationRegistryRootAppDataLow, true);
                }
                catch (System.Exception ex)
                {
                    if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error("Opening appdatalow failed!", ex);
                    }
                }

                // Also reached when OpenSubKey returns null because the key does not exist.
                if (currentkey == null)
                {
                    if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("Try to create - Access registry cu is null");
                    }
                    // Starting from the HKEY_CURRENT_USER root, each node is created or opened in
                    // turn, and currentkey ends on the last one.
                    currentkey = Microsoft.Win32.Registry.CurrentUser;
                    if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("Try to create cu");
                    }
                    string[] nodes = ALVORIA.CrmDataProvider.DPController.DPRegistryController.ApplicationRegistryRootAppDataLow.Split(new char[] { '\'' });
                    if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("Try to create path " + ALVORIA.CrmDataProvider.DPController.DPRegistryController.ApplicationRegistryRootAppDataLow);
                    }
                    foreach (string node in nodes)
                    {
                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information("Try to create path step " + node);
                        }
                        // CreateSubKey opens an existing key instead of failing, so nodes of the
                        // path that already exist are simply reused.
                        currentkey = currentkey.CreateSubKey(node);
                    }
                }
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("Process and set key: " + currentkey + "/" + currentkey.Name);
                }
                // The prepared link is stored before printing starts. If PrepareUrl swallowed an
                // exception, an empty string is stored.
                currentkey.SetValue("PRINT", PrepareUrl(parameter));

                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("ButtonClickFix: " + this.ButtonClickFix);
                }
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("Start Print");
                }
                // The helper is given the directory of the running executable.
                PrintInWord printInWord = new PrintInWord(Application.StartupPath);
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("Call");
                }
                // A failure here reaches the outer catch after the PRINT value has already been
                // written.
                printInWord.StartWord(this.ButtonClickFix);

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
                    for (Exception ex = Ex.InnerException; ex != null; ex = ex.InnerException)
                    {
                        debugger.InnerError(ex);
                    }
                    debugger.LastException = Ex;
                }
                // With ThrowOnException off, Perform returns normally after logging.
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
                    // Closes the member scope on every exit, including a rethrow.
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
                // Keeps a '+' right after '=' as a literal plus. The next Replace turns every
                // remaining '+' into '00', so UrlDecode never sees a '+' and produces no spaces
                // from one.
                parameter = parameter.Replace("=+", "=00");
                // Worked example: 'id={a+b}&n=+1' becomes 'id={a+b}&n=001', then
                // 'id={a00b}&n=001', decodes unchanged, and the restore step gives
                // 'id={a00b}&n=+1'. A plus anywhere else therefore ends up as '00'.
                parameter = parameter.Replace("+", "00");
                // Percent sequences decode here. A space produced from '%20' is removed later by
                // the filter, so 'a%20b' ends as 'ab'.
                parameter = HttpUtility.UrlDecode(parameter);
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("encoded: " + parameter);
                }
                // Turns every '=00' in the decoded text into '=+'.
                parameter = parameter.Replace("=00", "=+");
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("remove " + UrlPrefix);
                }
                string result = parameter.Replace(UrlPrefix, "");
                // remove everything we can't need
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(@"regex [^0-9a-zA-Z\{?+&=;(%)}-]");
                }
                // This filter is narrower than CTI's: apart from letters and digits, only braces,
                // parentheses, ?, +, &, =, ;, % and - survive. Spaces, dots, slashes, underscores
                // and '#' are therefore dropped.
                result = Regex.Replace(result, @"[^0-9a-zA-Z\{?+&=;(%)}-]", String.Empty);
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
                // Returned when an exception is swallowed, for example when a null parameter makes
                // Replace throw.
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
                // Registers this run as the DCP product, with ProductType reset to the enum's
                // default.
                ALVORIA.CrmDataProvider.DPController.DPRegistryController.Product = ALVORIA.CrmDataProvider.Titan.Settings.eProduct.DCP;
                ALVORIA.CrmDataProvider.DPController.DPRegistryController.ProductType = default(ALVORIA.CrmDataProvider.Titan.Settings.eProductType);
                // Logs go to a DCP\log folder under the user's temp path, independent of the
                // installation path.
                ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebugFolderLocation = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DCP", "log");
                // Perform and PrepareUrl read this flag on entry, so only calls made after this
                // assignment are logged.
                ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive = DebuggingEnabled;
                ALVORIA.CrmDataProvider.PerfectCoding.Debugger.UserDebugger.DebugFileName = "debugcbl.log";
            }
            catch (System.Exception ex)
            {
                // Setup errors are shown in a message box and not rethrown, and the statements
                // after the failing one are skipped.
                MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
