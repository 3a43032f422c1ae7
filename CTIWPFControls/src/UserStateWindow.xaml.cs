/*
 * A window for choosing the user's state with a note and sending it to the CRM through UserState.
 * It also runs in a hidden mode that only registers a global hotkey. In visible mode, loading
 * fills the state list, gives default colours to options without one, and preselects the current
 * state. It also shows how long ago that state was set, refreshed each minute by a timer, and
 * places the window at a position saved in the registry or centres it. In hidden mode, loading
 * reads the key and modifiers from the same registry key and registers a CustomHotKey, whose press
 * executes a view-model command. Closing in visible mode saves the window position back to the
 * registry.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Forms;
using NorreVio.Controller;
using NorreVio.Classes.Hotkeys;
using NorreVio.ViewModel;
using NorreVio.Classes;
using static NorreVio.Classes.UserState;
using GalaSoft.MvvmLight.CommandWpf;

namespace CTIWPFControls
{
    /// <summary>
    /// Interaction logic for UserStateWindow.xaml
    /// </summary>
    public partial class UserStateWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region UserStateWindow

        public Dictionary<int, string> optionList = new Dictionary<int, string>();

        public RelayCommand SetStatusCommand { get; private set; }
        public RelayCommand CancelStatusCommand { get; private set; }

        private System.Windows.Forms.Timer userStateTimer;
        private DateTime stateDateTime;

        /// <summary>
        /// True builds the interactive form; false keeps the window hidden and only registers the
        /// hotkey.
        /// </summary>
        private bool isVisibleStateWindow = true;


        public UserStateWindow(bool isVisible)
        {
            InitializeComponent();
            this.DataContext = this;

            SetStatusCommand = new RelayCommand(SetUserState);
            CancelStatusCommand = new RelayCommand(CancelSetUserState);

            isVisibleStateWindow = isVisible;
        }

        private void CancelSetUserState()
        {
            this.Close();
        }

        /// <summary>
        /// Shared by SetStatusCommand and the Return-key handlers. It sends the chosen option and
        /// note, then closes the window, which runs window_Closing.
        /// </summary>
        private void SetUserState()
        {
            int selectedOption = 0;
            string selectedStateText = "";
            UserStateClass _userStateClass =new UserStateClass();
            try
            {
                // A direct unbox works only for a boxed int. Other value types fall to
                // Convert.ToInt32, which parses strings and returns 0 for a null selection.
                selectedOption = (int)this.stateComboBox.SelectedValue;
            }
            catch
            {
                selectedOption = Convert.ToInt32(this.stateComboBox.SelectedValue);
            }


            selectedStateText = noteTextBox.Text;

            new UserState().SetUserStateToCrm(selectedOption, selectedStateText);
            this.Close();
        }

        /// <summary>
        /// Also invoked from gridUserState_Loaded, so the full setup runs each time either handler
        /// fires.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<UserStateClass> userStateOptionList = new List<UserStateClass>();

            UserState userState = new UserState();


            if(!isVisibleStateWindow)
            {
                this.Visibility = System.Windows.Visibility.Hidden;

                if (userState.IsUserStateInstalled())
                {
                    // The hotkey host needs the window's HwndSource, which exists once the window
                    // has loaded, even while it is hidden.
                    HotKeyHost hotKeyHost = new HotKeyHost(System.Windows.PresentationSource.FromVisual(rootWindow) as System.Windows.Interop.HwndSource);

                    RegistryKey hotKey = Registry.CurrentUser.OpenSubKey(RegistryController.Instance.CallInfoRoot);
                    if (hotKey == null)
                    {
                        return;
                    }

                    // Reads the key name from the registry. No hotkey is registered if the stored
                    // value is not a Key member name, and the default "ctrl+Alt+U" is not one. Modifier
                    // flags are stored separately as "True"/"False" strings.
                    string hk_userStateKeyValue = hotKey.GetValue("userStateKeyValue", "ctrl+Alt+U").ToString();
                    // The modifier values are read as strings. A missing value defaults to false,
                    // whose ToString is "False". bool.Parse accepts only "True" or "False",
                    // ignoring case, and throws on anything else.
                    string hk_shiftPressed = hotKey.GetValue("hk_ShiftPressed", false).ToString();
                    string hk_altPressed = hotKey.GetValue("hk_AltPressed", false).ToString();
                    string hk_controlPressed = hotKey.GetValue("hk_ControlPressed", false).ToString();

                    Key key;
                    if (!Enum.TryParse(hk_userStateKeyValue, out key))
                    {
                        return;
                    }
                    // Modifiers are OR-ed together. For example, alt "True" and control "True"
                    // give Alt|Control.
                    ModifierKeys modifier = ModifierKeys.None;
                    if (bool.Parse(hk_altPressed))
                    {
                        modifier |= ModifierKeys.Alt;
                    }
                    if (bool.Parse(hk_controlPressed))
                    {
                        modifier |= ModifierKeys.Control;
                    }
                    if (bool.Parse(hk_shiftPressed))
                    {
                        modifier |= ModifierKeys.Shift;
                    }

                    hotKeyHost.AddHotKey(new CustomHotKey("userStateKeyValue", key, modifier, true));
                }
            }
            else
            {
                string currentStatus = string.Empty;
                string statusChangedAt = string.Empty;

                userStateOptionList = userState.GetUserStateOptionList();

                foreach (UserStateClass item in userStateOptionList)
                {
                    // Only options without a colour get one, as a fixed ARGB string per ID. Two of
                    // the IDs share the same colour, and other IDs stay empty.
                    if (String.IsNullOrEmpty(item.Color))
                    {
                        if (item.ID == 100000000)
                        {
                            item.Color = "#FF00FF00";

                        }
                        if (item.ID == 100000001)
                        {
                            item.Color = "#FFFF0000";
                        }
                        if (item.ID == 100000002)
                        {
                            item.Color = "#FFFF8800";
                        }
                        if (item.ID == 100000003)
                        {
                            item.Color = "#FF0000FF";
                        }
                        if (item.ID == 100000004)
                        {
                            item.Color = "#FF00FF00";
                        }
                    }
                }


                stateComboBox.ItemsSource = userStateOptionList;

                // The first option is a default; the known current state, when present, overrides
                // it below.
                stateComboBox.SelectedIndex = 0;

                userState.GetCurrentUserState(ref currentStatus, ref statusChangedAt);

                // Elapsed time is shown only when both the current state and its change time are
                // known. statusChangedAt must be parseable by DateTime.Parse, or loading
                // throws.
                if (currentStatus != string.Empty && statusChangedAt != string.Empty)
                {
                    setTimeLabel.Visibility = System.Windows.Visibility.Visible;
                    elapsedTimeLabel.Visibility = System.Windows.Visibility.Visible;

                    stateComboBox.SelectedValue = currentStatus;
                    stateDateTime = DateTime.Parse(statusChangedAt);
                    setTimeLabel.Content = string.Format("Valittu {0} klo {1}", stateDateTime.ToShortDateString(), stateDateTime.ToShortTimeString());

                    SetUserStateWorkingTime();
                    // A Windows Forms timer ticks on the thread that created it, so the tick
                    // handler can set the label directly. The 60000 ms interval matches the
                    // label's minute resolution.
                    userStateTimer = new System.Windows.Forms.Timer();
                    userStateTimer.Interval = 60000;
                    userStateTimer.Tick += new System.EventHandler(OnUserStateTimerElapsed);
                    userStateTimer.Start();
                }
                else
                {
                    setTimeLabel.Visibility = System.Windows.Visibility.Hidden;
                    elapsedTimeLabel.Visibility = System.Windows.Visibility.Hidden;
                }
                this.Topmost = true;
                this.WindowState = System.Windows.WindowState.Normal;
                this.Visibility = System.Windows.Visibility.Visible;

                RegistryKey callInfoKey = Registry.CurrentUser.OpenSubKey(RegistryController.Instance.CallInfoRoot);

                // A missing registry key is treated like a missing value, which leads to centring.
                string xLocation = callInfoKey == null ? string.Empty : callInfoKey.GetValue("xLocation", string.Empty).ToString();
                string yLocation = callInfoKey == null ? string.Empty : callInfoKey.GetValue("yLocation", string.Empty).ToString();

                if (xLocation == string.Empty)
                {
                    System.Windows.Rect workArea = System.Windows.SystemParameters.WorkArea;
                    // Centres within the work area. For example, with work area width 1920 at left
                    // 0 and window width 400, Left = (1920 - 400) / 2 + 0 = 760.
                    this.Left = ((workArea.Width - this.Width) / 2) + workArea.Left;
                    this.Top = ((workArea.Height - this.Height) / 2) + workArea.Top;
                }
                else
                {
                    // window_Closing wrote these doubles through RegistryKey.SetValue, which
                    // stores them as strings, so they are parsed back here.
                    this.Left = Convert.ToDouble(xLocation);
                    this.Top = Convert.ToDouble(yLocation);
                }
            }
            stateComboBox.Focus();
        }

        #region Function

        /// <summary>
        /// Uses the Hours and Minutes components, so hours stay below 24. For example, 1 day 2 h 5
        /// min gives "1pv 02:05", and 3 h 7 min gives "03:07".
        /// </summary>
        private void SetUserStateWorkingTime()
        {
            TimeSpan timeInterval = DateTime.Now - stateDateTime;
            if (timeInterval.Days > 0)
            {
                elapsedTimeLabel.Content = timeInterval.Days.ToString() + "pv " + timeInterval.Hours.ToString("00") + ":" + timeInterval.Minutes.ToString("00");
            }
            else
            {
                elapsedTimeLabel.Content = timeInterval.Hours.ToString("00") + ":" + timeInterval.Minutes.ToString("00");
            }
        }
        #endregion

        #region event
        /// <summary>
        /// Forwards to Window_Loaded, so the grid's load event performs the same setup.
        /// </summary>
        private void gridUserState_Loaded(object sender, RoutedEventArgs e)
        {
            Window_Loaded(sender, e);
        }

        private void OnUserStateTimerElapsed(object sender, EventArgs e)
        {
            SetUserStateWorkingTime();
        }


        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }


        #endregion
        #endregion



        #region Class

        /// <summary>
        /// A hotkey that carries a name. The serialization constructor reads back the "name" value
        /// that GetObjectData writes after the base data.
        /// </summary>
        [Serializable]
        public class CustomHotKey : HotKey
        {
            private string _name;

            public CustomHotKey(string name, System.Windows.Input.Key key, System.Windows.Input.ModifierKeys modifiers, bool enabled)
                : base(key, modifiers, enabled)
            {
                Name = name;
            }

            protected CustomHotKey(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                Name = info.GetString("name");
            }

            /// <summary>
            /// Raises the base's change notification only when the name actually changes.
            /// </summary>
            public string Name
            {
                get { return _name; }
                set
                {
                    if (value != _name)
                    {
                        _name = value;
                        OnPropertyChanged(_name);
                    }
                }
            }

            /// <summary>
            /// This is called when the hotkey has been pressed (but before the key press threaded event is raised).
            /// </summary>
            protected override void OnHotKeyPress()
            {
                // Executes the view-model command before the base method raises the key-press
                // event, so the view-model runs first.
                ViewModelLocator.MainStatic.SetUserStateCommandInVisible.Execute(true);
                base.OnHotKeyPress();
            }

            public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("name", Name);
            }
        }

        #endregion

        /// <summary>
        /// Saves the position only in visible mode, so the hidden hotkey window never overwrites
        /// the stored location.
        /// </summary>
        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isVisibleStateWindow)
            {
                double xLocationDouble = Left;
                double yLocationDouble = Top;

                System.Windows.Rect workArea = System.Windows.SystemParameters.WorkArea;
                // Only the bottom edge is clamped. For example, with work area height 1040, window
                // height 300 and Top 900, the saved Top becomes 740.
                if ((yLocationDouble + this.Height) > workArea.Height)
                {
                    yLocationDouble = workArea.Height - this.Height;
                }

                // CreateSubKey opens the key or creates it, so the first close stores a position
                // even when no key exists yet.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryController.Instance.CallInfoRoot);
                // user state
                key.SetValue("xLocation", xLocationDouble);
                key.SetValue("yLocation", yLocationDouble);
            }
        }

        /// <summary>
        /// Return in the combo box submits immediately, like SetStatusCommand.
        /// </summary>
        private void cbOptions_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SetUserState();
            }
        }

        /// <summary>
        /// Return in the note box also submits, so the note cannot contain a line break typed with
        /// Return.
        /// </summary>
        private void txtState_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SetUserState();
            }
        }

        #endregion
    }
}
