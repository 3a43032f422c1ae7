/*
 * Drives Word through late-bound reflection to press a toolbar button chosen by its Tag, and picks
 * which Product to run from command-line arguments. PrintInWord loads the Word interop and Office
 * core assemblies from a folder. StartWord then registers a COM message filter, creates and shows
 * Word, activates it with retries, searches the toolbar for the button and executes it, and
 * finally revokes the filter. When no button ran, a registry flag is written instead. Factory maps
 * the link scheme or second argument to DCP, DCP2 or CTI, reading registry switches for the DCP
 * case.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows.Forms;
using ALVORIA.Controller;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.PerfectCoding;

namespace CrossBrowserLauncher
{
    /// <summary>
    /// Class which holds few implementation of the COM IMessageFilter.
    /// </summary>
    public class MessageFilter : IOleMessageFilter
    {
        /// <summary>
        /// Registers an IMessageFilter to handle concurrency issues between 2 COM objects
        /// </summary>
        /// <param name="newFilter">thew new filter for the COM object</param>
        /// <param name="oldFilter">the old filter for the 'outdated' COM object</param>
        /// <returns>0 : Success; NegativeValue : if failed</returns>
        [DllImport("Ole32.dll")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);

        /// <summary>
        /// Registers the message filter
        /// </summary>
        public static void Register()
        {
            // The filter applies to the calling thread, so Register and Revoke must run on the
            // thread that makes the Word calls, as StartWord does. The returned HRESULT and the
            // previous filter are not used.
            IOleMessageFilter newFilter = new MessageFilter();
            IOleMessageFilter oldFilter = null;
            int hr = CoRegisterMessageFilter(newFilter, out oldFilter);
        }

        /// <summary>
        /// Revokes the registered message filter
        /// </summary>
        public static void Revoke()
        {
            // Passing null removes the current filter rather than reinstating the one that
            // Register replaced.
            IOleMessageFilter oldFilter = null;
            int hr = CoRegisterMessageFilter(null, out oldFilter);
        }

        #region IOleMessageFilter Members

        /// <summary>
        /// handles incoming call to the COM object
        /// </summary>
        /// <param name="dwCallType"></param>
        /// <param name="hTaskCaller"></param>
        /// <param name="dwTickCount"></param>
        /// <param name="lpInterfaceInfo"></param>
        /// <returns></returns>
        int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
        {
            //Return the flag SERVERCALL_ISHANDLED.
            return (int)SERVERCALL.ISHANDLED;
        }

        /// <summary>
        /// handles a retry in case of an exception
        /// </summary>
        /// <param name="hTaskCallee"></param>
        /// <param name="dwTickCount"></param>
        /// <param name="dwRejectType"></param>
        /// <returns></returns>
        int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            // COM calls this when Word rejects a call, for example while it is busy. For a
            // retry-later rejection, a return value from 0 to 99 asks COM to resend the call; -1
            // for any other reject type makes the original call fail with an error in the caller.
            if ((SERVERCALL)dwRejectType == SERVERCALL.RETRYLATER)
            {
                // Retry immediatetly return 99 (RETRY_MAX)
                return 99;
            }

            // Cancel the call.
            return -1;
        }

        /// <summary>
        /// pending messages handler
        /// </summary>
        /// <param name="hTaskCallee"></param>
        /// <param name="dwTickCount"></param>
        /// <param name="dwPendingType"></param>
        /// <returns></returns>
        int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            // Return the flag PENDINGMSG_WAITDEFPROCESS
            return (int)PENDINGMSG.WAITDEFPROCESS;
        }

        #endregion IOleMessageFilter Members
    }

    /// <summary>
    /// Holds the two loaded assemblies and the Word application object between calls. The
    /// constructor must run first, then StartWord, which fills ApplicationClass and uses all three
    /// fields.
    /// </summary>
    internal class PrintInWord
    {
        /// <summary>
        /// Used both to create the application object and to look up its type by name.
        /// </summary>
        private Assembly WordInterop;
        private Assembly OfficeCore;
        /// <summary>
        /// The late-bound Word application, set by StartWord; the helper methods call ToString on
        /// it, so they fail while it is still null.
        /// </summary>
        private object ApplicationClass;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrintInWord"/> class.
        /// </summary>
        /// <param name="startPath">the start path.</param>
        [MethodName("PrintInWord")]
        public PrintInWord(string startPath)
        {
            // Each method here follows the same pattern: a debug scope opens only when debugging
            // is active and closes in finally, and every log call checks ID again.
            IDebugger ID = null;
            if (Debugger.DebuggingIsActive)
                ID = Debugger.UserDebugger.StartMemberDebugging("PrintInWord");

            // There is no catch, so a missing DLL in startPath makes LoadFile throw to the caller;
            // finally only closes the debug scope.
            try
            {
                this.WordInterop = Assembly.LoadFile(System.IO.Path.Combine(startPath, "Microsoft.Office.Interop.Word.dll"));
                if (Debugger.DebuggingIsActive && ID != null) ID.Information("Word Interop loaded");

                this.OfficeCore = Assembly.LoadFile(System.IO.Path.Combine(startPath, "OFFICE.dll"));
                if (Debugger.DebuggingIsActive && ID != null) ID.Information("Word Office loaded");
                if (Debugger.DebuggingIsActive && ID != null) ID.Information("finished");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && ID != null) ID.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Counts failed Activate attempts on this instance and is never reset, so all ActivateWord
        /// calls on the same object share the retry budget.
        /// </summary>
        private int ActivateCounter = 0;

        /// <summary>
        /// Compared with each button's Tag by exact, case-sensitive string equality, so it must
        /// match the Tag character for character.
        /// </summary>
        private string openTemplateTag = "MenuOpenTemnplate";

        [MethodName("StartWord")]
        public void StartWord(bool useClickFix)
        {
            IDebugger ID = null;
            if (Debugger.DebuggingIsActive)
                ID = Debugger.UserDebugger.StartMemberDebugging("StartWord");
            try
            {
                if (Debugger.DebuggingIsActive && ID != null) ID.Information("Register Message Filter");
                // Registered before Word is created, so that retry-later rejections from Word
                // during the following calls are resent through MessageFilter.
                MessageFilter.Register();

                if (Debugger.DebuggingIsActive && ID != null) ID.Information("Create Instance");
                // Assembly.CreateInstance returns null when the type name is not found, and the
                // next step then fails when it calls ToString on the field.
                this.ApplicationClass = this.WordInterop.CreateInstance("Microsoft.Office.Interop.Word.ApplicationClass");

                if (Debugger.DebuggingIsActive && ID != null) ID.Information("Make Word visible");
                this.MakeWordVisible();

                if (Debugger.DebuggingIsActive && ID != null) ID.Information("Activate Word");
                this.ActivateWord();

                if (Debugger.DebuggingIsActive && ID != null) ID.Information("Start Merge Process");
                // SearchAndHitOpenTemplateButton catches its own errors, so once it is reached,
                // Revoke also runs.
                this.SearchAndHitOpenTemplateButton(useClickFix);

                if (Debugger.DebuggingIsActive && ID != null) ID.Information("Revoke Message Filter");
                MessageFilter.Revoke();

                if (Debugger.DebuggingIsActive && ID != null) ID.Information("finished");
            }
            catch (Exception exc)
            {
                // Failures are only logged, not rethrown, so the caller cannot tell whether Word
                // started.
                if (Debugger.DebuggingIsActive && ID != null) ID.Error(exc);
            }
            finally
            {
                if (Debugger.DebuggingIsActive && ID != null) ID.StopMemberDebugging();
            }
        }

        [MethodName("MakeWordVisible")]
        private void MakeWordVisible()
        {
            IDebugger ID = null;
            if (Debugger.DebuggingIsActive)
                ID = Debugger.UserDebugger.StartMemberDebugging("StartWord");

            try
            {
                // One exception object serves both failure branches below: a type not found by
                // name, or a type without a Visible property.
                Exception notfoundException = new Exception("property/class not found");

                if (Debugger.DebuggingIsActive && ID != null) ID.Information("Get Type");
                // The type is looked up by the instance's string form, which must equal a type
                // name in the interop assembly; otherwise GetType returns null and the method
                // throws.
                Type applicationType = this.WordInterop.GetType(this.ApplicationClass.ToString());

                if ((applicationType != null))
                {
                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("Get Property Visible");
                    PropertyInfo visibleProperty = applicationType.GetProperty("Visible");

                    if ((visibleProperty != null))
                    {
                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("Set Property Visible");
                        // The null index argument fits a non-indexed property; true shows the Word
                        // window.
                        visibleProperty.SetValue(this.ApplicationClass, true, null);
                    }
                    else
                    {
                        throw notfoundException;
                    }
                }
                else
                {
                    throw notfoundException;
                }

                if (Debugger.DebuggingIsActive && ID != null) ID.Information("finished");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && ID != null) ID.StopMemberDebugging();
            }
        }

        [MethodName("ActivateWord")]
        private void ActivateWord()
        {
            IDebugger ID = null;
            if (Debugger.DebuggingIsActive)
                ID = Debugger.UserDebugger.StartMemberDebugging("ActivateWord");

            try
            {
                if (Debugger.DebuggingIsActive && ID != null) ID.Information("Get Type");
                Type applicationType = this.WordInterop.GetType(this.ApplicationClass.ToString());

                if (applicationType != null)
                {
                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("Get Methode Activate");
                    MethodInfo methodActivate = applicationType.GetMethod("Activate");

                    if (methodActivate != null)
                    {
                        if (Debugger.DebuggingIsActive && ID != null) ID.Information(methodActivate.Name);

                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("Execute Activate");

                        // Each failure waits 2.5 seconds and calls this method again. Trace:
                        // failures at counter values 0 to 5 each increment it and retry, so the
                        // seventh failed attempt finds 6 > 5 and rethrows. That is at most seven
                        // attempts and about 15 seconds of waiting.
                        try
                        {
                            methodActivate.Invoke(this.ApplicationClass, null);
                        }
                        catch (Exception ex)
                        {
                            if (this.ActivateCounter > 5)
                            {
                                throw ex;
                            }
                            else
                            {
                                this.ActivateCounter++;
                                Thread.Sleep(2500);
                                // The recursive call runs its own try. When it succeeds, this
                                // frame continues to the success log and return. When it rethrows,
                                // the exception leaves this catch block and propagates up through
                                // every frame to StartWord.
                                this.ActivateWord();
                            }
                        }

                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("Activate done");
                        return ;
                    }
                }

                // if it continiues here then an error occured
                if (Debugger.DebuggingIsActive && ID != null) ID.Information("Throw exception - method/class not found");
                // Reached when the type lookup returns null or the type has no Activate method; a
                // successful Activate returns earlier.
                throw new Exception("method/class not found");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && ID != null) ID.StopMemberDebugging();
            }
        }

        [MethodName("SearchAndHitOpenTemplateButton")]
        private void SearchAndHitOpenTemplateButton(bool useClickFix)
        {
            IDebugger ID = null;
            if (Debugger.DebuggingIsActive)
                ID = Debugger.UserDebugger.StartMemberDebugging("SearchAndHitOpenTemplateButton");

            // Set only just before the early return after Execute; the block after the search
            // checks it to decide on the registry fallback.
            bool hasExecuted = false;

            try
            {

                // Any exception in the whole search, including a failed cast to IEnumerable, lands
                // in the catch below and falls through to the fallback instead of ending the
                // method.
                try
                {
                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("Initialize Types");
                    // A missing name makes GetType return null; GetPropertyValue then gives null
                    // for reads through that type, because its try catches the resulting error.
                    Type t_CommandBar = this.OfficeCore.GetType("Microsoft.Office.Core.CommandBar");
                    Type t_CommandBarButton = this.OfficeCore.GetType("Microsoft.Office.Core.CommandBarButton");
                    Type t_CommandBarPopup = this.OfficeCore.GetType("Microsoft.Office.Core.CommandBarPopup");
                    Type t_CommandBarControls = this.OfficeCore.GetType("Microsoft.Office.Core.CommandBarControls");
                    Type t_CommandBarControl = this.OfficeCore.GetType("Microsoft.Office.Core.CommandBarControl");
                    Type t_CommandBars = this.OfficeCore.GetType("Microsoft.Office.Core.CommandBarsClass");



                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("Get toolbarname");
                    // The toolbar name comes from the embedded resource table under the key
                    // "toolbar" and is compared with each bar's Name by exact equality.
                    string toolbarName = RessourceController.GetString("toolbar");
                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("Get toolbarname: " + toolbarName);

                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("get type");
                    Type applicationType = this.WordInterop.GetType(this.ApplicationClass.ToString());

                    // With useClickFix the whole toolbar search is skipped, so hasExecuted stays
                    // false and the registry fallback then runs.
                    if ((applicationType != null) && !useClickFix)
                    {
                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("Get CommandBars");
                        // A null result or a non-enumerable object fails the is-check below, and
                        // the search ends without any Execute.
                        object commandbars = this.GetPropertyValue(applicationType, "CommandBars", this.ApplicationClass);

                        if (commandbars is IEnumerable)
                        {
                            if (Debugger.DebuggingIsActive && ID != null) ID.Information("iterate CommandBars");
                            IEnumerable cbenum = (IEnumerable)commandbars;

                            // Protection is read before Name for each bar. GetPropertyValue
                            // returns null instead of throwing on a failed read, so the null
                            // checks below are what pass over unreadable bars, controls and
                            // buttons.
                            foreach (object commandbar in cbenum)
                            {
                                if (Debugger.DebuggingIsActive && ID != null) ID.Information("Get Name");
                                object protect = null;
                                try
                                {
                                    protect = this.GetPropertyValue(t_CommandBar, "Protection", commandbar);
                                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("commandbar protection: " + protect.ToString());
                                }
                                catch (Exception ex)
                                {
                                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("commandbar could not be read: " + ex.Message);
                                    continue;
                                }

                                object name = null;
                                try
                                {
                                    name = this.GetPropertyValue(t_CommandBar, "Name", commandbar);
                                }
                                catch (Exception ex)
                                {
                                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("commandbar could not be read: " + ex.Message);
                                    continue;
                                }

                                if (name != null)
                                {
                                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("name: " + name.ToString());
                                    // Only the first bar whose Name matches is searched; the break
                                    // below leaves the bar loop whether or not a button was found.
                                    if (name.ToString() == toolbarName)
                                    {
                                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("Toolbar found");

                                        object controls = null;
                                        try
                                        {
                                            controls = this.GetPropertyValue(t_CommandBar, "Controls", commandbar);
                                        }
                                        catch (Exception ex)
                                        {
                                            if (Debugger.DebuggingIsActive && ID != null) ID.Information("controls could not be read: " + ex.Message);
                                            continue;
                                        }

                                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("iterate controls");
                                        if (controls != null)
                                        {
                                            if (Debugger.DebuggingIsActive && ID != null) ID.Information("controls is not null");
                                            // The cast throws if Controls is not enumerable, and
                                            // the outer catch turns that into the fallback.
                                            var cs = (IEnumerable)controls;

                                            // Each control of the toolbar is treated as a popup
                                            // menu whose own Controls are read through the
                                            // CommandBarPopup type. The search therefore covers
                                            // two levels: toolbar controls, then their menu items.
                                            foreach (object popupobj in cs)
                                            {
                                                if (Debugger.DebuggingIsActive && ID != null) ID.Information("get buttons");
                                                object popupname = null;

                                                // This block only logs accName and Protection for
                                                // diagnosis; its results are not used for matching.
                                                if (Debugger.DebuggingIsActive && ID != null)
                                                {
                                                    try
                                                    {
                                                        popupname = this.GetPropertyValue(t_CommandBarControl, "accName", popupobj);
                                                        ID.Information("commandbarpopup accname: " + popupname.ToString());
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        ID.Information("commandbar accname: " + ex1.Message);
                                                    }

                                                    object protect1 = null;
                                                    try
                                                    {
                                                        protect1 = this.GetPropertyValue(t_CommandBar, "Protection", popupobj);
                                                        ID.Information("commandbar protection: " + protect1.ToString());
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        ID.Information("commandbar protection: " + ex1.Message);
                                                    }
                                                }

                                                object buttons = null;
                                                try
                                                {
                                                    // The property is taken from CommandBarPopup, not
                                                    // from the control's runtime type; a read that fails
                                                    // on a control gives null, and that control is
                                                    // skipped.
                                                    buttons = this.GetPropertyValue(t_CommandBarPopup, "Controls", popupobj);
                                                }
                                                catch (Exception ex)
                                                {
                                                    if (Debugger.DebuggingIsActive && ID != null) ID.Error("controls could not be read: ", ex);
                                                    continue;
                                                }

                                                if (Debugger.DebuggingIsActive && ID != null) ID.Information("iterate buttons");
                                                if (buttons != null)
                                                {
                                                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("buttons is not null");
                                                    var buttonsenum = (IEnumerable)buttons;

                                                    foreach (object button in buttonsenum)
                                                    {
                                                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("get button");

                                                        object buttontext = null;
                                                        try
                                                        {
                                                            // Matching uses the Tag property, not the caption,
                                                            // so changing the visible text does not affect the
                                                            // search.
                                                            buttontext = this.GetPropertyValue(t_CommandBarControl, "Tag", button);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            if (Debugger.DebuggingIsActive && ID != null) ID.Information("controls could not be read: " + ex.Message);
                                                            continue;
                                                        }

                                                        if (buttontext != null)
                                                        {
                                                            if (Debugger.DebuggingIsActive && ID != null) ID.Information("button: " + buttontext.ToString());
                                                            if (buttontext.ToString() == this.openTemplateTag)
                                                            {
                                                                if (Debugger.DebuggingIsActive && ID != null) ID.Information("button found - perform execute");
                                                                // Execute is fetched from CommandBarControl and
                                                                // invoked on the matching button. The return leaves
                                                                // the method at once, so the fallback is skipped and
                                                                // finally closes the debug scope.
                                                                t_CommandBarControl.GetMethod("Execute").Invoke(button, null);

                                                                if (Debugger.DebuggingIsActive && ID != null) ID.Information("perform execute - done");
                                                                hasExecuted = true;
                                                                return ;
                                                            }
                                                            else
                                                            {
                                                                if (Debugger.DebuggingIsActive && ID != null) ID.Information("next");
                                                            }

                                                        }
                                                    }

                                                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("after buttons iteration");
                                                }
                                            }

                                            if (Debugger.DebuggingIsActive && ID != null) ID.Information("after Controls iteration");
                                        }

                                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("Toolbar found end so break");

                                        break;
                                    }
                                }
                            }

                            if (Debugger.DebuggingIsActive && ID != null) ID.Information("after Commandbar iteration");
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("error with Word Interop" + ex.ToString());
                }

                try
                {
                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("perform execute was successful: " + hasExecuted.ToString());
                    if (!hasExecuted)
                    {
                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("perfrom release message queue");
                        // Pumps pending window messages on this thread before the registry is
                        // touched.
                        Application.DoEvents();

                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("perfrom workaoround");

                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("access key");
                        // OpenSubKey returns null when the key does not exist; DeleteValue then
                        // throws, the catch below logs it, and no flag is written.
                        RegistryKey regKey = Registry.CurrentUser.OpenSubKey(DPRegistryController.ApplicationRegistryRootAppDataLow, true);

                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("delete key");
                        // With throwOnMissingValue set to false an absent value is tolerated;
                        // SetValue with a bool then stores it as the string "True".
                        regKey.DeleteValue("PrintInWordAlternative", false);

                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("set key");
                        regKey.SetValue("PrintInWordAlternative", true);

                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("complete");
                        if (Debugger.DebuggingIsActive && ID != null) ID.Information("complete");
                    }
                }
                catch (Exception ex)
                {
                    if (Debugger.DebuggingIsActive && ID != null) ID.Information("workaround did not work");

                    if (Debugger.DebuggingIsActive && ID != null) ID.Error(ex);
                }

                if (Debugger.DebuggingIsActive && ID != null) ID.Information("finished");
            }
            catch (Exception ex)
            {
                // The inner catches already handle search and fallback errors, so this one only
                // sees failures outside them, such as in the logging calls.
                if (Debugger.DebuggingIsActive && ID != null) ID.Information("overall general error: " + ex.ToString());
            }
            finally
            {
                if (Debugger.DebuggingIsActive && ID != null) ID.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Returns null when the property is missing or the read fails; it never throws to the
        /// caller, except when type itself is null.
        /// </summary>
        [MethodName("GetPropertyValue")]
        private object GetPropertyValue(Type type, string propertyName, object item)
        {
            // The property is looked up on the given type rather than on item's runtime type. For
            // COM objects whose runtime type is System.__ComObject, this is what makes the Office
            // interface properties reachable.
            IDebugger ID = null;
            if (Debugger.DebuggingIsActive)
                ID = Debugger.UserDebugger.StartMemberDebugging("GetPropertyValue");
            object returnValue = null;
            try
            {
                PropertyInfo property = type.GetProperty(propertyName);
                if ((property != null))
                {
                    if (Debugger.DebuggingIsActive && ID != null)
                    {
                        try
                        {
                            ID.Information("PropertyInfo " + propertyName);
                            ID.Information("DeclaringType " + property.DeclaringType.ToString());
                            ID.Information("ReflectedType " + property.ReflectedType.ToString());
                            ID.Information("CanRead " + property.CanRead.ToString());
                            ID.Information("CanWrite " + property.CanWrite.ToString());
                            ID.Information("PropertyIdx" + property.GetIndexParameters().Length);
                        }
                        catch (Exception debugEx)
                        {
                            ID.Information("debug problem: " + debugEx.ToString());
                        }
                    }

                    // The index array holds one null entry per index parameter; a property with no
                    // index parameters gets an empty array and is read directly.
                    object[] idxParams = null;
                    try
                    {
                        idxParams = new object[property.GetIndexParameters().Length];
                    }
                    catch (Exception ex)
                    {
                    }
                    // A getter that throws, including a COM error wrapped in
                    // TargetInvocationException, is caught below and gives a null result.
                    returnValue = property.GetValue(item, idxParams);
                }

                if (Debugger.DebuggingIsActive && ID != null) ID.Information("finished");
                return returnValue;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && ID != null) ID.Error(exc);
                return returnValue;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && ID != null) ID.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// factory for the products
    /// </summary>
    public static class Factory
    {
        /// <summary>
        /// method to select the right product
        /// </summary>
        /// <param name="args">arguments for the selection</param>
        /// <returns>the product which the user would like to use</returns>
        public static Product Initialize(string[] args)
        {
            // defensive programming
            if (args != null
                && args.Length <= 2
                && args.Length > 0)
            {
                // With two arguments args[1] names the product. With one, the product is the
                // link's scheme after removing "mscrm-addons." (the prefix Install registers), for
                // example "mscrm-addons.dcp:xyz" gives "dcp".
                string mode;
                // With two arguments the second is taken as-is, so a trailing "/debug" becomes the
                // mode and ends in NotImplementedException below.
                if (args.Length > 1)
                {
                    mode = args[1];
                }
                else
                {
                    mode = args[0].Replace("mscrm-addons.", "");
                    // A single argument without a colon makes IndexOf return -1, and Substring
                    // then throws ArgumentOutOfRangeException.
                    mode = mode.Substring(0, mode.IndexOf(":"));
                }

                // Matching is case-insensitive; any mode other than dcp or cti throws
                // NotImplementedException with the mode as its message.
                switch (mode.ToLowerInvariant())
                {
                    case "dcp":
                        string valueUseNewWay = "notfound";
                        string valueUseClickFix = "notfound";
                        bool useClickFix = false;
                        // Current-user settings are read first; both values are strings, and
                        // "notfound" marks a missing value or key.
                        RegistryKey rKeyc = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\" + RessourceController.GetString("registryroot") + "\\DocumentsCorePackclient2011", false);
                        if (rKeyc != null)
                        {
                            valueUseNewWay = (string)rKeyc.GetValue("UseNewWay", "notfound");
                            valueUseClickFix = (string)rKeyc.GetValue("CBLClickFix", "notfound");
                        }

                        // The machine key is read only when UseNewWay is missing for the user, and
                        // if that key exists it replaces both values. Example: the user key holds
                        // CBLClickFix "true" but no UseNewWay, and the machine key exists without
                        // CBLClickFix; valueUseClickFix becomes "notfound", and DCP gets false.
                        if (valueUseNewWay == "notfound")
                        {
                            var rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\" + RessourceController.GetString("registryroot") + "\\DocumentsCorePackclient2011", false);
                            if (rKey != null)
                            {
                                valueUseNewWay = (string)rKey.GetValue("UseNewWay", "notfound");
                                valueUseClickFix = (string)rKey.GetValue("CBLClickFix", "notfound");
                            }
                        }

                        // UseNewWay takes precedence: when it is "true" in any letter case, DCP2
                        // is returned and CBLClickFix is ignored.
                        if (valueUseNewWay.ToLowerInvariant() == "true")
                        {
                            return new DCP2();
                        }

                        if (valueUseClickFix.ToLowerInvariant() == "true")
                        {
                            useClickFix = true;
                        }

                        // Any CBLClickFix value other than "true" in any letter case, including
                        // "notfound", gives DCP without the click fix.
                        return new DCP(useClickFix);

                    case "cti":
                        return new CTI();
                }

                throw new NotImplementedException(mode);
            }

            // Reached for zero or more than two arguments; the message lists each argument on its
            // own line.
            string invalidArguments = Environment.NewLine;
            foreach (string argument in args)
            {
                invalidArguments = invalidArguments + argument + Environment.NewLine;
            }

            throw new NotImplementedException("YOUR ARGUMENT IS INVALID" + invalidArguments);
        }
    }
}
