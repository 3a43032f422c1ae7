/*
 * Binds the main window to the port list and the netsh operations. The constructor asks the data
 * service for the DataItem once and mirrors its ports both as text for display and as sorted ints.
 * Opening and closing a port change the int list first, pass it to SaveIntoFile, and roll it back
 * if that fails. After each command, the command lines and output are copied from the DataItem
 * into the Shell* properties and Summary. Changes to CurrentPort and Summary re-evaluate the
 * enabled state of the open, close and copy commands.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SIPPortTool2.Model;

namespace SIPPortTool2.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Every command calls GetInstance on this service, which returns the DataItem created
        /// during the constructor's GetData call.
        /// </summary>
        readonly IDataService _dataService;

        string _welcomeTitle = string.Empty;

        public const string WelcomeTitlePropertyName = "WelcomeTitle";
        public string WelcomeTitle
        {
            get
            {
                return _welcomeTitle;
            }

            set
            {
                if (_welcomeTitle == value)
                {
                    return;
                }
                _welcomeTitle = value;
                RaisePropertyChanged(WelcomeTitlePropertyName);
            }
        }

        /// <summary>
        /// This sorted numeric mirror of the open ports decides whether a port counts as open. It
        /// starts empty, so it can be used even when the load yields no list.
        /// </summary>
        List<int> CurrentOpenPortsDigits = new List<int>();
        /// <summary>
        /// This flag is set only when GetData reports an error. It disables opening ports.
        /// </summary>
        bool _portsLoadFailed;
        /// <summary>
        /// Open and Close are re-evaluated when CurrentPort changes, and Copy when Summary changes.
        /// ShowRules and ShowUrlAcls have no CanExecute check, so they stay enabled.
        /// </summary>
        public RelayCommand CommandOpenPort { get; private set; }
        public RelayCommand CommandClosePort { get; private set; }
        public RelayCommand CommandShowRules { get; private set; }
        public RelayCommand CommandShowUrlAcls { get; private set; }
        public RelayCommand CommandCopyDetails { get; private set; }

        string _currentPort;
        ObservableCollection<string> _openPorts;
        string _status;
        string _shellCommand1;
        string _shellCommand2;
        string _shellFeedback1;
        string _shellFeedback2;
        string _summary;

        /// <summary>
        /// The commands are created before GetData runs because the callback can assign
        /// CurrentPort. The CurrentPort setter calls RaiseCanExecuteChanged on CommandOpenPort and
        /// CommandClosePort, which must not be null at that point.
        /// </summary>
        public MainViewModel(IDataService dataService)
        {
            _dataService = dataService;

            // My Commands
            CommandOpenPort = new RelayCommand(() => DoOpenPort() , () => CanOpenPort());
            CommandClosePort = new RelayCommand(() => DoClosePort(), () => CanClosePort());
            CommandShowRules = new RelayCommand(() => DoShowRules());
            CommandShowUrlAcls = new RelayCommand(() => DoShowUrlAcls());
            CommandCopyDetails = new RelayCommand(() => DoCopyDetails(), () => CanCopyDetails());

            _dataService.GetData(
                (item, error) =>
                {
                    // DataService passes null here as the error. This branch covers services that
                    // pass an exception. In that case OpenPorts stays null and opening ports stays
                    // disabled.
                    if (error != null)
                    {
                        // Report error here
                        Status = "Something went wrong! " + error.Message;
                        _portsLoadFailed = true;
                        return;
                    }

                    WelcomeTitle = item.TitleData;
                    CurrentPort = item.CurrentPortData;
                    
                    // The list is null when data.csv exists but is empty. OpenPorts then stays
                    // null, and the digit list stays empty.
                    if (item.OpenPortsDataArray != null)
                    {
                        OpenPorts = new ObservableCollection<string>(item.OpenPortsDataArray);
                        // int.Parse does not fail here, because LoadFromFile has already converted
                        // every entry to an int and back.
                        CurrentOpenPortsDigits = item.OpenPortsDataArray.Select(i => int.Parse(i)).ToList();
                    }
                });
        }
        
        /// <summary>
        /// Every command sets Status to a one-line result message.
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                if (_status == value)
                {
                    return;
                }

                _status = value;
                RaisePropertyChanged(StatusPropertyName);
                _status = value;
            }
        }
        public const string StatusPropertyName = "Status";

        public string CurrentPort
        {
            get { return _currentPort; }
            set
           {
            // Typing or selecting a port assigns this property, and raising CanExecuteChanged
            // makes the Open and Close buttons follow the new text.
            if (_currentPort != value) {
                if (value != null)
                {
                    selecteditemcounter++;
                }
                _currentPort = value;

                RaisePropertyChanged(CurrentPortPropertyName);
                CommandOpenPort.RaiseCanExecuteChanged();
                CommandClosePort.RaiseCanExecuteChanged();
                }
            }
        }
        public const string CurrentPortPropertyName = "CurrentPort";
        static int selecteditemcounter = 0;

        /// <summary>
        /// OpenPorts is always replaced with a new collection rather than modified in place. The
        /// reference check raises a change only for a new instance.
        /// </summary>
        public ObservableCollection<string> OpenPorts
        {
            get { return _openPorts; }
            set
            {
                if (!ReferenceEquals(_openPorts, value))
                {
                    _openPorts = value;
                    RaisePropertyChanged(OpenPortsPropertyName);
                }
            }
        }
        public const string OpenPortsPropertyName = "OpenPorts";

        public string ShellCommand1
        {
            get
            {
                return _shellCommand1;
            }
            set
            {
                if (_shellCommand1 != value)
                {
                    _shellCommand1 = value;
                    RaisePropertyChanged(ShellCommand1PropertyName);
                }
            }
        }
        public const string ShellCommand1PropertyName = "ShellCommand1";

        public string ShellCommand2
        {
            get
            {
                return _shellCommand2;
            }
            set
            {
                if (_shellCommand2 != value)
                {
                    _shellCommand2 = value;
                    RaisePropertyChanged(ShellCommand2PropertyName);
                }
            }
        }
        public const string ShellCommand2PropertyName = "ShellCommand2";

        public string ShellFeedback1
        {
            get
            {
                return _shellFeedback1;
            }
            set
            {
                if (_shellFeedback1 != value)
                {
                    _shellFeedback1 = value;
                    RaisePropertyChanged(ShellFeedback1PropertyName);
                }
            }
        }
        public const string ShellFeedback1PropertyName = "ShellFeedback1";

        public string ShellFeedback2
        {
            get
            {
                return _shellFeedback2;
            }
            set
            {
                if (_shellFeedback2 != value)
                {
                    _shellFeedback2 = value;
                    RaisePropertyChanged(ShellFeedback2PropertyName);
                }
            }
        }
        public const string ShellFeedback2PropertyName = "ShellFeedback2";

        /// <summary>
        /// Raising CanExecuteChanged here enables the copy command once a non-blank summary exists.
        /// </summary>
        public string Summary
        {
            get
            {
                return _summary;
            }
            set
            {
                if (_summary != value)
                {
                    _summary = value;
                    RaisePropertyChanged("Summary");
                    CommandCopyDetails.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// DoOpenPort with command.
        /// </summary>
        private void DoOpenPort()
        {

            string openPort = _currentPort;

                // clear the Summary
                Summary = string.Empty;

                // The command runs only after CanOpenPort has passed, so the text parses as an int
                // from 1 to 65535. Summary was emptied first, so the "already open" branch leaves
                // copying disabled.
                int int_openPort = int.Parse(openPort);

                if (!CurrentOpenPortsDigits.Contains(int_openPort))
                {
                    // Open the Port related to the firewall service.

                    // If the save was successful then continue to save the file into the directory and add the port to the listbox
                    CurrentOpenPortsDigits.Add(int.Parse(openPort));
                    // The list is sorted so that SaveIntoFile writes the ports in ascending order.
                    // For example, adding 80 to 443 and 8080 saves "80,443,8080".
                    CurrentOpenPortsDigits.Sort();
                    List<string> openports = CurrentOpenPortsDigits.Select(x => x.ToString()).ToList();

                   DataItem item = _dataService.GetInstance();

                   if (item.SaveIntoFile(openports, int_openPort))
                    {
                        Status = "Port " + openPort + " is open!";

                        // Regenerate the listbox from the updated ArrayList
                        OpenPorts = new ObservableCollection<string>(openports);
                    }
                    else // If the save failed
                    {
                        Status = "Something went wrong! " + item.ModelException.Message;
                        // The in-memory list is restored, and OpenPorts keeps its previous
                        // collection. data.csv may already hold the new list at this point.
                        CurrentOpenPortsDigits.Remove(int.Parse(openPort));
                    }
                    ShellCommand1 = item.ExecutedCommandString1;
                    ShellCommand2 = item.ExecutedCommandString2;
                    ShellFeedback1 = item.ExecutedCommandFeedback1;
                    ShellFeedback2 = item.ExecutedCommandFeedback2;
                    // The summary is built on success and on failure. It has the form "> netsh.exe
                    // …", a newline, "output:", the output, and a blank line, once for each of the
                    // two commands.
                    Summary = "> " + ShellCommand1 + Environment.NewLine + "output:" + Environment.NewLine + ShellFeedback1
                        + Environment.NewLine + Environment.NewLine +
                        "> " + ShellCommand2 + Environment.NewLine + "output:" + Environment.NewLine + ShellFeedback2 +
                        Environment.NewLine + Environment.NewLine;
                }
                else
                {
                    // In every branch, CurrentPort is set to null afterwards, which clears the
                    // input and disables Open and Close.
                    Status = "Port " + openPort + " is already open!";
                }

            // Clear the selected item
            CurrentPort = null;
        }

        /// <summary>
        /// CanDo_OpenPort with command.
        /// </summary>
        private bool CanOpenPort()
        {
            // Opening is blocked while the port list failed to load. CanClosePort has no such
            // check.
            if (_portsLoadFailed)
            {
                return false;
            }

            // get the value of the openPort string
            if (string.IsNullOrEmpty(_currentPort))
            {
                return false;
            }

            string openPort_text = _currentPort;

            // Check if the port was filled.
            // If the information box is empty.
            if (string.IsNullOrEmpty(openPort_text) || string.IsNullOrWhiteSpace(openPort_text))
            {
                return false;
            }

            // int.TryParse accepts a sign and surrounding whitespace, so " 80 " passes. "-5", "0"
            // and "70000" parse but fall outside the range, and "80.5" fails to parse.
            int openPort_int;

            // Try to convert the Text to a number
            if (int.TryParse(openPort_text, out openPort_int))
            {
                // Check if the port value is out of bounds
                if (openPort_int < 1 || openPort_int > 65535)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// DoClosePort with command.
        /// </summary>
        private void DoClosePort()
        {
            string openPort = _currentPort;

            // CanClosePort has already checked that the text is a port number, so int.Parse does
            // not throw.
            int int_openPort = int.Parse(openPort);

            // Check if the port value is already there
            if (CurrentOpenPortsDigits.Contains(int_openPort))
            {
                // Close the port removing related info from the firewall.

                // Remove the port number from the list and save the remaining ports into the file
                CurrentOpenPortsDigits.Remove(int.Parse(openPort));
                // The remaining ports are re-sorted, and that list is what gets saved.
                CurrentOpenPortsDigits.Sort();
                List<string> openports = CurrentOpenPortsDigits.Select(x => x.ToString()).ToList();

                DataItem item = _dataService.GetInstance();

                // Passing add as false makes SaveIntoFile run the delete commands for this port.
                if (item.SaveIntoFile(openports, int_openPort, false))
                {
                    {
                        Status = "Port " + openPort + " is closed!";

                        // Regenerate the listbox from the updated ArrayList
                        OpenPorts = new ObservableCollection<string>(openports);
                    }
                }
                else // If the save failed
                {
                    Status = "Something went wrong! " + item.ModelException.Message;
                    // The port is put back and the list re-sorted, which restores the order it had
                    // before the call.
                    CurrentOpenPortsDigits.Add(int.Parse(openPort));
                    CurrentOpenPortsDigits.Sort();
                }
                ShellCommand1 = item.ExecutedCommandString1;
                ShellCommand2 = item.ExecutedCommandString2;
                ShellFeedback1 = item.ExecutedCommandFeedback1;
                ShellFeedback2 = item.ExecutedCommandFeedback2;
                // The summary has the same layout as in DoOpenPort, with the delete commands and
                // their output.
                Summary = "> "+ShellCommand1 + Environment.NewLine + "output:" + Environment.NewLine + ShellFeedback1 +
                    Environment.NewLine + Environment.NewLine +
                    "> "+ShellCommand2 + Environment.NewLine + "output:" + Environment.NewLine + ShellFeedback2 +
                    Environment.NewLine + Environment.NewLine;
            }
            else // if the port was already closed
            {
                // Only the in-memory list is consulted, so a port that is absent from data.csv is
                // reported as already closed.
                Status = "Port " + openPort + " is already closed!";
            }

            // Clear the selected item
            CurrentPort = null;
        }

        /// <summary>
        /// CanClosePort with command.
        /// </summary>
        private bool CanClosePort()
        {
            
            // get the value of the openPort string
            if (string.IsNullOrEmpty(_currentPort))
            {
                return false;
            }

            string openPort_text = _currentPort;

            // Check if the port was filled.
            // If the information box is empty.
            if (string.IsNullOrEmpty(openPort_text) || string.IsNullOrWhiteSpace(openPort_text))
            {
                return false;
            }

            // Uses the same text and range rules as CanOpenPort, without the load-failure check.
            int openPort_int;

            // Try to convert the Text to a number
            if (int.TryParse(openPort_text, out openPort_int))
            {
                // Check if the port value is out of bounds
                if (openPort_int < 1 || openPort_int > 65535)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// CanCopyDetails with command.
        /// </summary>
        private bool CanCopyDetails()
        {
            // A null or blank Summary keeps the copy command disabled, so Clipboard.SetText never
            // receives null.
            if (string.IsNullOrEmpty(_summary) || string.IsNullOrWhiteSpace(_summary))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// DoShowRules with command.
        /// </summary>
        private void DoShowRules()
        {
            // Only slot 1 is refreshed from the query. ShellCommand2 and ShellFeedback2 keep any
            // values from an earlier open or close.
            DataItem item = _dataService.GetInstance();

            if (item.ShowRules())
            {
                Status = "CTI_SIPListener rules are listed below";
            }
            else
            {
                Status = "Something went wrong! " + item.ModelException.Message;
            }

            ShellCommand1 = item.ExecutedCommandString1;
            ShellFeedback1 = item.ExecutedCommandFeedback1;
            Summary = "> " + ShellCommand1 + Environment.NewLine + "output:" + Environment.NewLine + ShellFeedback1;
        }

        private void DoShowUrlAcls()
        {
            // Works like DoShowRules, but lists the HTTP URL reservations into slot 1.
            DataItem item = _dataService.GetInstance();
            if (item.ShowURLs())
            {
                Status = "Reserved URLs are listed below";
            }
            else
            {
                Status = "Something went wrong! " + item.ModelException.Message;
            }
            ShellCommand1 = item.ExecutedCommandString1;
            ShellFeedback1 = item.ExecutedCommandFeedback1;
            Summary = "> " + ShellCommand1 + Environment.NewLine + "output:" + Environment.NewLine + ShellFeedback1;
        }

        private void DoCopyDetails()
        {
            // Copies the current summary text, including the commands and their output, to the
            // clipboard.
            Clipboard.SetText(Summary);
        }
    }
}
