using System;
using System.ComponentModel;
using System.Linq;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.DAL;
using NorreVio.Helper;
using NorreVio.Models;

namespace NorreVio.ViewModel
{
    public partial class MainViewModel
    {
        /// <summary>
        /// Tool tip of the tray icon: program version and CRM user.
        /// </summary>
        public string Title { get; private set; } = "NorreVio";

        internal void UpdateTitle()
        {
            string title = "NorreVio " + UIController.Instance.CTIVersionMajorMinor;
            try
            {
                title += Environment.NewLine + UIController.Instance.ManagedConnection.InitParameters.ActiveProfile;
            }
            catch
            {
            }
            Title = title;
            RaisePropertyChanged("Title");
        }

        /// <summary>
        /// Called when the chat plug-in is ready.
        /// </summary>
        public void StartChats()
        {
            AreChatsEnabled = true;
        }

        public CrmConnection CrmConnection
        {
            get { return UIController.Instance.CrmConnection; }
        }

        /// <summary>
        /// The dial-out view model is this one.
        /// </summary>
        public MainViewModel CallViewModel
        {
            get { return this; }
        }

        public SettingsDataModel GetCurrentSetting()
        {
            return new SettingsDataModel();
        }

        /// <summary>
        /// The search setting of an entity, by its logical name.
        /// </summary>
        public EntitySearchSetting GetEntitySetting(SettingsDataModel setting, string typeName)
        {
            return EntitySearch.Instance.EntitySearchSettingsList.FirstOrDefault(s => s.CrmEntityType == typeName);
        }

        /// <summary>
        /// Without a CRM connection the settings cannot open; the worker tries the connection again.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = UIController.Instance.CrmConnection.CanConnect();
        }

        /// <summary>
        /// A connection found opens the settings, else the user is told the CRM is not reachable.
        /// </summary>
        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && e.Result is bool && (bool)e.Result)
            {
                UIController.Instance.CanConnectCRM = true;
                CommandShowSettingsAction();
            }
            else
            {
                ShowException(new CustomException(404, LocalizeMessages.CrmConnectionNotAvailable));
            }
        }
    }
}
