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
using Microsoft.Xrm.Sdk.Messages;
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
    /// The main program's plug-in host: a line plug-in registered in the registry (the simulation
    /// plug-in; Skype and Ubity on their stand-ins) is loaded by PluginManager, its calls become
    /// CTICallItems of PluginDataManager, which look the caller up in the stand-in CRM and save
    /// the call there.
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
        readonly List<string> types = new List<string>();

        public PluginHostTests()
        {
            UIController.Instance.ManagedConnection.InitParameters = new InitParameters { CrmServerName = OrganizationServiceFactory.LocalScheme + OrgName };
            UIController.Instance.ManagedConnection.ResetConnection();
            ServerSettingsController.Instance.Reset();

            plugin = Register("SimulationWrapper.dll", PluginType, "Simulation");
        }

        // The one plug-in in PluginsToLoad, enabled and the default line, loaded by PluginManager.
        ILinePlugin Register(string dll, string type, string name)
        {
            UIController.Instance.PluginManager.RegisteredPlugins.Clear();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Root))
            {
                key.SetValue(RegistryController.PluginsToLoad, PluginValue);
                string settings = Path.Combine(PluginLoading.BinFolder, dll) + "|" + type + "|False|True";
                key.SetValue(PluginValue, settings);
                key.SetValue(type, settings); // its own settings: enabled, the default line
            }
            types.Add(type);
            UIController.Instance.LinkedPluginDataManager = host;
            UIController.Instance.PluginManager.RegisterAllPlugins(host, "30");
            host.RegisterPluginEvents();
            return UIController.Instance.PluginManager.GetPlugin(name);
        }

        // The stand-in CRM: the search settings and the call log's entity (server settings), one
        // contact and the account entity.
        static Organization Seed(Organization organization)
        {
            organization.Add(new Entity("alvoria_setting") { ["alvoria_name"] = FieldsSetting, ["alvoria_value"] =
                "<Fields><contact><PrimaryId>contactid</PrimaryId><MainField>fullname</MainField><SearchOnCall>true</SearchOnCall><ResultFields>fullname</ResultFields><SearchFields>telephone1</SearchFields></contact></Fields>" });
            organization.Add(new Entity("alvoria_setting") { ["alvoria_name"] = "ClientConfig-GetHistoryQuery", ["alvoria_value"] = "phonecall" });
            organization.Add(new Entity("contact") { ["fullname"] = "Ada Lovelace", ["telephone1"] = "+49301234567" });
            organization.AddEntity("phonecall");
            organization.AddEntity("account");
            return organization;
        }

        public void Dispose()
        {
            RegistryController.Instance.BaicPreprocessing = false; // the setting is kept in memory too
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Root))
            {
                key.DeleteValue(RegistryController.PluginsToLoad, false);
                key.DeleteValue(PluginValue, false);
                foreach (string type in types)
                    key.DeleteValue(type, false);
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

        // A typed search whose number is also in the call index lists the contact and the index
        // entry, whose name entry is not the one results are sorted by.
        [Fact]
        public void SearchListsTheContactBesideItsCallIndexEntry()
        {
            crm.Add(new Entity("new_callindex") { ["new_number"] = "301234567", ["new_username"] = "Ada" });
            var found = NorreVio.DAL.EntitySearch.Instance.Search(new[] { "301234567" });
            Assert.Equal(new[] { "contact", "new_callindex" }, found.Select(m => m.NameListEntries[0].EntityType).OrderBy(t => t));
        }

        // Today's open call of a power campaign activity puts the activity in the dialer's lists,
        // with its campaign and its settings from the linked activity.
        [Fact]
        public void TodaysCampaignCallListsItsCampaignActivity()
        {
            var campaign = new EntityReference("campaign", Guid.NewGuid()) { Name = "Spring" };
            Guid activity = Guid.NewGuid();
            crm.Add(new Entity("crmspam_powercampaignactivity", activity) { ["powercampaignactivityid"] = activity, ["crmspam_campaignid"] = campaign, ["crmspam_previewtime"] = 30 });
            crm.Add(new Entity("phonecall") { ["subject"] = "Spring calls", ["scheduledend"] = DateTime.UtcNow.Date, ["regardingobjectid"] = campaign,
                ["ellerel_powercampaignactivityid"] = activity, ["prioritycode"] = new OptionSetValue(1), ["ellerel_hiddenactivity"] = false });

            var list = NorreVio.DAL.PredictiveDialer.ReadPredictiveDialerList().Single();
            Assert.Equal(1, list.AllPlannedCalls);
            Assert.Equal("Spring", list.RegardingCampaignName);
            Assert.Equal(30, list.PreprocessingSeconds);
        }

        // Two lists of the power dialer's own entities, neither with processing times: the second
        // list takes the default times as the first does.
        [Fact]
        public void CustomListsWithoutProcessingTimesAllTakeTheDefault()
        {
            var dialer = NorreVio.DAL.PredictiveDialer.pDStateDictionary;
            bool stateAdded = !dialer.ContainsKey("6"); // a state known: the metadata is not read again
            if (stateAdded) dialer.Add("6", "Claimed");
            UIController.Instance.CanUseExtendedPowerDialing = true;
            UIController.Instance.CrmUserObject = new CrmUser { ID = Guid.NewGuid(), FullName = "Agent" };
            var records = new List<Entity>();
            foreach (string name in new[] { "Morning", "Evening" })
            {
                var list = new Entity("tiptm_pdlist", Guid.NewGuid()) { ["tiptm_name"] = name };
                records.Add(list);
                records.Add(new Entity("tiptm_plannedphonecall", Guid.NewGuid()) { ["tiptm_name"] = name, ["phonenumber"] = "301234567",
                    ["tiptm_pdlistid"] = list.ToEntityReference(), ["scheduledstart"] = DateTime.UtcNow.Date.AddHours(records.Count) });
            }
            records.ForEach(r => crm.Add(r));
            try
            {
                var lists = NorreVio.DAL.PredictiveDialer.ReadPredictiveDialerList().Where(l => l.Origin == NorreVio.Classes.ModelPDL.SourceDomain.NonCompaignActivity).ToList();
                Assert.Equal(new[] { "Morning", "Evening" }, lists.Select(l => l.PdListName));
                Assert.All(lists, l => Assert.Equal(new[] { 60, 60 }, new[] { l.PreprocessingSeconds, l.PostprocessingSeconds }));
            }
            finally
            {
                if (stateAdded) dialer.Remove("6");
                UIController.Instance.CanUseExtendedPowerDialing = null;
                UIController.Instance.CrmUserObject = null;
                records.ForEach(r => UIController.Instance.ManagedConnection.CrmCommunicator.CrmServiceClient.Delete(r.LogicalName, r.Id));
            }
        }

        // Two agents check the same free call at nearly the same time: the second one's claim lands
        // between the first one's check and its claim. Only the agent whose claim landed first gets
        // the call.
        [Fact]
        public void OfTwoAgentsClaimingTheSameFreeCallOnlyOneGetsIt()
        {
            const BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
            var connection = UIController.Instance.ManagedConnection;
            FieldInfo communicator = connection.GetType().GetField("communicator", field);
            CrmService2011 first = connection.CrmCommunicator;
            crm.Add(new Entity("systemuser") { ["domainname"] = "agent2", ["fullname"] = "Agent Two" });
            connection.InitParameters = new InitParameters { CrmServerName = OrganizationServiceFactory.LocalScheme + OrgName, UserName = "agent2" };
            connection.ResetConnection();
            CrmService2011 second = connection.CrmCommunicator;
            connection.InitParameters = new InitParameters { CrmServerName = OrganizationServiceFactory.LocalScheme + OrgName };
            communicator.SetValue(connection, first);

            Guid call = Guid.NewGuid();
            crm.Add(new Entity("phonecall", call) { ["pinpdlentity"] = call, ["statuscode"] = new OptionSetValue(RegistryController.Instance.MyPhoneCallStatus_Open) });
            var dialer = NorreVio.DAL.PredictiveDialer.pDStateDictionary;
            bool stateAdded = !dialer.ContainsKey("6");
            if (stateAdded) dialer.Add("6", "Claimed");
            var secondGot = NorreVio.Classes.ModelPDL.PDCallState.Unknown;
            FieldInfo service = typeof(CrmService2011).GetField("service", field);
            service.SetValue(first, new BeforeFirstUpdate((IOrganizationService)service.GetValue(first), () =>
            {
                communicator.SetValue(connection, second);
                try { secondGot = NorreVio.DAL.PredictiveDialer.CheckIfClaimedPDState(call); }
                finally { communicator.SetValue(connection, first); }
            }));
            try
            {
                var firstGot = NorreVio.DAL.PredictiveDialer.CheckIfClaimedPDState(call);
                Assert.Equal(NorreVio.Classes.ModelPDL.PDCallState.Unprocessed, secondGot);
                Assert.Equal(NorreVio.Classes.ModelPDL.PDCallState.Unknown, firstGot);
            }
            finally
            {
                if (stateAdded) dialer.Remove("6");
                connection.ResetConnection();
            }
        }

        /// <summary>An agent's organisation service that lets another agent act just before its first update.</summary>
        class BeforeFirstUpdate : IOrganizationService
        {
            readonly IOrganizationService service;
            Action other;
            public BeforeFirstUpdate(IOrganizationService service, Action other) { this.service = service; this.other = other; }
            void Other() { Action action = other; other = null; action?.Invoke(); }
            public Guid Create(Entity entity) => service.Create(entity);
            public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet) => service.Retrieve(entityName, id, columnSet);
            public void Update(Entity entity) { Other(); service.Update(entity); }
            public void Delete(string entityName, Guid id) => service.Delete(entityName, id);
            public OrganizationResponse Execute(OrganizationRequest request) { if (request is UpdateRequest) Other(); return service.Execute(request); }
            public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) => service.Associate(entityName, entityId, relationship, relatedEntities);
            public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) => service.Disassociate(entityName, entityId, relationship, relatedEntities);
            public EntityCollection RetrieveMultiple(QueryBase query) => service.RetrieveMultiple(query);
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

        // A call whose contact was deleted since stays in the history, without the contact's name.
        [Fact]
        public void SavedCallStaysInTheHistoryWhenItsContactIsGone()
        {
            Guid contact = crm.Add(new Entity("contact") { ["fullname"] = "Grace Hopper", ["telephone1"] = "+49307654321" });
            CTICallItem call = Ring(307654321);
            call.SaveCallToCrm();
            Assert.True(SpinWait.SpinUntil(() => call.CallSavedInHistory && History.GetHistoryItems().Any(h => h.ID == call.ID), 10000));
            UIController.Instance.ManagedConnection.CrmCommunicator.CrmServiceClient.Delete("contact", contact);
            HistoryItem item = History.GetHistoryItems().FirstOrDefault(h => h.ID == call.ID);
            Assert.NotNull(item);
            Assert.Null(item.CallerName);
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

        // With the parent account preferred, the new activity of a call from a contact of an
        // account names that account as its parent account; a contact of no account names itself.
        [Fact]
        public void NewActivityOfAContactNamesItsParentAccount()
        {
            const BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
            Guid account = crm.Add(new Entity("account") { ["name"] = "Engines" });
            Guid contact = crm.Add(new Entity("contact") { ["fullname"] = "Ada Byron", ["parentaccountid"] = new EntityReference("account", account) });
            Guid single = crm.Add(new Entity("contact") { ["fullname"] = "Mary Somerville" });
            typeof(ServerSettingsController).GetField("preferParentAccount", field).SetValue(ServerSettingsController.Instance, true);
            typeof(ServerSettingsController).GetField("useFromToReciepientOrTo", field).SetValue(ServerSettingsController.Instance, true);
            typeof(RegistryController).GetField("cachedAutoFillRegarding", field).SetValue(RegistryController.Instance, true);
            UIController.Instance.CrmUserObject = new CrmUser { ID = Guid.NewGuid(), FullName = "Agent" };
            try
            {
                var searchSettings = NorreVio.DAL.EntitySearch.Instance.EntitySearchSettingsList;
                searchSettings.First(s => s.CrmEntityType == "contact").ResultFields = new[] { "fullname", "parentaccountid" };
                searchSettings.Add(new EntitySearchSetting { CrmEntityType = "account", CrmPrimaryId = "accountid", Mainfield = "name", ResultFields = new[] { "name" } });
                foreach (var record in new[] { Tuple.Create(contact, account), Tuple.Create(single, single) })
                {
                    var call = new CTICallItem(1, host, PluginDataManager.CallDirection.Incoming);
                    call.AssignedDataObject = new CrmMetaDataObject(new Entity("contact", record.Item1));
                    string url = Uri.UnescapeDataString(call.GetNewActivityUrl());
                    Assert.Contains("parentaccount=" + record.Item2, url);
                    Assert.Contains("regardingobjectid=" + record.Item2, url);
                }
            }
            finally
            {
                typeof(ServerSettingsController).GetField("preferParentAccount", field).SetValue(ServerSettingsController.Instance, null);
                typeof(ServerSettingsController).GetField("useFromToReciepientOrTo", field).SetValue(ServerSettingsController.Instance, null);
                typeof(RegistryController).GetField("cachedAutoFillRegarding", field).SetValue(RegistryController.Instance, null);
                UIController.Instance.CrmUserObject = null;
                typeof(NorreVio.DAL.EntitySearch).GetField("_entitySearchSettingsList", field).SetValue(NorreVio.DAL.EntitySearch.Instance, null);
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

        // A call id no plug-in claims, with no plug-in marked default, gets the host's own images.
        [Fact]
        public void UnclaimedCallWithoutDefaultPluginGetsTheHostsImages()
        {
            var manager = new PluginManager();
            manager.AllPlugins.Add(plugin);
            Assert.Equal(0, manager.GetImageListOffsetForCallID(1));
        }

        // The note of a call goes to its record and holds only attributes a note has (those of
        // a note as CRM stores one).
        [Fact]
        public void NoteOfACallIsCreatedOnItsRecord()
        {
            var service = UIController.Instance.ManagedConnection.CrmCommunicator;
            Guid contact = crm.Add(new Entity("contact") { ["fullname"] = "Emmy Noether" });
            service.Create(new Entity("annotation") { ["subject"] = "Earlier call", ["notetext"] = "Called back", ["objectid"] = new EntityReference("contact", contact) });
            var noteAttributes = ((Microsoft.Xrm.Sdk.Messages.RetrieveEntityResponse)service.Execute(new Microsoft.Xrm.Sdk.Messages.RetrieveEntityRequest
                { LogicalName = "annotation", EntityFilters = Microsoft.Xrm.Sdk.Metadata.EntityFilters.Attributes })).EntityMetadata.Attributes.Select(a => a.LogicalName).ToList();

            Guid note = NorreVio.Helper.ControllerHelper.CreateNoteActivity(contact, "contact");

            Entity created = service.Retrieve("annotation", note, new ColumnSet(true));
            Assert.Equal(contact, created.GetAttributeValue<EntityReference>("objectid")?.Id);
            Assert.Empty(created.Attributes.Keys.Where(name => !noteAttributes.Contains(name)));
        }

        // A phone call entity with cf_duration and no new_duration: the duration of a new phone
        // call activity goes into cf_duration.
        [Fact]
        public void PhoneCallActivityKeepsItsDurationInCfDuration()
        {
            var service = UIController.Instance.ManagedConnection.CrmCommunicator;
            crm.Add(new Entity("phonecall") { ["subject"] = "Earlier call", ["cf_duration"] = 1.5m });
            ALVORIA.CrmDataProvider.MetaData.MetaDataManager.Instance.GetMetaData(UIController.Instance.ManagedConnection, true);
            ForgetOrganizationCaches();
            Guid contact = crm.Add(new Entity("contact") { ["fullname"] = "Lise Meitner" });

            Guid id = NorreVio.Helper.ControllerHelper.CreatePhoneCallActivity("Call", "", contact, "contact", null, null, "301112222", false, null, null, 2.5m);

            Assert.NotEqual(Guid.Empty, id);
            Entity created = service.Retrieve("phonecall", id, new ColumnSet(true));
            Assert.Equal(2.5m, created.GetAttributeValue<decimal?>("cf_duration"));
            Assert.False(created.Contains("new_duration"));
        }

        // The letter of an incoming conversation comes from its contact to the user.
        [Fact]
        public void IncomingLetterComesFromItsContact()
        {
            var service = UIController.Instance.ManagedConnection.CrmCommunicator;
            Guid contact = crm.Add(new Entity("contact") { ["fullname"] = "Marie Curie" });

            Guid letter = NorreVio.Helper.ControllerHelper.CreateLetterActivity("Chat", "Hello", new List<CrmMetaDataObject> { new CrmMetaDataObject(new Entity("contact", contact)) }, null, null, false);

            Entity created = service.Retrieve("letter", letter, new ColumnSet(true));
            Assert.Equal(contact, created.GetAttributeValue<EntityCollection>("from").Entities.Single().GetAttributeValue<EntityReference>("partyid").Id);
            Assert.Equal("systemuser", created.GetAttributeValue<EntityCollection>("to").Entities.Single().GetAttributeValue<EntityReference>("partyid").LogicalName);
        }

        // A chat session's conversation id of 46 characters is cut to 45 like longer ones.
        [Fact]
        public void ChatSessionKeepsAtMost45CharactersOfItsId()
        {
            string id = new string('a', 46);

            Guid chat = NorreVio.Helper.ControllerHelper.CreateChatActivity("Chat", "Hello", id, null, false);

            Entity created = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve("new_chatsession", chat, new ColumnSet(true));
            Assert.Equal(id.Substring(0, 45), created.GetAttributeValue<string>("new_callguid"));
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
            // (through the controller, which keeps what an earlier dial read)
            RegistryController.Instance.BaicPreprocessing = true;
            RegistryController.Instance.LocalDialingNumberLength = "7";
            RegistryController.Instance.OutsideAccess = "9";
            ViewModelLocator.MainStatic.UserInterfaceCommunication = new NoUserInterface();

            UIController.Instance.CallNumber("1234567");

            Assert.True(SpinWait.SpinUntil(() => host.ActiveCall != null && host.ActiveCall.CalledNumber == "91234567", 15000), "dialed: " + host.ActiveCall?.CalledNumber);
            // the far end's hang-up ends the call before the next test rings
            Assert.True(SpinWait.SpinUntil(() => host.ActiveCall == null && !plugin.CallActive, 10000), "the line is still busy");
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

        // The simulator's far end hangs up a second after each dial; the line is free again for the next.
        [Fact]
        public void DialsInARowEachGoOutAfterTheFarEndHungUp()
        {
            ViewModelLocator.MainStatic.UserInterfaceCommunication = new NoUserInterface();
            foreach (string number in new[] { "1234567", "7654321" })
            {
                UIController.Instance.CallNumber(number);
                Assert.True(SpinWait.SpinUntil(() => host.ActiveCall?.CalledNumber == number, 15000), "dialed: " + host.ActiveCall?.CalledNumber);
                Assert.True(SpinWait.SpinUntil(() => host.ActiveCall == null && !plugin.CallActive, 10000), "the line is still busy");
            }
        }

        // A call rung at Skype reaches the host as incoming with its contact; a dial goes out on Skype.
        [Fact]
        public void SkypeCallsComeInWithTheirContactAndGoOut()
        {
            ILinePlugin skype = Register("SKYPEWrapper.dll", "ALVORIA.SkypeWrapper.SkypeWrapper", "SkypePlugin");
            try
            {
                SkypeApi.SkypeClient.Instance.IncomingCall("301234567", "Ada");
                AssertIncomingWithContact("301234567", SpinWait.SpinUntil);
                Assert.True(skype.DropCall());
                AssertDialGoesOut(skype, SpinWait.SpinUntil);
            }
            finally { skype.DropCall(); skype.ShutDown(); }
        }

        // A call rung at the Ubity line (its SIP line and the provider's call list) reaches the host
        // as incoming with its contact; a dial goes out through the provider's API.
        [Fact]
        public void UbityCallsComeInWithTheirContactAndGoOut()
        {
            var api = new UbityApi.UbityApiServer("test-key");
            api.Start(Sip.SipTest.FreePort());
            using (var registry = new Sip.SipRegistry("Ubity"))
            {
                registry.Set("UbityKey", api.Key).Set("UbityExtension", "100").Set("UbityServer", "127.0.0.1")
                    .Set("UbityUsername", "2001").Set("UbityPassword", "secret").Set("UbityTimerFrequency", "1").Set("UbityApiUrl", api.Url);
                ILinePlugin ubity = Register("UbityWrapper.dll", "ALVORIA.UbityWrapper.UbityWrapper", "Ubity");
                try
                {
                    api.Ring("301234567", "Ada", "100");
                    Ozeki.VoIP.Pbx.Call("301234567", "2001");
                    AssertIncomingWithContact("301234567", Sip.SipTest.WaitFor);
                    Assert.True(ubity.DropCall());
                    AssertDialGoesOut(ubity, Sip.SipTest.WaitFor);
                }
                finally { ubity.ShutDown(); api.Stop(); }
            }
        }

        void AssertIncomingWithContact(string number, Func<Func<bool>, int, bool> waitFor)
        {
            Assert.True(waitFor(() => host.ActiveCall != null && host.ActiveCall.CrmInfoRead, 10000), "the call was not looked up");
            Assert.Equal(PluginDataManager.CallDirection.Incoming, host.ActiveCall.CallDirection);
            Assert.Equal(number, host.ActiveCall.CallerNumber);
            Assert.Equal("Ada Lovelace", host.ActiveCall.AssignedDataObject.PrimaryValue);
        }

        void AssertDialGoesOut(ILinePlugin line, Func<Func<bool>, int, bool> waitFor)
        {
            Assert.True(waitFor(() => host.ActiveCall == null, 10000), "the call did not end");
            ViewModelLocator.MainStatic.UserInterfaceCommunication = new NoUserInterface();
            UIController.Instance.CallNumber("1234567");
            Assert.True(waitFor(() => host.ActiveCall?.CalledNumber == "1234567", 10000), "dialed: " + host.ActiveCall?.CalledNumber);
            Assert.Equal(PluginDataManager.CallDirection.Outgoing, host.ActiveCall.CallDirection);
            Assert.Same(line, UIController.Instance.PluginManager.GetPluginForCallID(host.ActiveCall.UniqueCallIdentifier));
        }

        // Both DorroNo plug-ins loaded by PluginManager on the lines their pages store: a call on
        // the second line reaches the host as incoming with its number and contact, and a dial,
        // after DropAllCalls' re-initialize, goes out on the second plug-in's own line.
        [Fact]
        public void BothDorroNoPluginsCallsReachTheHostFromTheirOwnLines()
        {
            UIController.Instance.PluginManager.RegisteredPlugins.Clear();
            UIController.Instance.PluginManager.AllPlugins.Clear();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Root))
            {
                key.SetValue(RegistryController.PluginsToLoad, "HostTestDorroNo|HostTestDorroNo2");
                key.SetValue("HostTestDorroNo", Path.Combine(PluginLoading.BinFolder, "DorroNoWrapper.dll") + "|ALVORIA.DorroNoWrapper.DorroNoCtrl|False|False");
                key.SetValue("HostTestDorroNo2", Path.Combine(PluginLoading.BinFolder, "DorroNo2Wrapper.dll") + "|ALVORIA.DorroNoWrapper2.DorroNoCtrl2|False|True");
                key.SetValue("line_name", "DorroNo Line 1");
                key.SetValue("line_name2", "DorroNo Line 2");
            }
            UIController.Instance.PluginManager.RegisterAllPlugins(host, "30");
            ILinePlugin first = UIController.Instance.PluginManager.RegisteredPlugins[0], second = UIController.Instance.PluginManager.RegisteredPlugins[1];
            try
            {
                host.RegisterPluginEvents();
                Assert.Equal("DorroNo Line 2", host.RetrieveTapiLine2());
                Assert.True(first.PluginReady && second.PluginReady);

                int ringing = global::DorroNo.KDPhoneClass.RingLine(1, "301234567");
                Assert.True(SpinWait.SpinUntil(() => host.ActiveCall != null && host.ActiveCall.CrmInfoRead, 10000), "the call was not looked up");
                Assert.Equal(PluginDataManager.CallDirection.Incoming, host.ActiveCall.CallDirection);
                Assert.Equal("301234567", host.ActiveCall.CallerNumber);
                Assert.Equal("Ada Lovelace", host.ActiveCall.AssignedDataObject.PrimaryValue);
                Assert.Same(second, UIController.Instance.PluginManager.GetPluginForCallID(host.ActiveCall.UniqueCallIdentifier));
                global::DorroNo.KDPhoneClass.RemoteHangUp(ringing);
                Assert.Null(host.ActiveCall);

                ViewModelLocator.MainStatic.UserInterfaceCommunication = new NoUserInterface();
                UIController.Instance.CallNumber("401234567");
                Assert.True(SpinWait.SpinUntil(() => host.ActiveCall != null && host.ActiveCall.CalledNumber.EndsWith("401234567"), 15000), "dialed: " + host.ActiveCall?.CalledNumber);
                Assert.Same(second, UIController.Instance.PluginManager.GetPluginForCallID(host.ActiveCall.UniqueCallIdentifier));
                string line = null;
                ((global::DorroNo.KDPhone)second.GetType().BaseType.GetField("kdPhone", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(second)).ExtPhoneGetDisplay(ref line);
                Assert.Equal("DorroNo Line 2", line);
            }
            finally
            {
                first.ShutDown();
                second.ShutDown();
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Root))
                    foreach (string name in new[] { "HostTestDorroNo", "HostTestDorroNo2", "line_name", "line_name2" })
                        key.DeleteValue(name, false);
            }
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
