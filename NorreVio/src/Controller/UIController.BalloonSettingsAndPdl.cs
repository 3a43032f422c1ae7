/*
 * Provides the controller's balloon, display and call settings, each resolved once on first read
 * and then cached in a nullable field. A non-empty value from the server settings store wins,
 * otherwise the registry value is used, and any exception pins a fixed fallback for the rest of
 * the session. The file also loads and saves the personal number list as XML, either in a string
 * held on Instance or in a file under the application data folder, and fills two
 * option-value-to-label dictionaries from CRM metadata. The remaining methods subscribe to
 * predictive dialer list events, poll those lists on a configured interval or on request, and pass
 * call and chat requests to the plugins held by the plugin manager.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using Microsoft.Xrm.Sdk.Metadata;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using NorreVio.DAL;
using NorreVio.Classes;
using NorreVio.Interfaces;
using NorreVio.ViewModel;
using ALVORIA.PluginInterfaces.Interfaces;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.MetaData;
using NorreVio.Models;

namespace NorreVio.Controller
{
    public partial class UIController
    {
        /// <summary>
        /// Resolved in this order: server store, then registry, then the false fallback. Unlike the
        /// other settings here, the setter also writes the value to the registry; the setters of
        /// the other settings change only the cached value.
        /// </summary>
        public bool UseNADP
        {
            get
            {
                // The cache stays null until the first read; after that neither the server store
                // nor the registry is read again, so external changes show up only after a restart
                // or an explicit set.
                if (!cachedUseNadp.HasValue)
                {
                    try
                    {
                        string RetValue;
                        ServerSettingsController.eServerConfigStrings key = ServerSettingsController.eServerConfigStrings.useNADP;
                        RetValue = ServerSettingsController.Instance.ReadSetting(key.ToString());
                        // isServerOverride is a single field that every getter in this file
                        // overwrites, so it describes only the setting that was resolved last.
                        isServerOverride = !string.IsNullOrEmpty(RetValue);

                        // bool.Parse accepts only "true" or "false", ignoring case and surrounding
                        // whitespace; text such as "1" or "yes" throws and drops to the false
                        // fallback below.
                        cachedUseNadp = isServerOverride ? bool.Parse(RetValue) : RegistryController.Instance.UseNADP;
                        return cachedUseNadp.Value;
                    }
                    catch
                    {
                        // The fallback is cached as well, so a failed read is not retried on later
                        // accesses.
                        cachedUseNadp = false;
                        return cachedUseNadp.Value;
                    }
                }

                return cachedUseNadp.Value;
            }
            set
            {
                cachedUseNadp = value;
                RegistryController.Instance.UseNADP = value;
            }
        }

        /// <summary>
        /// Resolved like UseNADP but with int.Parse, and the setter changes only the cache.
        /// GetRecentCallHistory below reads the registry threshold directly, not this property, so
        /// a server value set here does not change the history size.
        /// </summary>
        public int CallTreshold
        {
            get
            {
                if (cachedCallTreshold == null)
                {
                    try
                    {
                        string RetValue;
                        ServerSettingsController.eServerConfigStrings key = ServerSettingsController.eServerConfigStrings.CallTreshold;
                        RetValue = ServerSettingsController.Instance.ReadSetting(key.ToString());
                        isServerOverride = !string.IsNullOrEmpty(RetValue);

                        // Server text "25" gives 25; empty text uses the registry value; "abc" or
                        // a number outside Int32 range throws and the catch returns 10.
                        cachedCallTreshold = isServerOverride ? int.Parse(RetValue) : RegistryController.Instance.CallThreshold;
                        return cachedCallTreshold.Value;
                    }
                    catch
                    {
                        cachedCallTreshold = 10;
                        return cachedCallTreshold.Value;
                    }
                }

                return cachedCallTreshold.Value;
            }
            set
            {
                cachedCallTreshold = value;
            }
        }

        /// <summary>
        /// Same resolution as the other integer settings; a parse or read failure caches a delay of
        /// 0.
        /// </summary>
        public int BalloonDelay
        {
            get
            {
                if (cachedBalloonDelay == null)
                {
                    try
                    {
                        string RetValue;
                        ServerSettingsController.eServerConfigStrings key = ServerSettingsController.eServerConfigStrings.BalloonDelay;
                        RetValue = ServerSettingsController.Instance.ReadSetting(key.ToString());
                        isServerOverride = !string.IsNullOrEmpty(RetValue);

                        cachedBalloonDelay = isServerOverride ? int.Parse(RetValue) : RegistryController.Instance.BalloonDelay;
                        return cachedBalloonDelay.Value;

                    }
                    catch
                    {
                        cachedBalloonDelay = 0;
                        return cachedBalloonDelay.Value;
                    }
                }

                return cachedBalloonDelay.Value;
            }
            set
            {
                cachedBalloonDelay = value;
            }
        }

        /// <summary>
        /// Server text wins when non-empty; malformed text or a failing read caches 14.
        /// </summary>
        public int DisplayValueFontSize
        {
            get
            {
                if (cachedDisplayValueFontSize == null)
                {
                    try
                    {
                        string RetValue;
                        ServerSettingsController.eServerConfigStrings key = ServerSettingsController.eServerConfigStrings.DisplayValueFontSize;
                        RetValue = ServerSettingsController.Instance.ReadSetting(key.ToString());
                        isServerOverride = !string.IsNullOrEmpty(RetValue);

                        cachedDisplayValueFontSize = isServerOverride ? int.Parse(RetValue) : RegistryController.Instance.DisplayValueFontSize;
                        return cachedDisplayValueFontSize.Value;
                    }
                    catch
                    {
                        cachedDisplayValueFontSize = 14;
                        return cachedDisplayValueFontSize.Value;
                    }
                }

                return cachedDisplayValueFontSize.Value;
            }
            set
            {
                cachedDisplayValueFontSize = value;
            }
        }

        /// <summary>
        /// Same pattern as DisplayValueFontSize, with a failure fallback of 11.
        /// </summary>
        public int DisplayCRMValuesFontSize
        {
            get
            {
                if (cachedDisplayCrmValuesFontSize == null)
                {
                    try
                    {
                        string RetValue;
                        ServerSettingsController.eServerConfigStrings key = ServerSettingsController.eServerConfigStrings.DisplayCRMValuesFontSize;
                        RetValue = ServerSettingsController.Instance.ReadSetting(key.ToString());
                        isServerOverride = !string.IsNullOrEmpty(RetValue);

                        cachedDisplayCrmValuesFontSize = isServerOverride ? int.Parse(RetValue) : RegistryController.Instance.DisplayCRMValuesFontSize;
                        return cachedDisplayCrmValuesFontSize.Value;
                    }
                    catch
                    {
                        cachedDisplayCrmValuesFontSize = 11;
                        return cachedDisplayCrmValuesFontSize.Value;
                    }
                }

                return cachedDisplayCrmValuesFontSize.Value;
            }
            set
            {
                cachedDisplayCrmValuesFontSize = value;
            }
        }

        /// <summary>
        /// A failing read or text that bool.Parse rejects caches false, so balloons then stay open.
        /// </summary>
        public bool AutoCloseBalloon
        {
            get
            {
                if (cachedAutoCloseBalloon == null)
                {
                    try
                    {
                        string RetValue;
                        ServerSettingsController.eServerConfigStrings key = ServerSettingsController.eServerConfigStrings.BalloonAutoClose;
                        RetValue = ServerSettingsController.Instance.ReadSetting(key.ToString());
                        isServerOverride = !string.IsNullOrEmpty(RetValue);

                        cachedAutoCloseBalloon = isServerOverride ? bool.Parse(RetValue) : RegistryController.Instance.BalloonAutoClose;
                        return cachedAutoCloseBalloon.Value;

                    }
                    catch
                    {
                        cachedAutoCloseBalloon = false;
                        return cachedAutoCloseBalloon.Value;
                    }
                }

                return cachedAutoCloseBalloon.Value;

            }
            set
            {
                cachedAutoCloseBalloon = value;
            }
        }

        /// <summary>
        /// Unlike most boolean settings here, the failure fallback is true, so an unreadable value
        /// puts the entity first.
        /// </summary>
        public bool ShowEntityFirst
        {
            get
            {
                if (cachedShowEntityFirst == null)
                {
                    try
                    {
                        string RetValue;
                        ServerSettingsController.eServerConfigStrings key = ServerSettingsController.eServerConfigStrings.ShowEntityFirst;
                        RetValue = ServerSettingsController.Instance.ReadSetting(key.ToString());
                        isServerOverride = !string.IsNullOrEmpty(RetValue);

                        cachedShowEntityFirst = isServerOverride ? bool.Parse(RetValue) : RegistryController.Instance.ShowEntityFirst;
                        return cachedShowEntityFirst.Value;
                    }
                    catch
                    {
                        cachedShowEntityFirst = true;
                        return cachedShowEntityFirst.Value;
                    }
                }

                return cachedShowEntityFirst.Value;

            }
            set
            {
                cachedShowEntityFirst = value;
            }
        }

        /// <summary>
        /// Resolved like the other boolean settings; any failure caches false.
        /// </summary>
        public bool ReturnEntitiesWithoutNumbers
        {
            get
            {
                if (cachedReturnEntitiesWithoutNumbers == null)
                {
                    try
                    {
                        string RetValue;
                        ServerSettingsController.eServerConfigStrings key = ServerSettingsController.eServerConfigStrings.returnEntitiesWithoutNumbers;
                        RetValue = ServerSettingsController.Instance.ReadSetting(key.ToString());
                        isServerOverride = !string.IsNullOrEmpty(RetValue);

                        cachedReturnEntitiesWithoutNumbers = isServerOverride ? bool.Parse(RetValue) : RegistryController.Instance.ReturnEntitiesWithoutNumbers;
                        return cachedReturnEntitiesWithoutNumbers.Value;
                    }
                    catch
                    {
                        cachedReturnEntitiesWithoutNumbers = false;
                        return cachedReturnEntitiesWithoutNumbers.Value;
                    }
                }

                return cachedReturnEntitiesWithoutNumbers.Value;
            }
            set
            {
                cachedReturnEntitiesWithoutNumbers = value;
            }
        }

        /// <summary>
        /// The server key is the registry enum member's name rather than a server config enum
        /// value. Only an empty string counts as "no override": a null from ReadSetting is treated
        /// as an override and, matching neither name, ends as overlapping.
        /// </summary>
        public RegistryController.PositionStyle PopupPositionStyle
        {
            get
            {
                if (!cachedPopupPositionStyle.HasValue)
                {
                    try
                    {
                        string RetValue;
                        RegistryController.eRegKeys key = RegistryController.eRegKeys.PopupPositionStyle;
                        RetValue = ServerSettingsController.Instance.ReadSetting(key.ToString());
                        isServerOverride = RetValue != string.Empty;

                        if (!isServerOverride)
                        {
                            cachedPopupPositionStyle = RegistryController.Instance.PopupPositionStyle;
                            return cachedPopupPositionStyle.Value;
                        }
                        // Matching is exact and case-sensitive against the enum member names; any
                        // other text, including a different casing, falls through to overlapping.
                        if (RetValue == RegistryController.PositionStyle.fromLeftToRight.ToString())
                        {
                            cachedPopupPositionStyle = RegistryController.PositionStyle.fromLeftToRight;
                            return cachedPopupPositionStyle.Value;
                        }
                        if (RetValue == RegistryController.PositionStyle.fromUpToDown.ToString())
                        {
                            cachedPopupPositionStyle = RegistryController.PositionStyle.fromUpToDown;
                            return cachedPopupPositionStyle.Value;
                        }

                        cachedPopupPositionStyle = RegistryController.PositionStyle.overlapping;
                        return cachedPopupPositionStyle.Value;
                    }
                    catch
                    {
                        cachedPopupPositionStyle = RegistryController.PositionStyle.overlapping;
                        return cachedPopupPositionStyle.Value;
                    }
                }

                return cachedPopupPositionStyle.Value;

            }
            set {
                cachedPopupPositionStyle = value;
            }
        }

        /// <summary>
        /// Read-only and resolved from the server store alone, with no registry step and no change
        /// to isServerOverride. An empty or missing value makes bool.Parse throw, so the default in
        /// practice is true.
        /// </summary>
        public bool IsPMSCustomizationUseParallel
        {
            get
            {
                if (cachedUseParallel == null)
                {
                    try
                    {
                        string RetValue;
                        ServerSettingsController.eServerConfigStrings key = ServerSettingsController.eServerConfigStrings.UseParallel;
                        RetValue = ServerSettingsController.Instance.ReadSetting(key.ToString());
                        cachedUseParallel = bool.Parse(RetValue);
                        return cachedUseParallel.Value;
                    }
                    catch
                    {
                        cachedUseParallel = true;
                        return true;
                    }
                }

                return cachedUseParallel.Value;
            }
        }

        public int? OriginCodeOSVValue
        {
            // A plain pass-through with no lazy load or fallback; null means no value has been
            // set.
            get { return originCodeOsvValue; }
            set { originCodeOsvValue = value; }
        }

        /// <summary>
        /// Read-only; resolved server first, then registry, with false cached on any failure.
        /// </summary>
        public bool StoreChatAtEnd
        {
            get
            {
                if (cachedStoreChatAtEnd == null)
                {
                    try
                    {
                        string RetValue;
                        ServerSettingsController.eServerConfigStrings key = ServerSettingsController.eServerConfigStrings.StoreChatAtEnd;
                        RetValue = ServerSettingsController.Instance.ReadSetting(key.ToString());
                        isServerOverride = !string.IsNullOrEmpty(RetValue);

                        cachedStoreChatAtEnd = isServerOverride ? bool.Parse(RetValue) : RegistryController.Instance.StoreChatAtEnd;
                        return cachedStoreChatAtEnd.Value;
                    }
                    catch
                    {
                        cachedStoreChatAtEnd = false;
                        return cachedStoreChatAtEnd.Value;
                    }
                }

                return cachedStoreChatAtEnd.Value;
            }
        }


        #region Init application setting
        /// <summary>
        /// Returns the stored string's items if that string parses, else the file's items, else
        /// null. The sequences are lazy, so PersonalNumberListItem.Create runs each time the caller
        /// enumerates the result.
        /// </summary>
        public IEnumerable<PersonalNumberListItem> GetPersonalNumberListItems()
        {
            IEnumerable<PersonalNumberListItem> personalNumberList;
            if (!string.IsNullOrEmpty(Instance.PrivateNumberList))
            {
                try
                {
                    // Because Select is deferred, this try only catches XML parse errors in the
                    // stored string; an exception inside Create surfaces later at the caller, and
                    // a parse error silently moves on to the file.
                    personalNumberList = XDocument.Parse(Instance.PrivateNumberList).Root.Elements("PersonalNumber").Select(n => PersonalNumberListItem.Create(n));
                    return personalNumberList;
                }
                catch (Exception) { }
            }

            //Otherwise try to read it from file

            string path = Path.Combine(ApplicationInfo.ApplicationDataPath, "PersonalNumberList.xml");
            // No try here: a malformed or locked file throws to the caller instead of returning
            // null.
            if (File.Exists(path))
            {
                // The lambda is invoked at once, so the file is loaded now; only the
                // element-to-item conversion stays deferred.
                personalNumberList = ((Func<IEnumerable<PersonalNumberListItem>>)(() =>
                {
                    XDocument xmlDocument = XDocument.Load(path);
                    return xmlDocument.Root
                        .Elements("PersonalNumber")
                        .Select(n => PersonalNumberListItem.Create(n));
                })).Invoke();

                return personalNumberList;
            }

            // Null rather than an empty sequence, so callers must check for it.
            return null;
        }

        /// <summary>
        /// Writes the list as one PersonalNumberList root with a PersonalNumber element per item
        /// holding ID, Number, FirstName and LastName, the same element names
        /// GetPersonalNumberListItems reads back. A null list returns without writing or changing
        /// anything.
        /// </summary>
        public void SavePersonalNumberListItems(IEnumerable<PersonalNumberListItem> numberList, bool useRegistry = false)
        {
            if (numberList == null) return;
            
            XDocument save = new XDocument(
                new XElement("PersonalNumberList",
                    from number in numberList
                    select new XElement("PersonalNumber",
                        new XElement("ID", number.ID),
                        new XElement("Number", number.PhoneNumber),
                        new XElement("FirstName", number.FirstName),
                        new XElement("LastName", number.LastName))));

            // XDocument.ToString omits the declaration, so it takes effect only when the file is
            // written below.
            save.Declaration = new XDeclaration("1.0", "uft-8", "yes");

            // The string stored here is exactly what GetPersonalNumberListItems tries first, so it
            // takes precedence over any file on the next load.
            if (useRegistry)
            {
                Instance.PrivateNumberList = save.ToString();
            }
            else
            {
                // CreateDirectory also succeeds when the folder already exists and returns its
                // info, so the Exists check fails only on an unusual file system state.
                DirectoryInfo appDataDir = Directory.CreateDirectory(ApplicationInfo.ApplicationDataPath);
                if (appDataDir.Exists)
                {
                    save.Save(Path.Combine(ApplicationInfo.ApplicationDataPath, "PersonalNumberList.xml"));
                }
                else
                {
                    throw new Exception("Directory could not be created: " + appDataDir.FullName);
                }
            }

            // Reached only after a successful write; if the save throws, the in-memory list keeps
            // its old value. The sequence is stored as passed, without being copied.
            Instance.PersonalNumberList = numberList;

        }

        #endregion

        /// <summary>
        /// With no subscriber the message is dropped. A null plugin is reported under "GENERAL:",
        /// and the last argument is inverted, so the handler receives true for a non-error message.
        /// </summary>
        public void OnPluginNotify(ILinePlugin ilp, string msg, bool isError) 
        {
            if (userNotification != null)
                userNotification(ilp != null ? ilp.PluginName : "GENERAL:", msg, !isError);
        }

        internal List<CTICallItem> GetRecentCallHistory()
        {
            // Reads the registry value directly, ignoring any server override or cached value held
            // by CallTreshold.
            int threshold = RegistryController.Instance.CallThreshold;
            return DAL.History.GetRecentCalls(threshold);
        }

        /// <summary>
        /// Fills two lookup tables keyed by option value as a string, mapping to the user-localized
        /// label. It runs only once: both dictionaries are created before the metadata is fetched,
        /// so an empty or failed fetch leaves them empty and later calls return early without
        /// retrying.
        /// </summary>
        public void ReadClientFirstMetadatas()
        {
            // Returns only when both dictionaries exist; if just one is null, both are recreated
            // and loaded again.
            if (clientFirstPhonePositionDictionary != null)
                if (clientFirstPhoneNumberCallingDictionary != null)
                    return;
            clientFirstPhonePositionDictionary = new Dictionary<string, string>();
            clientFirstPhoneNumberCallingDictionary = new Dictionary<string, string>();

            MetaDataCollection mdCollection = MetaDataManager.Instance.GetMetaData(Instance.ManagedConnection, false, false);
            if (mdCollection != null)
            {
                // The check is on ActivityEntities, but the lookups below search Entities; nothing
                // is loaded when there are no activity entities.
                if (mdCollection.ActivityEntities != null)
                    if (mdCollection.ActivityEntities.Count > 0)
                    {
                        try
                        {
                            // If no entity matches, FirstOrDefault yields null and the chained
                            // call throws; the empty catch then leaves this dictionary empty while
                            // the phone call block still runs.
                            AttributeMetadata[] amd = mdCollection.Entities.Where(n => n.LogicalName == SystemUser.EntityLogicalNameOld).FirstOrDefault()
                                .AttributesOnDemand(mdCollection, EntityFilters.All);
                            if (amd != null)
                            {
                                foreach (AttributeMetadata a in amd)
                                {
                                    if (a.LogicalName.CompareTo("statuscode") == 0)
                                    {
                                        foreach (OptionMetadata opt in ((EnumAttributeMetadata)a).OptionSet.Options)
                                        {
                                            // ContainsKey keeps Add from throwing on a repeated
                                            // option value; the first label seen for a value wins.
                                            // Option value 1 becomes key "1".
                                            if (!clientFirstPhonePositionDictionary.ContainsKey(opt.Value.ToString()))
                                                clientFirstPhonePositionDictionary.Add(opt.Value.ToString(), opt.Label.UserLocalizedLabel.Label);
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                        //OutboundResult
                        try
                        {
                            // In its own try, so a failure here cannot undo the entries already
                            // added to the first dictionary, and a failure in the first block does
                            // not prevent this one.
                            AttributeMetadata[] amd = mdCollection.Entities
                                        .Where(n => n.LogicalName == "phonecall").FirstOrDefault()
                                        .AttributesOnDemand(mdCollection, EntityFilters.All);
                            if (amd != null)
                            {
                                foreach (AttributeMetadata a in amd)
                                {
                                    if (a.LogicalName.CompareTo("tw_outboundresult") == 0)
                                    {
                                        foreach (OptionMetadata opt in ((EnumAttributeMetadata)a).OptionSet.Options)
                                        {
                                            if (!clientFirstPhoneNumberCallingDictionary.ContainsKey(opt.Value.ToString()))
                                                clientFirstPhoneNumberCallingDictionary.Add(opt.Value.ToString(), opt.Label.UserLocalizedLabel.Label);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

            }

        }

        /// <summary>
        /// Subscribes to the static dialer list events; each call adds another subscription, so
        /// calling twice makes every handler run twice per event.
        /// </summary>
        public void HookToPredictiveDialer()
        {
            NorreVio.DAL.PredictiveDialer.PDLAdded += new NorreVio.DAL.PredictiveDialer.PDLChangedHandler(OnPdlListAdded);
            NorreVio.DAL.PredictiveDialer.PDLRemoved += new NorreVio.DAL.PredictiveDialer.PDLChangedHandler(OnPdlListRemoved);
            NorreVio.DAL.PredictiveDialer.PDLModified += new NorreVio.DAL.PredictiveDialer.PDLChangedHandler(OnPdlListModified);
            this.RefreshPDLRequested = true;
            this.RefreshPDLRequested = false;
            try
            {
                // The default list removal runs on a pool thread; an exception thrown inside that
                // task stays in the task and is not caught by this try.
                Task.Factory.StartNew((System.Action)this.RemovePdlListDefault);
            }
            catch { } //older operating sys, not supporting Task class
        }

        /// <summary>
        /// Blocks its thread indefinitely while the interval is positive: each cycle sleeps in
        /// one-second steps, then checks the lists and clears the refresh flag. With an interval of
        /// 0 or less it logs and returns at once.
        /// </summary>
        private void PollPredictiveDialerLists(object task_data)
        {
            DebugMsg("eventCheck Task start");
            int mv = 0;
            if (RegistryController.Instance.CheckPDLTimeInterval > 0)
                while (true)
                {
                    // Both the interval and the flag are re-read every second, so setting
                    // RefreshPDLRequested cuts the wait short within about a second. With an
                    // interval of 5, mv runs from 0 to 5 before the loop exits, giving about six
                    // seconds between checks.
                    while ((mv <= RegistryController.Instance.CheckPDLTimeInterval) && (!Instance.RefreshPDLRequested))
                    {
                        Thread.Sleep(1000);
                        mv++;
                    }
                    mv = 0;
                    DebugMsg("eventCheck Task period");

                    NorreVio.DAL.PredictiveDialer.CheckPDL();
                    // The flag is cleared only after CheckPDL returns, so a request made during
                    // the check is absorbed by this same cycle.
                    Instance.RefreshPDLRequested = false;
                }

            DebugMsg("eventCheck Task start");
        }

        /// <summary>
        /// Returns at once; DoWork runs on a pool thread and RunWorkerCompleted is raised on the
        /// caller's synchronization context, which is the dispatcher when called from the UI
        /// thread.
        /// </summary>
        public void FreePredictiveDialerListsAsync()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerAsync();
        }

        #region CallNow event handling
        /// <summary>
        /// Never throws to the caller: a missing default plugin or any failure in the overload that
        /// takes a plugin is wrapped in a "could not be called" exception and shown to the user
        /// through the main view model.
        /// </summary>
        public void CallNumber(string number)
        {
            
            try
            {
                ILinePlugin plugin = Instance.PluginManager.DefaultPlugin;
                if (plugin == null)
                    throw new Exception("No default line plugin is available.");
                CallNumber(number, plugin);
            }
            catch (Exception e)
            {
                Exception fe = new Exception("The number could not be called.", e);
                ViewModelLocator.MainStatic.ShowException(fe);
            }
        }
        
        public void CloseChat(object conv)
        {
            // Does nothing when the plugin manager returns no chat plugin; the conversation object
            // is passed through unchanged.
            IChatPlugin p = Instance.PluginManager.GetChatPlugin(null);
            if (p != null)
                p.CloseChat(conv);
        }
        #endregion
    }
}
