using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Licensing;
using ALVORIA.CrmDataProvider.WebService;
using ALVORIA.PluginInterfaces.Interfaces;
using CrmServer;
using Microsoft.Win32;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.Interfaces;
using NorreVio.Models;
using NorreVio.ViewModel;
using Xunit;

namespace NorreVio.Tests.Host
{
    /// <summary>
    /// The main program's plug-in host: the simulation plug-in registered in the registry is
    /// loaded by PluginManager, its calls become CTICallItems of PluginDataManager, which look the
    /// caller up in the stand-in CRM and save the call there.
    /// </summary>
    [Collection("NorreVio host")]
    public class PluginHostTests : IDisposable
    {
        const string OrgName = "hosttest";
        const string PluginValue = "HostTestSimulation";
        const string PluginType = "ALVORIA.SimulationWrapper.SimulationWrapper";
        // the server setting of the search fields, by its hidden name (placeholder "S" + number)
        const string FieldsSetting = "S-1439212239";
        static readonly string Root = DPRegistryController.ApplicationRegistryRoot;

        static readonly Organization crm = Seed(Organization.Get(OrgName));
        readonly PluginDataManager host = new PluginDataManager(new NoBalloon());
        readonly ILinePlugin plugin;

        public PluginHostTests()
        {
            UIController.Instance.ManagedConnection.InitParameters = new InitParameters { CrmServerName = OrganizationServiceFactory.LocalScheme + OrgName };
            UIController.Instance.ManagedConnection.ResetConnection();
            ServerSettingsController.Instance.Reset();

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Root))
            {
                key.SetValue(RegistryController.PluginsToLoad, PluginValue);
                string settings = Path.Combine(PluginLoading.BinFolder, "SimulationWrapper.dll") + "|" + PluginType + "|False|True";
                key.SetValue(PluginValue, settings);
                key.SetValue(PluginType, settings); // its own settings: enabled, the default line
            }
            UIController.Instance.LinkedPluginDataManager = host;
            UIController.Instance.PluginManager.RegisterAllPlugins(host, "30");
            plugin = UIController.Instance.PluginManager.GetPlugin("Simulation");
            host.RegisterPluginEvents();
        }

        // The stand-in CRM: the search settings and the call log's entity (server settings) and
        // one contact.
        static Organization Seed(Organization organization)
        {
            organization.Add(new Entity("alvoria_setting") { ["alvoria_name"] = FieldsSetting, ["alvoria_value"] =
                "<Fields><contact><PrimaryId>contactid</PrimaryId><MainField>fullname</MainField><SearchOnCall>true</SearchOnCall><ResultFields>fullname</ResultFields><SearchFields>telephone1</SearchFields></contact></Fields>" });
            organization.Add(new Entity("alvoria_setting") { ["alvoria_name"] = "ClientConfig-GetHistoryQuery", ["alvoria_value"] = "phonecall" });
            organization.Add(new Entity("contact") { ["fullname"] = "Ada Lovelace", ["telephone1"] = "+49301234567" });
            organization.AddEntity("phonecall");
            return organization;
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Root))
            {
                key.DeleteValue(RegistryController.PluginsToLoad, false);
                key.DeleteValue(PluginValue, false);
                key.DeleteValue(PluginType, false);
                key.DeleteValue("Preprocessing", false);
                key.DeleteValue("lcplnl", false);
            }
            UIController.Instance.PluginManager.RegisteredPlugins.Clear();
            UIController.Instance.PluginManager.AllPlugins.Clear();
        }

        // The simulation plug-in announces an incoming call (offering) and then its caller.
        CTICallItem Ring(int number)
        {
            plugin.GetType().GetMethod("RaiseOnCallStateEvent").Invoke(plugin, new object[] { plugin.CallHandle, LineCallState.Offering });
            plugin.GetType().GetMethod("RaiseOnCallStateInfoEvent").Invoke(plugin, new object[] { plugin.CallHandle, number, 0, 0, 0, null, null });
            Assert.True(SpinWait.SpinUntil(() => host.ActiveCall != null && host.ActiveCall.CrmInfoRead, 10000), "the call was not looked up");
            return host.ActiveCall;
        }

        [Fact]
        public void IncomingCallGetsTheContactOfItsNumber()
        {
            Assert.NotNull(plugin);
            CTICallItem call = Ring(301234567);
            Assert.Equal("Ada Lovelace", call.AssignedDataObject.PrimaryValue);
        }

        [Fact]
        public void UnknownNumberGivesNoMatch()
        {
            CTICallItem call = Ring(309999999);
            Assert.Empty(call.crmData);
            Assert.Null(call.AssignedDataObject);
        }

        [Fact]
        public void SavedCallIsListedInTheHistory()
        {
            CTICallItem call = Ring(301234567);
            call.SaveCallToCrm();
            HistoryItem item = null;
            Assert.True(SpinWait.SpinUntil(() => call.CallSavedInHistory && (item = History.GetHistoryItems().FirstOrDefault(h => h.ID == call.ID)) != null, 10000));
            Assert.Equal("301234567", item.PhoneNumber);
            Assert.Equal("Ada Lovelace", item.CallerName);
        }

        // An unknown caller with the settings to open an activity for unrecognized callers and to
        // generate it: answering the call opens it, which creates its phone call activity.
        [Fact]
        public void UnknownCallerGetsTheGeneratedActivity()
        {
            var query = new QueryExpression("phonecall");
            query.Criteria.AddCondition("phonenumber", ConditionOperator.Equal, "308888888");
            UIController.Instance.OpenActivityUnrecognized = true;
            UIController.Instance.IC_gen_act = true;
            try
            {
                Ring(308888888);
                plugin.GetType().GetMethod("RaiseOnCallStateEvent").Invoke(plugin, new object[] { plugin.CallHandle, LineCallState.Connected });
                Assert.True(SpinWait.SpinUntil(() => UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(query).Entities.Count == 1, 10000));
                // The opening thread goes on to open the activity (failing here, without a browser);
                // it ends before the host is taken down, whose registry writes it would race.
                Thread.Sleep(500);
            }
            finally
            {
                UIController.Instance.OpenActivityUnrecognized = false;
                UIController.Instance.IC_gen_act = false;
            }
        }

        // The seed the README names: the licence check reaches its refusal, and a call finds its
        // contact.
        [Fact]
        public void DemoSeedRefusesTheLicenceAndACallFindsItsContact()
        {
            string seed = Path.GetFullPath(Path.Combine(PluginLoading.BinFolder, "..", "stubs", "CrmServer", "demo-seed.xml"));
            UIController.Instance.ManagedConnection.InitParameters = new InitParameters { CrmServerName = OrganizationServiceFactory.LocalScheme + seed, UserDomain = "DEMO", UserName = "agent" };
            try
            {
                ForgetOrganizationCaches();
                Assert.Equal(LicenseResult.eLicenseStates.NoLicenseFound, new License().LicenseInformation.LicenseState);
                Assert.Equal("Anna Berg", Ring(405551001).AssignedDataObject.PrimaryValue);
            }
            finally
            {
                UIController.Instance.ManagedConnection.InitParameters = new InitParameters { CrmServerName = OrganizationServiceFactory.LocalScheme + OrgName };
                ForgetOrganizationCaches();
                Organization.Remove(seed);
            }
        }

        // What the controller keeps for the process is read anew from the connected organisation.
        static void ForgetOrganizationCaches()
        {
            UIController.Instance.ManagedConnection.ResetConnection();
            ServerSettingsController.Instance.Reset();
            const BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
            typeof(UIController).GetField("metaDataCollection", field).SetValue(UIController.Instance, null);
            typeof(UIController).GetField("fieldsXmlDocument", field).SetValue(UIController.Instance, null);
            typeof(NorreVio.DAL.EntitySearch).GetField("_entitySearchSettingsList", field).SetValue(NorreVio.DAL.EntitySearch.Instance, null);
        }

        // A request written where the inbound watch looks reaches the plug-in named "IP Plugin Sip"
        // (no plug-in of this tree has that name: a Skype plug-in under it stands in here) and is
        // consumed. The watcher's hop to the UI dispatcher needs WPF, so the handed-over method runs.
        [Fact]
        public void InboundRequestReachesThePluginAndIsConsumed()
        {
            string watched = DPRegistryController.ApplicationRegistryRootAppDataLow + @"\TIRegAPIFile";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(watched))
                key.SetValue("valueInbound", @"acti_id\\RegAPI_Start_Accepting;cli:\\0301234567;Ada; Ltd");
            var sip = new IpPluginSip();
            LineCallState state = LineCallState.Unknown;
            string number = null, name = null;
            sip.OnCallStateEvent += (id, s) => state = s;
            sip.OnCallStateInfoEvent += (id, n, nn, c, cn, x, r) => { number = n; name = nn; };
            UIController.Instance.PluginManager.RegisteredPlugins.Add(sip);

            typeof(PerformRegAPIIncoming).GetMethod("PerformRegAPIInboundCall", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new PerformRegAPIIncoming(), null);

            Assert.Equal(LineCallState.Accepted, state);
            Assert.Equal("0301234567", number);
            Assert.Equal("Ada; Ltd", name);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(watched))
                Assert.Equal("", key.GetValue("valueInbound"));
        }

        class IpPluginSip : ALVORIA.SkypeWrapper.SkypeWrapper, ILinePlugin
        {
            public IpPluginSip() : base(null, "") { }
            public new string PluginName => "IP Plugin Sip";
        }

        // The number of a click-to-dial request without a CRM record is dialed as DialOut does it
        // (the hop from the registry watcher to the UI dispatcher needs WPF's Dispatcher, which
        // Mono lacks).
        [Fact]
        public void DialOutReachesMakeCallWithTheDialingRules()
        {
            // dialing rules: numbers of up to 7 digits are local and get the outside line "9"
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Root))
            {
                key.SetValue("Preprocessing", "true");
                key.SetValue("lcplnl", "7");
            }
            RegistryController.Instance.OutsideAccess = "9";
            ViewModelLocator.MainStatic.UserInterfaceCommunication = new NoUserInterface();

            UIController.Instance.CallNumber("1234567");

            Assert.True(SpinWait.SpinUntil(() => host.ActiveCall != null && host.ActiveCall.CalledNumber == "91234567", 15000), "dialed: " + host.ActiveCall?.CalledNumber);
        }

        // A click-to-dial request whose record is found: the record goes to the balloon with the
        // request's autocall number preselected. Without a record DialOut dials by itself.
        [Fact]
        public void DialOutRecordGoesToTheBalloonWithItsNumber()
        {
            var balloon = new NoBalloon();
            ViewModelLocator.MainStatic.UserInterfaceCommunication = new NoUserInterface { BalloonInterface = balloon };
            Entity contact = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(new QueryExpression("contact") { ColumnSet = new ColumnSet(true) }).Entities[0];
            var dialOut = new DialOut();
            dialOut.OnDataLoaded += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), UIController.Instance.PerformDialOut, "DialOut_OnDataLoaded");
            MethodInfo loaded = typeof(DialOut).GetMethod("onDataLoaded", BindingFlags.Instance | BindingFlags.NonPublic);

            dialOut.CallModelCrmData = new NorreVio.Models.CallModelCrmData { PhoneNumber = "1234567" };
            loaded.Invoke(dialOut, null);
            Assert.Null(balloon.Started);

            dialOut.CallModelCrmData = new NorreVio.Models.CallModelCrmData { CallDataOut = contact, PhoneNumber = "1234567",
                SearchDef = ViewModelLocator.MainStatic.CallViewModel.GetEntitySetting(null, "contact") };
            loaded.Invoke(dialOut, null);
            Assert.Equal(contact.Id, balloon.Started.ID);
            Assert.True(balloon.Started.HasPreselectedPhoneNumber);
            Assert.Equal("1234567", balloon.Started.PhoneNumber);
        }

        /// <summary>The user interface DLL, absent here.</summary>
        class NoUserInterface : IUserInterfaceCommunication
        {
            public IBalloonInterface BalloonInterface { get; set; } = new NoBalloon();
            public void ShowHistory() { }
            public void ShowChat() { }
            public void ShowPredictiveDialer() { }
            public void ShowPredictiveDialer(List<NorreVio.Classes.ModelPDL.PDList> param) { }
            public void ShowPersonalNumberList(string number) { }
            public void SetUserState(bool IsVisible) { }
            public void ShowExceptionWindow(Exception exception) { }
            public void ShowExpectedExceptionWindow(int errorCode, string message, string details, string linkText, string linkUri, string button1, string button2, string button3) { }
        }

        /// <summary>The balloon of the user interface DLL, absent here.</summary>
        class NoBalloon : IBalloonInterface
        {
            public bool Visible => true;
            public void Show(string type) { }
            public void Close() { }
            public void SetSize() { }
            public void SetFocusToInput() { }
            public void ResetControlFields() { }
            public void AddPhoneCall(CTICallItem c) { }
            public void AddChatitem(CTIChatItem c) { }
            public void DeleteCall(CTICallItem c) { }
            public NorreVio.Models.CallModelCrmData Started;
            public void StartCrmEntityCall(NorreVio.Models.CallModelCrmData c) { Started = c; }
        }
    }
}
