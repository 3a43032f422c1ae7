using GalaSoft.MvvmLight.Command;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.MetaData;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Web;
using System.Windows.Automation;
using System.Windows.Forms;
using System.Windows.Documents;
using NorreVio.Classes;
using NorreVio.Classes.ModelPDL;
using NorreVio.ViewModel;
using NorreVio.Interfaces;
using NorreVio.Models;
using WPFDynamicLocalization.Engine;
using WPFDynamicLocalization;

namespace NorreVio.Controller
{
    /// <summary>
    /// This class provides the only possibility for pluginto do things on UI and can call events
    /// </summary>
    public partial class UIController
    {
        #region Callbacks / Events
        /// <summary>
        /// called when CRM Connection changed
        /// </summary>
        /// <param name="available">true when connection is avilable</param>
        public delegate void CRMConnectionChangedEvent(bool available);

        /// <summary>
        /// called if PDList changed
        /// </summary>
        /// <param name="operation">operation in PDLMenu</param>
        /// <param name="itemsAffected">affected PDL's</param>
        public delegate void PDLListChangedEvent(eOperation operation, List<PDList> itemsAffected);

        /// <summary>
        /// type of operation
        /// </summary>
        public enum eOperation
        {
            ///none
            none,
            ///added item
            added,
            ///removed items
            removed,
            ///modified items
            modified
        }

        /// <summary>
        /// visual notification to user
        /// </summary>
        /// <param name="title">notification title</param>
        /// <param name="message">body</param>
        /// <param name="isInformation">true if is an information or a warning</param>
        public delegate void OnUserNotification(string title, string message, bool isInformation);
        #endregion Callbacks / Events
        #region private Vars
        /// <summary>
        /// fired when new state from crm event outside this thread (onebutton ready, refresh, etc.)
        /// </summary>
        public delegate void RefreshPDLRequestChanged();
        #endregion
        #region public methods	

        /// <summary>
        /// dial the phone number specified by number
        /// this caller gueses the line to be the active line
        /// </summary>
        /// <param name="number"></param>
        public void CallNumber(string number, string pluginName)
        {
            try
            {
                var plugin = Instance.PluginManager.GetPlugin(pluginName);
                if (plugin != null)
                {
                    // CallActive is read here only for the debug message. The overload below
                    // checks it again before dialing.
                    bool cAll = plugin.CallActive;
                    Instance.DebugMsgForce("CallActive:" + cAll);
                    CallNumber(number, plugin);
                }
                else
                {
                    // This exception is caught just below and shown to the user. A missing plugin
                    // is reported on screen and never reaches the caller.
                    throw new Exception("Cannot initialize Plugin");
                }
            }
            catch (Exception ex)
            {
                Exception exc = new Exception("Exception in CallNumber:" + ex.Message, ex);

                ViewModelLocator.MainStatic.ShowException(exc);
            }
        }

