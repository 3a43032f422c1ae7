using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Threading;
using CTIWPFControls.IMembers;
using GalaSoft.MvvmLight.Threading;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.Interfaces;
using NorreVio.Models;
using NorreVio.ViewModel;
using Xunit;

namespace NorreVio.Tests.Ui
{
    /// <summary>
    /// The user interface DLL as the main program joins it, and the balloon's call list below its
    /// views (WPF itself does not run here).
    /// </summary>
    [Collection("NorreVio host")]
    public class UserInterfaceTests
    {
        [Fact]
        public void StartupLoadsTheInterfaceDllAndHandsItsCommunicationToTheMainViewModel()
        {
            IUserInterfaceCommunication before = ViewModelLocator.MainStatic.UserInterfaceCommunication;
            MethodInfo setApplicationPath = typeof(UIController).GetMethod("SetApplicationPath", BindingFlags.Instance | BindingFlags.NonPublic);
            string applicationPath = UIController.Instance.ApplicationPath;
            try
            {
                // The program runs from the install folder, where the interface DLL lies beside it.
                setApplicationPath.Invoke(UIController.Instance, new object[] { PluginLoading.BinFolder });
                ViewModelLocator.MainStatic.UserInterfaceCommunication = null;
                Type startup = typeof(UIController).Assembly.GetType("StartupController");
                startup.GetMethod("LoadUserInterface", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(FormatterServices.GetUninitializedObject(startup), null);

                IUserInterfaceCommunication communication = ViewModelLocator.MainStatic.UserInterfaceCommunication;
                Assert.Equal("CTIWPFControls.IMembers.UserInterfaceCommunication", communication.GetType().FullName);
                Assert.Equal("BalloonPresenter", communication.BalloonInterface.GetType().FullName);
            }
            finally
            {
                setApplicationPath.Invoke(UIController.Instance, new object[] { applicationPath });
                ViewModelLocator.MainStatic.UserInterfaceCommunication = before;
            }
        }

        /// <summary>
        /// A call the plug-in ends is found in the balloon's list by its id, also when it was
        /// announced (negative id), and is marked disconnected there.
        /// </summary>
        [Fact]
        public void EndedCallIsMarkedDisconnectedInTheCallList()
        {
            PropertyInfo uiDispatcher = typeof(DispatcherHelper).GetProperty("UIDispatcher");
            object dispatcherBefore = uiDispatcher.GetValue(null);
            List<CallModelPluginData> cached = ViewModelLocator.MainStatic.CachedCallList;
            List<CallModelPluginData> cachedBefore = cached.ToList();
            try
            {
                // The balloon changes its list on the UI dispatcher: here, the test's thread.
                uiDispatcher.SetValue(null, Dispatcher.CurrentDispatcher);
                var other = new CallModelPluginData { PluginCallID = 8, IsActive = true };
                var announced = new CallModelPluginData { PluginCallID = -7, IsActive = true };
                cached.Clear();
                cached.Add(other);
                cached.Add(announced);

                new UserInterfaceCommunication().BalloonInterface.DeleteCall(new CTICallItem { UniqueCallIdentifier = 7 });

                Assert.Equal((int)CTIWPFControls.Classes.ALVORIACallState.Disconnected, announced.State);
                Assert.Equal(0, announced.PluginCallID);
                Assert.False(announced.IsActive);
                Assert.True(other.IsActive);
            }
            finally
            {
                cached.Clear();
                cached.AddRange(cachedBefore);
                uiDispatcher.SetValue(null, dispatcherBefore);
            }
        }

        /// <summary>
        /// The tray menu's chat entry and clipboard entry follow their values: the main view model
        /// tells the menu when chats are enabled and when the clipboard text changes.
        /// </summary>
        [Fact]
        public void TrayMenuHearsOfEnabledChatsAndNewClipboardText()
        {
            MainViewModel main = ViewModelLocator.MainStatic;
            bool chatsBefore = main.AreChatsEnabled;
            string clipboardBefore = main.ClipbordText;
            var changed = new List<string>();
            System.ComponentModel.PropertyChangedEventHandler record = (sender, e) => changed.Add(e.PropertyName);
            main.PropertyChanged += record;
            try
            {
                main.AreChatsEnabled = true;
                main.ClipbordText = "0301234567";

                Assert.Contains("AreChatsEnabled", changed);
                Assert.Contains("ClipbordTextFormated", changed);
            }
            finally
            {
                main.PropertyChanged -= record;
                main.AreChatsEnabled = chatsBefore;
                main.ClipbordText = clipboardBefore ?? string.Empty;
            }
        }
    }
}
