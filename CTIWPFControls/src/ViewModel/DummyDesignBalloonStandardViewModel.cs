/*
 * Fills a balloon view model with one fixed sample call and a layout that prefers the telephone
 * tab, and exposes one shared instance of it through the static Instance property.
 */
using NorreVio.Models;
using System;
using System.Windows.Interactivity;
using System.Collections.ObjectModel;
using NorreVio.ViewModel;
using System.Windows;
using NorreVio;
using NorreVio.Classes;
using GalaSoft.MvvmLight.Threading;
using WPFDynamicLocalization.Engine;

namespace CTIWPFControls.ViewModel
{
    public class DummyDesignBalloonStandardViewModel : BalloonStandardViewModel
	{
        /// <summary>
        /// Built once when the type is first used, and Instance always returns this same object;
        /// other instances made with the public constructor each get their own sample call.
        /// </summary>
        private static readonly DummyDesignBalloonStandardViewModel anekdotentante = new DummyDesignBalloonStandardViewModel();
        public DummyDesignBalloonStandardViewModel() {
            // in design mode add dummy call items
            if (CallItems == null) {
                CallItems = new ObservableCollection<CallModelPluginData>();
            }
            var dummyCall = new CallModelPluginData {
                PhoneNumber = "98765",
                PrimaryName = "Gast 1",
                CallDirection = CallModelPluginData.CallDirectionEnum.Incoming,
                CallState = CallModelPluginData.CallStateEnum.Connected,
                BeginDateTime = DateTime.Now.AddHours(-1),
                DisplayValue = "22 GNF, Tel. Test 2",
                Duration = TimeSpan.FromMinutes(22)
            };

            CallItems.Add(dummyCall);

            // Hides the messages tab and marks the telephone tab as preferred, both through the
            // flags and through the enum value.
            HorizontalTabMessagesVisibility = Visibility.Collapsed;
            PreferredHorizontalTabAudio = true;
            PreferredHorizontalTabMessage = false;
            PreferredHorizontalTab = PreferredHorizontalTab.Telephone;
        }

        public static DummyDesignBalloonStandardViewModel Instance
        {
            get {
                return anekdotentante;
            }
        }
    }
}
