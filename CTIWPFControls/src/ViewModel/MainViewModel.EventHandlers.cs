using System.Linq;
using System.Threading.Tasks;
using NorreVio.Controller;

namespace CTIWPFControls.ViewModel
{
    public partial class MainViewModel
    {
        /// <summary>
        /// A call back from the history dials through the default line, off the UI thread.
        /// </summary>
        private void MakeCallThroughTapiAsync(string number)
        {
            Task.Factory.StartNew(() => UIController.Instance.CallNumber(number));
        }

        /// <summary>
        /// After the lists were released the preview shows the lists now known.
        /// </summary>
        private void DoChangeInPersistence()
        {
            ShowPredictiveDialer(UIController.Instance.KnownPDLList.Values.ToList());
        }
    }
}
