/*
 * Holds the bindable state of one chat or call conversation for a WPF view: its ID, participants,
 * window handles, start and end times, title and icon paths. Setters that matter to the view call
 * RaisePropertyChanged so bindings refresh, and most of them skip the notification when the value
 * is unchanged. The ID constructor stamps the start time and wires DeleteCommand, which only
 * raises OnDeleteOrder and leaves the actual removal to subscribers. MarkEnded records the end
 * time. RefreshConversationTitle takes the title from the conversation window through UI
 * Automation, or else builds it from the non-self entries in MyChatPersons, and both image paths
 * are recomputed from that collection on every read.
 */
namespace NorreVio.Models
{
    using GalaSoft.MvvmLight.CommandWpf;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Automation;

    public partial class ChatModelBase : INotifyPropertyChanged
    {
        public EventHandler _OnDeleteOrderHandler = null;
        private NorreVio.Classes.CTIChatItem orgItem = null;
        private List<IntPtr> wndHandles = new List<IntPtr>();
        private MyPersonModel selectedPersonItem = null;
        private bool isCurrentlySelected = false;
        private string chatMsgs = null;
        /// <summary>
        /// Native window handle used by RefreshConversationTitle to look up the window title;
        /// IntPtr.Zero means no window is known and the title falls back to the participant list.
        /// </summary>
        private IntPtr conversationHandle = IntPtr.Zero;
        private List<IntPtr> conversationHandleList = new List<IntPtr>();
        /// <summary>
        /// DateTime.MinValue serves as the "not set" marker for both dates and makes
        /// StartDateString and EndDateString return their placeholder texts.
        /// </summary>
        private DateTime startDate = DateTime.MinValue;
        private DateTime endDate = DateTime.MinValue;
        private RelayCommand deleteCommand = null;
        private bool needAttention = false;
        private string conversationTitle = null;
        private object conversation_ID = null;
        private bool isActive = false;
        private int numOfMaxParticipants = 0;
        private ObservableCollection<MyPersonModel> myChatPersons = new ObservableCollection<MyPersonModel>();
        private string imagePathSecond = "pack://application:,,,/NorreVio;component/Icons/User_grau.png";
        private string imagePathFirst = "pack://application:,,,/NorreVio;component/Icons/User_rot.png";
        public event PropertyChangedEventHandler PropertyChanged = null;

        /// <summary>
        /// Leaves startDate at MinValue and DeleteCommand null, so StartDateString shows its
        /// placeholder text and any binding to DeleteCommand gets no command.
        /// </summary>
        public ChatModelBase()
        {
        }

        /// <summary>
        /// Goes through the ConversationID setter, so a change notification is raised even during
        /// construction.
        /// </summary>
        public ChatModelBase(object id)
        {
            this.ConversationID = id;
            this.startDate = DateTime.Now;
            this.DeleteCommand = new RelayCommand(new Action(this._Delete));
        }

