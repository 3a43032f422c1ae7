/*
 * Starts the tray application. The static constructor initializes the dispatcher helper and sets
 * the thread and localization culture from the CRM user language before any instance code runs.
 * InitApplication then hooks assembly resolution, binds the Taskbar resource to the shared main
 * view model and opens the startup window. The resolve handler looks for two phone client
 * interface libraries under the Extensions folder of the install directory, which it reads from
 * the registry. The tray click and context menu handlers cast their sender's DataContext to
 * MainViewModel, which relies on the DataContext that InitApplication sets.
 */
namespace NorreVio
{
    using System;
    using System.Windows;
    using System.Reflection;
    using NorreVio.Classes;
    using NorreVio.Controller;
    using GalaSoft.MvvmLight.Threading;
    using System.Xml.Serialization;
    using ALVORIA.CrmDataProvider.DPController;

    /// <summary>
    /// Is the basic class witch is used at Startupx.
    /// </summary>
    /// <seealso cref="System.Windows.Application" />
    public partial class App
    {
        /// <summary>
        /// Initializes the <see cref="App"/> class.
        /// </summary>
        static App()
        {
            //Init DispatcherHelper --> must be first call, before take a look at the ClassInitializeRule
            DispatcherHelper.Initialize();
            //Init Language --> CrmSetting --> ClassIntializeRule --> CultureCode of the app
            loadLanguageFile();
        }

        /// <summary>
        /// Initializes the application.
        /// </summary>
        public void InitApplication()
        {
            // @see this.CurrentDomain_AssemblyResolve
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(this.CurrentDomain_AssemblyResolve);
            // The resolve handler is registered before this point, so assembly loads triggered
            // from here on can already reach it. FindResource throws
            // ResourceReferenceKeyNotFoundException when no resource is keyed Taskbar.
            var taskbarIcon = (Hardcodet.Wpf.TaskbarNotification.TaskbarIcon)FindResource("Taskbar");
            // TaskbarIcon_TrayLeftMouseUp and CmMenu_Opened cast their sender's DataContext to
            // MainViewModel, so they rely on this assignment.
            taskbarIcon.DataContext = ViewModel.ViewModelLocator.MainStatic;
            // The view model receives the control before SetTaskbarIcon and OpenStartupWindow are
            // called on it.
            ViewModel.ViewModelLocator.MainStatic.TaskbarIconControl = taskbarIcon;
            ViewModel.ViewModelLocator.MainStatic.SetTaskbarIcon();
            ViewModel.ViewModelLocator.MainStatic.OpenStartupWindow();
        }

        /// <summary>
        /// Currents the domain assembly resolve.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ResolveEventArgs"/> instance containing the event data.</param>
        /// <returns></returns>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // This check must come first because every name containing IPHONECLIENT also contains
            // PHONECLIENT. This branch always returns, so such names never reach the second
            // branch. Both parts are compared case-insensitively.
            if (args.Name.ToUpper().Contains("IPHONECLIENT")
                && args.Name.ToUpper().Contains("INTERFACE"))
            {
                // The current-user value is tried first, and the local machine value is used only
                // when it is null or empty.
                string path = RegistryController.Instance.ReadRegistryKey("installDir",
                    DPRegistryController.ApplicationRegistryRoot);
                if (String.IsNullOrEmpty(path))
                {
                    path = RegistryController.Instance.ReadRegistryLMKey("installDir",
                        DPRegistryController.ApplicationRegistryRoot);
                }
                // The install directory is expected to end with a separator, so "C:\Prog\" becomes
                // C:\Prog\Extensions\Interfaces\IPhoneClient.dll. If both reads give null,
                // concatenation yields the relative "Extensions\", which LoadFile rejects with an
                // exception that the catch turns into null.
                path += "Extensions\\";
                try
                {
                    Assembly foundAssembly = Assembly.LoadFile(path + "Interfaces\\IPhoneClient.dll");
                    return foundAssembly;
                }
                catch (System.Exception e)
                {
                    // A load failure here is not logged, and returning null lets the runtime
                    // report the original load failure.
                    return null;
                }
            }
            // Unlike the first check, "Interface" is matched case-sensitively here, while
            // PHONECLIENT is matched on the upper-cased name.
            if (args.Name.ToUpper().Contains("PHONECLIENT")
                && args.Name.Contains("Interface"))
            {
                string path = RegistryController.Instance.ReadRegistryKey("installDir",
                    DPRegistryController.ApplicationRegistryRoot);
                if (String.IsNullOrEmpty(path))
                {
                    path = RegistryController.Instance.ReadRegistryLMKey("installDir",
                        DPRegistryController.ApplicationRegistryRoot);
                }
                path += "Extensions\\";
                try
                {
                    Assembly foundAssembly = Assembly.LoadFile(path + "PhoneClientInterface.dll");
                    return foundAssembly;
                }
                catch (Exception e)
                {
                    // After logging, control falls through to the final null return.
                    UIController.Instance.DebugMsgForce("Fehler beim Laden der UMTS Klasse:\r\n" + e.Message + "\r\n" + e.StackTrace);
                }
            }

            // Names matching neither pattern are not resolved here.
            return null;
        }

        /// <summary>
        /// Loads the language file.
        /// </summary>
        private static void loadLanguageFile()
        {
            string culture = null;
            try
            {
                // Der mitgegebene Parameter für die Sprache
                culture = UIController.Instance.ManagedConnection.CRMLocalizedUserLanguage;
                // A null or empty CRM user language falls back to de-DE.
                if (string.IsNullOrEmpty(culture))
                {
                    // Falls der Parameter für die Sprache leer ist, wird deutsch verwendet.
                    culture = "de-DE";
                }

                try
                {
                    // GetCultureInfo throws CultureNotFoundException for unknown names, which is
                    // caught below, and in that case the thread cultures stay as they were.
                    System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(culture);
                    if (cultureInfo != null)
                    {
                        WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.Culture =
                            cultureInfo;
                        System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
                        System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
                    }
                }
                catch (Exception ex)
                {
                    // The variable culture keeps its original value after this catch, so
                    // Localization below receives the same name.
                    UIController.Instance.DebugMsgForce("CultureControllerException: Kultur duch (de-DE) ersetzt: " + culture);
                }

                // The localization resources are built from the culture string whether or not
                // setting the cultures above succeeded.
                var mylocal = new Classes.Localization(culture);
                WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.RecourceDictionary = mylocal.LocalizationRexourceList;
            }
            catch (Exception e)
            {
                // Any failure while reading the language or building the resources is only logged,
                // and startup continues.
                UIController.Instance.DebugMsgForce("Die Sprache konnte nicht festgelegt werden:\r\n" + e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// A left click runs ShowBalloonCommand with the parameter "TrayIconClick".
        /// </summary>
        private void TaskbarIcon_TrayLeftMouseUp(object sender, RoutedEventArgs e)
        {
            ((ViewModel.MainViewModel)((FrameworkElement)sender).DataContext).ShowBalloonCommand.Execute("TrayIconClick");
        }

        private void CmMenu_Opened(object sender, RoutedEventArgs e)
        {
            ViewModel.MainViewModel dataContext = (ViewModel.MainViewModel)((FrameworkElement)sender).DataContext;
            // The value is refreshed each time the menu opens. It is set to empty when the
            // clipboard holds no text, so text from an earlier opening is not kept.
            if (Clipboard.ContainsText())
            {
                dataContext.ClipbordText = Clipboard.GetText().Trim();
            }
            else
            {
                dataContext.ClipbordText = string.Empty;
            }
        }
    }
}
