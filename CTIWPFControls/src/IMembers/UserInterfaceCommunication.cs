using NorreVio.Interfaces;
using CTIWPFControls.ViewModel;
using ViewModelLocator = ALVORIA.UIAutomation.CTIUserInterface;

namespace CTIWPFControls.IMembers
{
    /// <summary>
    /// Balloon interface
    /// </summary>
    public class UserInterfaceCommunication : IUserInterfaceCommunication
    {
        #region Construction and Destruction

        /// <summary>
        /// Create an instance of the UserInterfaceCommunication.
        /// </summary>
        public UserInterfaceCommunication()
        {
            this.BalloonInterface = new BalloonPresenter();
            // SetSize is called straight after construction so the balloon uses its stored size
            // from the start.
            this.BalloonInterface.SetSize();
        }
        #endregion
        #region IUserInterfaceCommunication Interface
        /// <summary>
        /// Calls the History Show Method, that opends an history window element.
        /// </summary>
        public void ShowHistory()
        {
            ViewModelLocator.MainStatic.ShowHistory();
        }

        /// <summary>
        /// Show user State (computed)
        /// </summary>
        /// <param name="IsVisible">teh visibility mode</param>
        public void SetUserState(bool IsVisible)
        {
            ViewModelLocator.MainStatic.ShowUserState(IsVisible);
        }

        /// <summary>
        /// Show useful user information when something goes sideway.
        /// </summary>
        /// <param name="exception">The detail which you should pass for support purpose.</param>
        public void ShowExceptionWindow(System.Exception exception)
        {
            try
            {
                // Intentional
                var x = new ExceptionWindow { UnhandledException = exception, Topmost = true };
                x.ShowDialog();
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Show Exception to user in customer language.
        /// </summary>
        /// <param name="errorCode">ErrorCode 404 for unhandled NetworkException,
        /// ErrorCode 9874642</param>
        /// <param name="message">customer language message.</param>
        /// <param name="details">ItDetails like Exception.</param>
        /// <param name="linkText">Text to show for hyperlink.</param>
        /// <param name="linkUri">URI to hyperlink.</param>
        /// <param name="button1">Label for btn1</param>
        /// <param name="button2">Label for btn2</param>
        /// <param name="button3">Label for btn3</param>
        public void ShowExpectedExceptionWindow(int errorCode, string message, string details, string linkText, string linkUri, string button1, string button2, string button3)
        {
            // Here a failure is not swallowed. It falls back to a plain message box showing the
            // message and stack trace.
            try
            {
                // Intentional
                var x = new ExpectedExceptionWindow(
                    errorCode,
                    message,
                    details,
                    linkText,
                    linkUri,
                    button1,
                    button2,
                    button3)
                { Topmost = true };
                    x.ShowDialog(); 
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Content:" + ex.Message + System.Environment.NewLine + "StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Show PersonalNumberList for phone lookup.
        /// </summary>
        /// <param name="number">The number requested by user</param>
        public void ShowPersonalNumberList(string number)
        {
            // The number is passed on unchanged and is not validated here.
            ViewModelLocator.MainStatic.ShowPersonalNumberList(number);
        }

        /// <summary>
        /// Balloon interface
        /// </summary>
        public IBalloonInterface BalloonInterface { get; private set; }
        #endregion

        /// <summary>
        /// Show the chat control either when double clicking the tray icon or programmatically 
        /// via the corresponding interface method.
        /// </summary>
        public void ShowChat()
        {
            ViewModelLocator.MainStatic.ShowChat();
        }

        /// <summary>
        /// Show the predictive dialer control either when double clicking the tray icon or programmatically 
        /// via the corresponding interface method.
        /// </summary>
        public void ShowPredictiveDialer()
        {
            ViewModelLocator.MainStatic.ShowPredictiveDialer();
        }

        /// <summary>
        /// Show the predictive dialer with the parameter list.
        /// </summary>
        public void ShowPredictiveDialer(System.Collections.Generic.List<NorreVio.Classes.ModelPDL.PDList> param)
                {
            ViewModelLocator.MainStatic.ShowPredictiveDialer(param);
        }
    }
}