        /// <summary>
        /// Sends this model as the sender, so a handler listening to several conversations can tell
        /// which one asked to be deleted.
        /// </summary>
        private void _Delete()
        {
            if (this.OnDeleteOrder != null)
            {
                this.OnDeleteOrder(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only EndDateString is notified, because it is the only member that reads endDate.
        /// </summary>
        internal void MarkEnded()
        {
            this.endDate = DateTime.Now;
            this.RaisePropertyChanged("EndDateString");
        }

        /// <summary>
        /// If the window lookup fails or no handle is set, the title is rebuilt from the
        /// participants. With two non-self persons it becomes "Konferenzanruf (3 Teilnehmer)",
        /// where the count includes the local user. With one, it is that person's ContactName. With
        /// none, the old title stays.
        /// </summary>
        internal void RefreshConversationTitle()
        {
            AutomationElement element = null;
            if (this.ConversationHandle != IntPtr.Zero)
            {
                try
                {
                    // The window may already be closed; FromHandle then throws
                    // ElementNotAvailableException, and the catch turns that into the
                    // participant-based fallback.
                    element = AutomationElement.FromHandle(this.ConversationHandle);
                }
                catch (ElementNotAvailableException)
                {
                    element = null;
                }
            }
            if (element != null)
            {
                // An empty window name is rejected by the ConversationTitle setter, so the
                // previous title is kept in that case.
                this.ConversationTitle = element.Current.Name;
            }
            else
            {
                // IsSelf marks the local user's own entry, which is left out so that only remote
                // participants are counted.
                int num = Enumerable.ToList<MyPersonModel>(Enumerable.Where<MyPersonModel>(this.MyChatPersons, p => !p.IsSelf)).Count;
                if (num > 1)
                {
                    this.ConversationTitle = "Konferenzanruf (" + (num + 1) + " Teilnehmer)";
                }
                else if (num == 1)
                {
                    this.ConversationTitle = Enumerable.FirstOrDefault<MyPersonModel>(Enumerable.Where<MyPersonModel>(this.MyChatPersons, p => !p.IsSelf)).ContactName;
                }
            }
        }

        /// <summary>
        /// Reads the event field once per check; handlers attached by WPF bindings are called on
        /// the calling thread.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public NorreVio.Classes.CTIChatItem OriginalCTIChatItem
        {
            get
            {
                return this.orgItem;
            }
            set
            {
                this.orgItem = value;
            }
        }

        public MyPersonModel SelectedPersonItem
        {
            get
            {
                return this.selectedPersonItem;
            }
            set
            {
                if (this.selectedPersonItem != value)
                {
                    this.selectedPersonItem = value;
                    this.RaisePropertyChanged("SelectedPersonItem");
                }
            }
        }

        public ObservableCollection<MyPersonModel> MyChatPersons
        {
            get
            {
                return this.myChatPersons;
            }
        }

        public List<IntPtr> WindowHandles
        {
            get
            {
                return this.wndHandles;
            }
        }

        public bool IsActive
        {
            get
            {
                return this.isActive;
            }
            set
            {
                if (value != this.isActive)
                {
                    this.isActive = value;
                    this.RaisePropertyChanged("IsActive");
                }
            }
        }

        public bool IsCurrentlySelected
        {
            get
            {
                return this.isCurrentlySelected;
            }
            set
            {
                // No change notification here, so views bound to this flag will not refresh when
                // it changes; NeedAttention reads it to suppress attention for the selected
                // conversation.
                this.isCurrentlySelected = value;
            }
        }

        public string Messages
        {
            get
            {
                return this.chatMsgs;
            }
            set
            {
                this.chatMsgs = value;
            }
        }

        public event EventHandler OnDeleteOrder = null;

        public object ConversationID
        {
            get
            {
                return this.conversation_ID;
            }
            set
            {
                // Compares by reference because the ID is typed as object, so two separately boxed
                // equal values still count as a change.
                if (this.conversation_ID != value)
                {
                    this.conversation_ID = value;
                    this.RaisePropertyChanged("ConversationID");
                }
            }
        }

        public IntPtr ConversationHandle
        {
            get
            {
                return this.conversationHandle;
            }
            set
            {
                if (this.conversationHandle != value)
                {
                    this.conversationHandle = value;
                    this.RaisePropertyChanged("ConversationHandle");
                    // Also notifies ConversationTitle so that bindings re-read the title after the
                    // window handle changes, even though the stored title itself is not touched
                    // here.
                    this.RaisePropertyChanged("ConversationTitle");
                }
            }
        }

        public List<IntPtr> ConversationHandleList
        {
            get
            {
                return this.conversationHandleList;
            }
            set
            {
                this.conversationHandleList = value;
            }
        }

        /// <summary>
        /// Relative URI to a default icon; it is virtual so that derived models can return an icon
        /// that fits their CRM entity type.
        /// </summary>
        public virtual Uri CrmEntityTypeImgUri
        {
            get
            {
                return new Uri("Icons/pfeil_rot.png", UriKind.Relative);
            }
        }

        public DateTime StartDate
        {
            get
            {
                return this.startDate;
            }
        }

        public RelayCommand DeleteCommand
        {
            get
            {
                return this.deleteCommand;
            }
            private set
            {
                this.deleteCommand = value;
            }
        }

        /// <summary>
        /// Formats with the current culture through DateTime.ToString(); an unset start returns the
        /// fixed German placeholder text instead.
        /// </summary>
        public string StartDateString
        {
            get
            {
                if (this.startDate != DateTime.MinValue)
                {
                    return this.startDate.ToString();
                }
                return "keine Startzeit verfügbar";
            }
        }

        public string EndDateString
        {
            get
            {
                if (this.endDate != DateTime.MinValue)
                {
                    return this.endDate.ToString();
                }
                return "keine Endzeit verfügbar";
            }
        }

        public string ConversationTitle
        {
            get
            {
                return this.conversationTitle;
            }
            set
            {
                // Null or empty titles are ignored, so once a title has been set it cannot be
                // cleared through this setter.
                if (!string.IsNullOrEmpty(value) && (value != this.conversationTitle))
                {
                    this.conversationTitle = value;
                    this.RaisePropertyChanged("ConversationTitle");
                }
            }
        }

        public bool NeedAttention
        {
            get
            {
                return this.needAttention;
            }
            set
            {
                if (this.needAttention != value)
                {
                    // A request to raise attention is dropped while the conversation is the
                    // selected one; clearing the flag always goes through.
                    if (value && this.isCurrentlySelected)
                    {
                        return;
                    }
                    this.needAttention = value;
                    this.RaisePropertyChanged("NeedAttention");
                }
            }
        }

        public int NumOfMaxParticipants
        {
            get
            {
                return this.numOfMaxParticipants;
            }
            // Notifies on every assignment, even when the value is unchanged.
            set
            {
                this.numOfMaxParticipants = value;
                this.RaisePropertyChanged("NumOfMaxParticipants");
            }
        }

        /// <summary>
        /// Returns User_rot.png when there are no persons or more than one. With exactly one person
        /// it returns the imagePathFirst field, which holds that same path unless changed
        /// elsewhere. A null collection gives the imagePathSecond field.
        /// </summary>
        public string ImagePathFirst
        {
            get
            {
                if (this.MyChatPersons == null)
                {
                    return this.imagePathSecond;
                }
                if (this.MyChatPersons.Count == 0)
                {
                    return "pack://application:,,,/NorreVio;component/Icons/User_rot.png";
                }
                if (this.MyChatPersons.Count > 1)
                {
                    return "pack://application:,,,/NorreVio;component/Icons/User_rot.png";
                }
                return this.imagePathFirst;
            }
            // The assigned value is discarded; assigning anything only raises the notification,
            // which makes bindings re-run the getter after MyChatPersons has changed.
            set
            {
                this.RaisePropertyChanged("ImagePathFirst");
            }
        }

        /// <summary>
        /// Picks the second icon from the participants. For example, a list with the self entry
        /// plus one other person whose AssignedDataObject is set returns that object's
        /// IconImagePath. Two or more non-self persons give User_rot.png. Every other case gives
        /// User_grau.png.
        /// </summary>
        public string ImagePathSecond
        {
            get
            {
                if (this.MyChatPersons == null)
                {
                    return this.imagePathSecond;
                }
                if (this.MyChatPersons.Count == 0)
                {
                    return "pack://application:,,,/NorreVio;component/Icons/User_grau.png";
                }
                if (this.MyChatPersons.Count > 1)
                {
                    // Only non-self persons count, so a list holding just the self entry and no
                    // one else falls into the num == 0 branch.
                    int num = Enumerable.Count<MyPersonModel>(Enumerable.Where<MyPersonModel>(this.MyChatPersons, p => !p.IsSelf));
                    if (num == 0)
                    {
                        return "pack://application:,,,/NorreVio;component/Icons/User_grau.png";
                    }
                    // If the single non-self person has no AssignedDataObject, control falls past
                    // the num > 1 test to the grey icon at the end of this block.
                    if (num == 1)
                    {
                        MyPersonModel model = Enumerable.FirstOrDefault<MyPersonModel>(Enumerable.Where<MyPersonModel>(this.MyChatPersons, p => !p.IsSelf));
                        if (!model.IsSelf && (model.AssignedDataObject != null))
                        {
                            return model.AssignedDataObject.IconImagePath;
                        }
                    }
                    if (num > 1)
                    {
                        return "pack://application:,,,/NorreVio;component/Icons/User_rot.png";
                    }
                    return "pack://application:,,,/NorreVio;component/Icons/User_grau.png";
                }
                // Here the only entry can be the self entry itself, which also gets the grey icon.
                if (this.MyChatPersons.Count == 1)
                {
                    MyPersonModel person = this.MyChatPersons[0];
                    if (!person.IsSelf && (person.AssignedDataObject != null))
                    {
                        return person.AssignedDataObject.IconImagePath;
                    }
                    return "pack://application:,,,/NorreVio;component/Icons/User_grau.png";
                }
                return "pack://application:,,,/NorreVio;component/Icons/User_grau.png";
            }
            // As with ImagePathFirst, the value is ignored and only the notification is raised.
            set
            {
                this.RaisePropertyChanged("ImagePathSecond");
            }
        }
    }
}
