using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

using NorreVio.Controller;
using NorreVio.Models;
using NorreVio.ViewModel;

using GalaSoft.MvvmLight.CommandWpf;

namespace CTIWPFControls
{
    public partial class PersonalNumberListWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PersonalNumberListWindow"/> class.
        /// </summary>
        public PersonalNumberListWindow()
        {
            InitializeComponent();
            // The window is its own binding source, so the XAML binds directly to NumberList,
            // IsGridBusy and AddNewItemCommand.
            this.DataContext = this;
           this.AddNewItemCommand = new RelayCommand(this.AddNewItemCommandExecute);
        }


        /// <summary>
        /// Gets the add new item command.
        /// </summary>
        /// <value>The add new item command.</value>
        public RelayCommand AddNewItemCommand { get; private set; }

        /// <summary>
        /// Whether to use the central or the local number list
        /// </summary>
        public bool UseRegistry
        {
            get
            {
                // use cached value instead of checking all the time
                if (this.useRegistry.HasValue)
                    return this.useRegistry.Value;

                // The first read decides the source: a non-empty PrivateNumberList from the
                // controller selects the registry list, otherwise the local list; the result is
                // cached for later reads.
                if (String.IsNullOrEmpty(UIController.Instance.PrivateNumberList))
                    this.useRegistry = false;
                else
                    this.useRegistry = true;

                return this.useRegistry.Value;
            }
            set
            {
                // A set is only applied once the getter has cached a value, and raises change
                // notification only when the value actually differs.
                if (this.useRegistry.HasValue && this.useRegistry.Value != value)
                {
                    this.useRegistry = value;
                    this.OnPropertyChanged("UseRegistry");
                }
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance is grid busy.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is grid busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsGridBusy
        {
            get { return this.isGridBusy; }
            set
            {
                // Notifies only on a real change so the grid's busy indicator is not redrawn
                // needlessly.
                if (this.isGridBusy != value)
                {
                    this.isGridBusy = value;
                    this.OnPropertyChanged("IsGridBusy");
                }
            }
        }

        /// <summary>
        /// Gets or sets the number list.
        /// </summary>
        /// <value>The number list.</value>
        public ObservableCollection<PersonalNumberListItem> NumberList
        {
            get { return this.numberList; }
            set
            {
                // Replacing the collection raises NumberList so the grid rebinds to the new
                // instance.
                if (this.numberList != value)
                {
                    this.numberList = value;
                    this.OnPropertyChanged("NumberList");
                }
            }
        }

        /// <summary>
        /// Adds the new item command execute.
        /// </summary>
        private void AddNewItemCommandExecute()
        {

            // A contact needs a phone number plus at least one of first or last name;
            // whitespace-only input counts as empty.
            if (String.IsNullOrWhiteSpace(PhoneNumberBox.Value) ||
                (String.IsNullOrWhiteSpace(FirstNameBox.Value) && String.IsNullOrWhiteSpace(LastNameBox.Value)))
            {
                System.Windows.MessageBox.Show("Um einen neuen Kontakt anzulegen müssen die Felder 'Telefonnummer' sowie entweder die Felder 'Vorname' und/oder 'Nachname' gefüllt sein.\n(Bitte ggfs. noch Werte in die oben gewünschten Felder eintragen.)");
            }
            else if (this.NumberList != null)
            {
                // Each new entry gets a fresh Guid so entries with identical numbers or names stay
                // distinct.
                this.NumberList.Add(new PersonalNumberListItem()
                {
                    ID = Guid.NewGuid(),
                    PhoneNumber = PhoneNumberBox.Value,
                    FirstName = FirstNameBox.Value,
                    LastName = LastNameBox.Value
                });

                // clean fields
               PhoneNumberBox.Value = String.Empty;
                FirstNameBox.Value = String.Empty;
                LastNameBox.Value = String.Empty;
            }
            // Focus returns to the number box whether or not the add succeeded, ready for the next
            // entry.
            this.PhoneNumberBox.Focus();
        }

        /// <summary>
        /// Loads the number list
        /// </summary>
        private void LoadNumberList()
        {
            // The grid shows busy until a result arrives; on cancel it stays busy because
            // only the success and error branches clear it.
            this.IsGridBusy = true;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                // The list is fetched off the UI thread; UseRegistry is read here on the worker
                // thread, which caches it on first use.
                e.Result = UIController.Instance.GetPersonalNumberList(this.UseRegistry);
            };
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                if (e.Cancelled)
                {
                    // cancelled -> does not matter
                }
                else if (e.Error != null)
                {
                    this.IsGridBusy = false;
                    ViewModelLocator.MainStatic.ShowException(e.Error);
                }
                else
                {
                    var list = e.Result as IEnumerable<PersonalNumberListItem>;
                    // A null or non-enumerable result yields an empty list so the grid never binds
                    // to null.
                    this.NumberList = list != null ? new ObservableCollection<PersonalNumberListItem>(list) : new ObservableCollection<PersonalNumberListItem>();
                    this.IsGridBusy = false;
                }
            };
            worker.RunWorkerAsync();
        }


        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="name">The name.</param>
        private void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }


        /// <summary>
        /// Handles the Closing event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Pending grid edits are committed first so an edited cell is included in the saved
            // list.
            this.NumberGrid.CommitEdit();
            // Saving goes to the same source chosen by UseRegistry at load time.
            UIController.Instance.SavePersonalNumberListItems(this.NumberList, this.UseRegistry);
        }


        /// <summary>
        /// Adds the new contact.
        /// </summary>
        /// <param name="number">The number.</param>
        public void AddNewContact(string number)
        {
            // Prefills the number and moves focus to the first name, leaving the user to complete
            // the contact.
            this.PhoneNumberBox.Value = number;
            this.FirstNameBox.Focus();
        }

        #region private members

        // flag to indicate whether to use local or central numberlist
        private bool? useRegistry;

        // busy accessor
        private bool isGridBusy;


        // list with entries of a central number list
        private ObservableCollection<PersonalNumberListItem> numberList;

        #endregion

        /// <summary>
        /// Handles the KeyDown event of the NewNumber control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void NewNumber_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Moving focus to the add button first pushes any pending value of the number box
                // before the command reads it.
                this.AddButton.Focus();
                this.AddNewItemCommand.Execute(null);
            }
        }

        /// <summary>
        /// Handles the Loaded event of the layout grid.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void associatedCalendarSearchButton_Click(object sender, RoutedEventArgs e)
        {
            LoadNumberList();
        }
    }
}
