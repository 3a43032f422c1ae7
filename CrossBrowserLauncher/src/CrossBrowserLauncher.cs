/*
 * Runs the whole launcher inside the form's constructor. Command-line arguments either register or
 * remove a URL protocol handler, or pick a Product through Factory and hand it the first argument.
 * Any exception is shown in a message box before the process exits.
 */
using Microsoft.Win32;
using System;
using System.Reflection;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.PerfectCoding;

namespace CrossBrowserLauncher
{
    /// <summary>
    /// the main class
    /// </summary>
    public partial class CrossBrowserLauncher : Form
    {
        public static bool devDebug = false;

        private Product product;

        /// <summary>
        /// the constructor
        /// </summary>
        /// <param name="args">
        /// the application cmd parameters
        /// </param>
        public CrossBrowserLauncher(string[] args)
        {
            try
            {
                this.Hide();
                InitializeComponent();

                // "/debug" may appear at any position and only sets the static flag, but it still
                // counts toward the argument total that Factory.Initialize checks.
                foreach (string argument in args)
                {
                    if (argument == "/debug")
                        devDebug = true;
                }

                if (args.Length >= 1)
                {
                    switch (args[0])
                    {
                        case "/install":
                            // "/install" and "/uninstall" read args[1], so with a single argument
                            // the index throws and the catch shows its message.
                            UrlProtocolHelper.Install(args[1]);
                            UrlProtocolHelper.DisableWarnOnOpen(args[1]);
                            break;

                        case "/uninstall":
                            UrlProtocolHelper.UnInstall(args[1]);
                            UrlProtocolHelper.EnableWarnOnOpen(args[1]);
                            break;

                        default:
                            product = Factory.Initialize(args);
                            product.InitializeDebugging();
                            product.Perform(args[0]);

                            break;
                    }
                }
            }
            catch (Exception exep)
            {
                MessageBox.Show(exep.Message);
            }
            finally
            {
                // When this constructor is called from code in the launcher's own assembly, the
                // process ends here with exit code 0, even after an error, so the form never stays
                // open.
                if (Assembly.GetCallingAssembly() == Assembly.GetExecutingAssembly())
                {
                    Environment.Exit(0);
                }
            }
        }     
    }
}
