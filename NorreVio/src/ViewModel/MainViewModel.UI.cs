using NorreVio.Models;

namespace NorreVio.ViewModel
{
    public partial class MainViewModel
    {
        /// <summary>
        /// A number of a preview dialer list can be dialled once: while it is ready for a call.
        /// </summary>
        public bool ExecutePDLDummyCallCommand(object parameter)
        {
            CrmPhoneNumber number = parameter as CrmPhoneNumber;
            return number != null && number.ReadyForCall;
        }

        public bool ExecutePDLsubCallCommand(object parameter)
        {
            return ExecutePDLDummyCallCommand(parameter);
        }
    }
}
