using System.Windows;
using GalaSoft.MvvmLight.Threading;

namespace SIPPortTool2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        static App()
        {
            // DispatcherHelper is set up in the static constructor so it captures the UI
            // dispatcher before any window or view model is created.
            DispatcherHelper.Initialize();
        }
    }
}
