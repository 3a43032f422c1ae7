using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using NorreVio.Classes;
using NorreVio.Classes.ModelPDL;
using CrmMetaDataObject = NorreVio.Classes.CrmMetaDataObject;
using NorreVio.DAL;
using NorreVio.Helper;
using NorreVio.Models;

namespace NorreVio.Controller
{
    /// <summary>
    /// The members the user interface (ALVORIA.UIAutomation.Notification) calls.
    /// </summary>
    public partial class UIController
    {
        private AccessRoleController accessRoleController;

        /// <summary>
        /// Checks what the signed-in CRM user may do.
        /// </summary>
        public AccessRoleController AccessRoleController => accessRoleController ?? (accessRoleController = new AccessRoleController());

        /// <summary>
        /// Server setting: when the call list is trimmed to CallTreshold, active calls stay on screen.
        /// </summary>
        public bool CallTreshold_KeepCallsOnScreen
        {
            get
            {
                bool keep;
                return bool.TryParse(ServerSettingsController.Instance.ReadSetting("CallTreshold_KeepCallsOnScreen"), out keep) && keep;
            }
        }

        /// <summary>
        /// The personal number list from where SavePersonalNumberListItems stored it: the registry
        /// value (GetPersonalNumberListItems, which falls back to the file) or the file alone.
        /// </summary>
        public IEnumerable<PersonalNumberListItem> GetPersonalNumberList(bool useRegistry)
        {
            if (useRegistry)
            {
                return GetPersonalNumberListItems();
            }

            string path = Path.Combine(ApplicationInfo.ApplicationDataPath, "PersonalNumberList.xml");
            return File.Exists(path) ? XDocument.Load(path).Root.Elements("PersonalNumber").Select(PersonalNumberListItem.Create).ToList() : null;
        }

        /// <summary>
        /// The first record of an entity whose attribute has the value, or null.
        /// </summary>
        public CrmMetaDataObject FindMetaDataObjectByUniqueProperties(string entityName, string attributeName, Guid value)
        {
            QueryByAttribute query = new QueryByAttribute(entityName) { ColumnSet = new ColumnSet(true) };
            query.AddAttributeValue(attributeName, value);
            Entity entity = ManagedConnection.CrmCommunicator.RetrieveMultiple(query).Entities.FirstOrDefault();
            return entity != null ? new CrmMetaDataObject(entity) : null;
        }

        public void OpenBrowserWindow(string url, bool inBackground, RegistryController.PositionDirection direction, bool newWindow)
        {
            // The browser helper opens every page in a new window.
            ControllerHelper.OpenUrlInInternetExplorer(url, direction, !inBackground);
        }

        /// <summary>
        /// Opens the CRM list of the entity's records.
        /// </summary>
        public void OpenListInCRM(string entityName)
        {
            ControllerHelper.OpenUrlInInternetExplorer(CrmHelper.GetCrmEntityUrl(entityName));
        }

        public void InformCTIUserAboutException(string message)
        {
            userNotification?.Invoke("NorreVio", message, false);
        }

        /// <summary>
        /// Reads the predictive dialer lists; what changed reaches the views through PDLListChanged.
        /// </summary>
        public void LoadPDLList(bool runAsync)
        {
            if (runAsync)
            {
                Task.Factory.StartNew(PredictiveDialer.CheckPDL);
            }
            else
            {
                PredictiveDialer.CheckPDL();
            }
        }

        /// <summary>
        /// The first read, while no list is known yet; the dialer then opens with the lists read.
        /// </summary>
        public void LoadInitialPDLListAsync(bool runAsync)
        {
            if (runAsync)
            {
                Task.Factory.StartNew(() => LoadInitialPDLListAsync(false));
                return;
            }
            LoadPDLList(false);
            List<PDList> lists;
            lock (syncLock)
            {
                lists = KnownPDLList.Values.ToList();
            }
            if (NorreVio.ViewModel.ViewModelLocator.MainStatic.ShowPredictiveDialerCommand.CanExecute(lists))
            {
                NorreVio.ViewModel.ViewModelLocator.MainStatic.ShowPredictiveDialerCommand.Execute(lists);
            }
        }

        /// <summary>
        /// A preview of the list was closed: the calls the user claimed from it are released.
        /// </summary>
        public void InformServerPreviewClosed(PDList list, bool runAsync)
        {
            if (runAsync)
            {
                Task.Factory.StartNew(() => PredictiveDialer.FreeMyClaimedCalls(list.ID));
            }
            else
            {
                PredictiveDialer.FreeMyClaimedCalls(list.ID);
            }
        }

        /// <summary>
        /// Calls the chosen (else the first) planned call of the list through the default line.
        /// </summary>
        public void MakeCallFromPredictiveDialer(PDList list)
        {
            PlannedPhoneCall call = list.PlannedPhoneCallsList.FirstOrDefault(p => p.IsSelected) ?? list.PlannedPhoneCallsList.FirstOrDefault();
            if (call != null)
            {
                CallNumber(string.IsNullOrEmpty(call.SelectedPhoneNumber) ? call.PhoneNumber : call.SelectedPhoneNumber);
            }
        }

        /// <summary>
        /// Shows the user the list's own note.
        /// </summary>
        public void SendPersonalNotification(PDList list)
        {
            userNotification?.Invoke(list.PdListName, list.Description, true);
        }
    }
}