        /// <summary>
        /// dial the phone number specified by number
        /// this caller gueses the line to be the active line
        /// </summary>
        /// <param name="number"></param>
        public void CallNumber(string number, ALVORIA.PluginInterfaces.Interfaces.ILinePlugin plugin)
        {
            try
            {
                Instance.DebugMsgForce("CallNumber trying\"" + number + "\" with plugin \"" + plugin.PluginShortName);

                // The balloon is shown before the number is checked, so it becomes visible even
                // when the call is refused. Errors while showing it are ignored so the call
                // attempt can go on.
                if (Instance.BalloonCommunicator.Visible == false)
                {
                    IBalloonInterface b = Instance.BalloonCommunicator;
                    try
                    {
                        b.Show(null);
                    }
                    catch { }
                }
                if (!string.IsNullOrWhiteSpace(number))
                {
                    number = StripDialOutStrings(number); // Strip Optional Strings

                    Instance.DebugMsgForce("Number afterming:" + number);

                    // The number is checked a second time because stripping can leave nothing, for
                    // example when the whole input is one configured dial-out string.
                    if (!string.IsNullOrWhiteSpace(number))
                    {
                        // Dialing starts only when the plugin has no active call. Otherwise the
                        // user is asked whether to drop all calls, and nothing is dialed in either
                        // case, so the number must be entered again.
                        if (plugin.CallActive == false)
                        {
                            //do try calling
                            var dialWorker = new BackgroundWorker();

                            // An exception thrown in DoWork is not raised on the caller. It only
                            // appears here in e.Error, so without this handler a failed dial would
                            // go unreported.
                            dialWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                            {
                                if (e.Error != null)
                                {
                                    Exception exc = new Exception("Exception in CallNumber from background worker:" + e.Error.Message, e.Error);
                                    ViewModelLocator.MainStatic.ShowException(exc);
                                }
                            };

                            // Dialing runs on a background worker so the UI thread is not blocked
                            // by the plugin. Any existing calls are dropped before the new number
                            // is dialed.
                            dialWorker.DoWork += delegate (object sender, DoWorkEventArgs e)
                            {
                                plugin.DropAllCalls();

                                plugin.MakeCall(number);
                            };

                            dialWorker.RunWorkerAsync();
                        }
                        else
                        {
                            //plugin is active, questio user for drop
                            if (System.Windows.Forms.MessageBox.Show("Plugin is busy!" + Environment.NewLine + Environment.NewLine + "Do you want to drop all calls?",
                                "Number cannot be empty", MessageBoxButtons.OKCancel) == DialogResult.OK)
                            {
                                try
                                {
                                    // A failure while dropping calls is ignored so that the
                                    // balloon fields are still reset afterwards.
                                    plugin.DropAllCalls();
                                }
                                catch { }
                            }
                            try
                            {
                                Instance.BalloonCommunicator.ResetControlFields();
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Please fill in a number you wish to call.", "Number cannot be empty");
                        try
                        {
                            Instance.BalloonCommunicator.ResetControlFields();
                        }
                        catch { }
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Please fill in a number you wish to call.", "Number cannot be empty");
                    try
                    {
                        Instance.BalloonCommunicator.ResetControlFields();
                    }
                    catch { }
                }

            }
            catch (Exception ex)
            {
                Exception exc = new Exception("Exception in CallNumber:", ex);
                ViewModelLocator.MainStatic.ShowException(exc);
            }
        }
        private string StripDialOutStrings(string number)
        {
            string optSt = ServerSettingsController.Instance.OptionalDialOutStrings;
            // Each ';'-separated entry in OptionalDialOutStrings is removed wherever it occurs in
            // the number, not only as a prefix, and entries apply in list order. Example: with
            // "0;+49" the number "+4930100" becomes "31": every "0" is removed first ("+4931"),
            // then "+49". An empty or blank setting leaves the number unchanged.
            if (!string.IsNullOrWhiteSpace(optSt)) foreach (string s in optSt.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    number = number.Replace(s, String.Empty);
                }
            return number;
        }

        /// <summary>
        /// Instantly Calbacks to last incoming call
        /// </summary>
        public void AnswerCall(ALVORIA.PluginInterfaces.Interfaces.ILinePlugin plugin)
        {
            try
            {
                if (plugin.IsCallActive)
                {
                    plugin.AnswerCall();
                }
                else
                {
                    Instance.DebugMsgForce("Cannot callback to last incoming call (incoming call no longer ringing/outgoing no longer active)!");
                }
            }
            catch (Exception ex)
            {
                Exception exc = new Exception("Exception in CallNumber:", ex);
                ViewModelLocator.MainStatic.ShowException(exc);
            }
        }

        /// <summary>
        /// drop the active call
        /// </summary>
        public void DropCall(ALVORIA.PluginInterfaces.Interfaces.ILinePlugin plugin)
        {
            {
                plugin.DropCall();
            }
        }

        /// <summary>
        /// put the active call on hold
        /// </summary>
        public void HoldCall(ALVORIA.PluginInterfaces.Interfaces.ILinePlugin plugin)
        {
            {
                plugin.HoldCall();
            }
        }

        /// <summary>
        /// release the current call
        /// </summary>
        public void UnHoldCall(ALVORIA.PluginInterfaces.Interfaces.ILinePlugin plugin)
        {
            {
                plugin.UnHoldCall();
            }
        }


        /// <summary>
        /// ResetLicenseInfo
        /// should be used after packet status has been changed !
        /// </summary>
        public void ResetLicenseInfo()
        {
            // Clearing licenseData makes license information be determined again, which is why this must
            // be called after the packet status changes.
            licenseData = null;
        }

        /// <summary>
        /// record the active call
        /// </summary>
        public void RecordCall(ALVORIA.PluginInterfaces.Interfaces.ILinePlugin plugin)
        {
            {
                // Recording always uses the fixed file name "test.wav".
                plugin.RecordCall("test.wav");
            }
        }

        /// <summary>
        /// connect current active call
        /// </summary>
        public void ConnectTransferCall(string pluginName)
        {
            try
            {
                Instance.DebugMsg("ConnectTransferCall with plugin \"" + pluginName + "\"");
                var plugin = Instance.PluginManager.GetPlugin(pluginName);
                if (plugin != null)
                {

                    // Only plugins whose transfer modes include consultative transfer can connect a consultative
                    // transfer. Otherwise, or when no consultation call is active, this method
                    // does nothing.
                    if ((int)(plugin.SupportedTransferModes & SupportedTransferModes.eConsultativeTransfer) == (int)(SupportedTransferModes.eConsultativeTransfer))

                    {
                        if (plugin.IsConsultiveTransferCallActive)
                        {
                            plugin.ConnectTransferCallConsultative();
                        }
                    }
                }
                else
                {
                    throw new Exception("Plugin \"" + pluginName + "\" that was requested is not loaded!");
                }
            }
            catch (Exception ex)
            {
                var exc = new Exception("Exception in ConnectTransferCall:" + ex.Message, ex);

                ViewModelLocator.MainStatic.ShowException(exc);
            }
        }

        /// <summary>
        /// transfer the current active call to number
        /// </summary>
        /// <param name="number"></param>
        public void TransferActiveCall(string number, string pluginName)
        {
            try
            {
                ALVORIA.PluginInterfaces.Interfaces.ILinePlugin plugin = Instance.PluginManager.GetPlugin(pluginName);
                if (plugin != null)
                {
                    // Blind transfer needs the Blind flag in the plugin's transfer-mode bit set.
                    // When a consultative call is already set up, the existing consultation is
                    // connected instead and the number is ignored.
                    if ((int)(plugin.SupportedTransferModes & SupportedTransferModes.eBlindTransfer) == (int)(SupportedTransferModes.eBlindTransfer))
                    {
                        if (plugin.IsConsultiveTransferCallActive == false)
                        {
                            // Configured dial-out strings are removed before the empty check, so a
                            // number made only of those strings is rejected with the localized
                            // message.
                            number = StripDialOutStrings(number);
                            if (string.IsNullOrWhiteSpace(number))
                                throw new CustomException(4546789, LocalizeDictionary.Instance.GetLocalizedObject(ViewModelLocator.STR_FORMSTRINGTABLE, "TRANSFERNUMBEREMPTYMSG", null, LocalizeDictionary.Instance.Culture).ToString());

                            plugin.TransferCallBlind(number);
                        }
                        else
                        {
                            plugin.ConnectTransferCallConsultative();
                        }
                    }
                    else
                    {
                        throw new Exception("Requested plugin \"" + pluginName + "\" is not loaded!");
                    }
                }
                else
                {
                    throw new Exception("Requested plugin \"" + pluginName + "\" is not loaded!");
                }
            }
            catch (Exception ex)
            {
                var exc = new Exception("Exception in TransferActiveCall:", ex);

                ViewModelLocator.MainStatic.ShowException(exc);
            }
        }

        /// <summary>
        /// starts a consultative transfer
        /// </summary>
        /// <param name="number"></param>
        public void RequestTransferCallConsultative(string number, string pluginName)
        {
            try
            {
                Instance.DebugMsg("RequestTransferCallConsultative with plugin \"" + pluginName + "\"");

                var plugin = Instance.PluginManager.GetPlugin(pluginName);
                if (plugin != null)
                {
                    Instance.DebugMsg("NUMBER: " + number);
                    if ((int)(plugin.SupportedTransferModes & SupportedTransferModes.eConsultativeTransfer) == (int)(SupportedTransferModes.eConsultativeTransfer))
                    {
                        //if we are here, we can check if the number is not empty.
                        //actually, this is plugin job, but we want to cancel before the
                        //transfer SETUP on ton number. this wouldn't accomplish the
                        //plugin, because the plugin doesn't knows about setup and independead
                        //secondary call 

                        number = StripDialOutStrings(number);

                        // The number is checked here so the consultative transfer can be refused
                        // before any secondary call is set up.
                        if (string.IsNullOrWhiteSpace(number))
                        {
                            throw new CustomException(4546789, LocalizeDictionary.Instance.GetLocalizedObject(ViewModelLocator.STR_FORMSTRINGTABLE, "TRANSFERNUMBEREMPTYMSG", null, LocalizeDictionary.Instance.Culture).ToString());
                        }
                        else
                        {
                            plugin.RequestTransferCallConsultative(number);
                        }
                    }
                    else
                    {
                        throw new Exception("Plugin \"" + pluginName + "\" doesn't support SEMI-CONSULTITIVE transfer mode");
                    }
                }
                else
                {
                    throw new Exception("Plugin \"" + pluginName + "\" that was requested is not loaded!");
                }
            }
            catch (Exception ex)
            {
                var exc = new Exception("Exception in RequestTransferCallConsultative:" + ex.Message, ex);

                ViewModelLocator.MainStatic.ShowException(exc);
            }
        }

        /// <summary>
        /// Checks if a number is internal or a outside connection
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public bool IsInternalNumber(string number)
        {
            // A null or empty number counts as internal.
            if (String.IsNullOrEmpty(number))
                return true;

            // Separator characters are removed before the length and prefix checks. Example:
            // "(030) 12-34" becomes "0301234", 7 characters long.
            number = number.Replace("-", string.Empty);
            number = number.Replace(" ", string.Empty);
            number = number.Replace("(", string.Empty);
            number = number.Replace(")", string.Empty);
            number = number.Replace("/", string.Empty);

            // Any number shorter than the registry's minimum length is internal, whatever prefixes
            // are configured.
            if (number.Length < RegistryController.Instance.MinimumNumberLength)
                return true;

            // When prefixes are configured, the result depends only on whether the cleaned number
            // starts with one of the ';'-separated entries. A doubled or trailing ';' gives an
            // empty entry, and StartsWith("") is true, so every number would then count as
            // internal.
            if (!String.IsNullOrEmpty(ServerSettingsController.Instance.InterpretPrefixAsInternal))
                return ServerSettingsController.Instance.InterpretPrefixAsInternal.Split(';').Any(s => number.StartsWith(s));

            // If no prefixes are configured, a number of at least the minimum length counts as
            // external.
            return false;
        }
        #endregion

        #region private Methods

        /// <summary>
        /// checks picklistEntryTypes of pdlListAppointments and PDLs on first use
        /// </summary>
        private void LoadOptionSetValues()
        {
            // Attribute metadata is fetched on demand from the cached collection. The option
            // labels are matched against their text in the user's language.
            Microsoft.Xrm.Sdk.Metadata.AttributeMetadata pdlAppointment = MyMetaDataCollection[ALVORIA_PDLAPPOINTMENT].AttributeOnDemand(MyMetaDataCollection, PICKLISTENTRYTYPE_PDL, Microsoft.Xrm.Sdk.Metadata.EntityFilters.All);

            if (pdlAppointment != null)
            {
                foreach (Microsoft.Xrm.Sdk.Metadata.OptionMetadata p in ((pdlAppointment as Microsoft.Xrm.Sdk.Metadata.EnumAttributeMetadata).OptionSet.Options))
                {
                    // Labels are matched by substring in this order: "actual", then "planned",
                    // then "private". A label containing more than one of these sets only the
                    // first match. With several matching options, the last one wins. Labels in
                    // other languages set nothing, so the fields keep their previous values.
                    if (p.Label.UserLocalizedLabel.Label.ToLower().Contains("actual"))
                        goodStatusValue = p.Value;
                    else if (p.Label.UserLocalizedLabel.Label.ToLower().Contains("planned"))
                        badStatusValue = p.Value;
                    else if (p.Label.UserLocalizedLabel.Label.ToLower().Contains("private"))
                        unknownStatusValue = p.Value;
                }
            }
        }

        /// <summary>
        /// internal function that handles added PDL entries
        /// </summary>
        /// <param name="args">event arguments</param>
        /// <param name="items">added PDL's</param>
        private void OnPdlListAdded(EventArgs args, List<PDList> items)
        {
            //UI
            if (LocalizeDictionary.Instance.Culture.TwoLetterISOLanguageName.ToUpper() == "DE")
                userNotification("Neue PDL Listeneinträge", "Ein Parkplatz list wurde hinzugefügt!", false);
            else
                userNotification("new fast dial entries", "a fast dial list had new fast dial entries!", false);
            //logic
            lock (syncLock)

            {
                // Entries whose ID is already known are skipped, so the entry stored first for an
                // ID is kept. The handler still receives the full list, including the skipped
                // items.
                foreach (PDList pdl in items)
                {
                    if (!Instance.KnownPDLList.ContainsKey(pdl.ID))
                    {
                        { Instance.KnownPDLList.Add(pdl.ID, pdl); }
                    }

                }
            }

            //event
            if (pdlListChangedHandler != null) pdlListChangedHandler(eOperation.added, items);
        }

        /// <summary>
        /// Works the same way as OnPdlListAdded: it notifies the user in German or English, updates
        /// KnownPDLList under syncLock, and then raises the changed event.
        /// </summary>
        private void OnPdlListRemoved(EventArgs args, List<PDList> items)
        {
            //UI
            if (LocalizeDictionary.Instance.Culture.TwoLetterISOLanguageName.ToUpper() == "DE")
                userNotification("Löschung von PDL Menüeinträgen", "Ein Parkplatz list wurde entfernt!", false);
            else
                userNotification("deletion of fast dial entries", "a fast dial list had fast dial entries removed!", false);
            //logic
            lock (syncLock)
            {
                // IDs that are not known are ignored. The removed event still reports every item
                // that was passed in.
                foreach (PDList pdl in items)
                {
                    if (Instance.KnownPDLList.ContainsKey(pdl.ID))
                    {
                        Instance.KnownPDLList.Remove(pdl.ID);
                    }
                }
            }
            //event
            if (pdlListChangedHandler != null) pdlListChangedHandler(eOperation.removed, items);
        }

        private void OnPdlListModified(EventArgs args, List<PDList> items)
        {//UI
            if (LocalizeDictionary.Instance.Culture.TwoLetterISOLanguageName.ToUpper() == "DE")
                userNotification("Verändert PDL Menüeinträgen", "Ein Parkplatz list wurde modifiziert!", false);
            else
                userNotification("change of fast dial entries", "a fast dial list had fast dial entries modified!", false);
            //logic
            lock (syncLock)
            {
                foreach (PDList pdl in items)
                {
                    // Only IDs that are already known are replaced. Modified entries that are not
                    // yet known are not added.
                    if (Instance.KnownPDLList.ContainsKey(pdl.ID))
                    {
                        Instance.KnownPDLList[pdl.ID] = pdl;
                    }
                }
            }
            //event
            if (pdlListChangedHandler != null) pdlListChangedHandler(eOperation.modified, items);
        }

        /// <summary>
        /// polls the predictive dialer lists without a state object
        /// </summary>
        private void RemovePdlListDefault()
        {
            // Despite its name, this method only starts a poll with a null state object.
            PollPredictiveDialerLists(null);
        }
        #endregion

    }
}
