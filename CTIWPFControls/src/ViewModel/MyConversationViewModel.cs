/*
 * Wraps one chat conversation model for a WPF view: it exposes the contact, title and chat text as
 * bindable properties, hosts a Windows Forms panel into which the conversation window is docked,
 * and offers commands that open CRM forms or create chat, letter and phone call activities through
 * the parent LyncViewModel. Changes raised by the MyConversation model reach the view through
 * OnConversationPropertyChanged, which re-raises them under this class's property names and drives
 * tab and window blinking. The panel's SizeChanged event calls RedockWindow, and ToggleDock docks
 * or undocks on the UI dispatcher into the panel's handle, so the constructor builds the host and
 * panel up front. The chat, letter and phone call commands prefer the single matched contact in
 * ContactCrmData over any selection passed from the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;
using CTIWPFControls.ViewModels;
using CTIWPFControls.Model;
using GalaSoft.MvvmLight.CommandWpf;
using CTIWPFControls.Helper;
using System.Threading;
using System.Windows.Documents;

namespace CTIWPFControls.ViewModel
{
	public class MyConversationViewModel : BaseViewModel
	{
		/// <summary>
		/// The wrapped model. Most properties below read through it without a null check, so it is
		/// set to a placeholder in the constructor.
		/// </summary>
		private MyConversation _myConversation;

		private LyncViewModel _parentViewModel;

		private bool _isNeedingAttention;

		private bool _isTabSelected;

		private bool _mustBlinkWindow;

		/// <summary>
		/// Built lazily by MyWindowsFormsHost. Its Child is the panel whose handle the conversation
		/// window is docked into.
		/// </summary>
		private System.Windows.Forms.Integration.WindowsFormsHost _windowsFormsHost;

		private System.Windows.Forms.Panel _windowsFormsPanel;

		private CrmMetaDataObject _contactCrmData;

		private bool _hasIMContent;

		/// <summary>
		/// CRM records matched for this contact. A count of exactly one, together with a non-null
		/// ContactCrmData, is treated as a single known contact.
		/// </summary>
		private ObservableCollection<CrmMetaDataObject> _crmDataCollection = new ObservableCollection<CrmMetaDataObject>();

		private bool _hasCrmData = false;

		/// <summary>
		/// Starts true and is passed unchanged to every activity that the chat and letter commands
		/// create.
		/// </summary>
		private bool _isOutgoing = true;

		private bool _isClosing = false;

		public bool IsNeedingAttention
		{
			set
			{
				if (_isNeedingAttention != value)
				{
					_isNeedingAttention = value;
					OnPropertyChanged(() => IsNeedingAttention);
				}
			}
			get
			{
				return _isNeedingAttention;
			}
		}

		public LyncViewModel ParentViewModel
		{
			set
			{
				if (_parentViewModel != value)
				{
					_parentViewModel = value;
					OnPropertyChanged(() => ParentViewModel);
				}
			}
			get
			{
				return _parentViewModel;
			}
		}

		public MyConversation MyConversationObject
		{
			set
			{
				_myConversation = value;
				// Subscribes to the new model so its changes reach OnConversationPropertyChanged,
				// then raises the properties that read from it.
				MyConversationObject.PropertyChanged += OnConversationPropertyChanged;
				OnPropertyChanged(() => MyConversationObject);
				OnPropertyChanged(() => ContactName);
				OnPropertyChanged(() => ContactURI);
				OnPropertyChanged(() => MustBlinkTab);
			}
			get
			{
				return _myConversation;
			}
		}

		public string ContactName
		{
			set
			{
				if (MyConversationObject.ContactsName != value)
				{
					MyConversationObject.ContactsName = value;
					OnPropertyChanged(() => ContactName);
				}
			}
			get
			{
				return MyConversationObject.ContactsName;
			}
		}

		/// <summary>
		/// Read straight from the model. Its change notice arrives through
		/// OnConversationPropertyChanged when the model raises ContactsNames.
		/// </summary>
		public List<string> ContactNames => MyConversationObject.ContactsNames;

		public string ContactURI
		{
			set
			{
				if (MyConversationObject.ContactsUri != value)
				{
					MyConversationObject.ContactsUri = value;
					OnPropertyChanged(() => ContactURI);
				}
			}
			get
			{
				return MyConversationObject.ContactsUri;
			}
		}

		public bool IsTabSelected
		{
			set
			{
				// There is no equality check, so every assignment raises a change notice.
				_isTabSelected = value;
				OnPropertyChanged(() => IsTabSelected);
			}
			get
			{
				return _isTabSelected;
			}
		}

		public bool MustBlinkWindow
		{
			set
			{
				if (_mustBlinkWindow != value)
				{
					_mustBlinkWindow = value;
					OnPropertyChanged(() => MustBlinkWindow);
				}
			}
			get
			{
				return _mustBlinkWindow;
			}
		}

		public bool MustBlinkTab
		{
			set
			{
				// Ignored while no model is set. It also raises IsTabSelected and
				// MyConversationObject, so anything bound to those re-reads them.
				if (MyConversationObject != null)
				{
					MyConversationObject.MustBlink = value;
					OnPropertyChanged(() => MustBlinkTab);
					OnPropertyChanged(() => IsTabSelected);
					OnPropertyChanged(() => MyConversationObject);
				}
			}
			get
			{
				return MyConversationObject.MustBlink;
			}
		}

		public string ConversationTitle
		{
			set
			{
				if (MyConversationObject.ConversationTitle != value)
				{
					MyConversationObject.ConversationTitle = value;
					OnPropertyChanged(() => ConversationTitle);
				}
			}
			get
			{
				return MyConversationObject.ConversationTitle;
			}
		}

		public string ConversationID
		{
			set
			{
				if (MyConversationObject.ConversationID != value)
				{
					MyConversationObject.ConversationID = value;
					OnPropertyChanged(() => ConversationID);
				}
			}
			get
			{
				// The getter returns the model's ChatIDGuid as a string, not the ConversationID
				// value that the setter writes.
				return MyConversationObject.ChatIDGuid.ToString();
			}
		}

		public string ConversationChat
		{
			set
			{
				if (MyConversationObject.ConversationChat != value)
				{
					MyConversationObject.ConversationChat = value;
					OnPropertyChanged(() => ConversationChat);
					CreateNewLetterCommand.CanExecute(null);
					// The requery and RaiseCanExecuteChanged on the cached letter command make
					// views re-check CanCreateNewLetter, which depends on this text being
					// non-empty.
					System.Windows.Input.CommandManager.InvalidateRequerySuggested();
					_createnewlettercommand.RaiseCanExecuteChanged();
				}
			}
			get
			{
				return MyConversationObject.ConversationChat;
			}
		}

		public Conversation ConversationModel => MyConversationObject.GetConversation();

		public ConversationWindow ConversationWindowModel => MyConversationObject.GetConversationWindow();

		/// <summary>
		/// Reading this creates the host if needed. IntPtr.ToInt32 throws OverflowException when a
		/// 64-bit handle value does not fit in 32 bits; PanelIntPtr returns the full value.
		/// </summary>
		public int PanelHandle => MyWindowsFormsHost.Child.Handle.ToInt32();

		public IntPtr PanelIntPtr => MyWindowsFormsHost.Child.Handle;

		public System.Windows.Forms.Integration.WindowsFormsHost MyWindowsFormsHost
		{
			get
			{
				// Created on first read: a 200x100 panel that grows and shrinks with its content
				// becomes the host's Child, and its SizeChanged is wired to RedockWindow so a
				// docked window follows size changes. The setter replaces only the host and leaves
				// the panel and its handler as they were.
				if (_windowsFormsHost == null)
				{
					_windowsFormsHost = new System.Windows.Forms.Integration.WindowsFormsHost();
					_windowsFormsPanel = new System.Windows.Forms.Panel();
					_windowsFormsPanel.Size = new System.Drawing.Size(200, 100);
					_windowsFormsPanel.AutoScroll = true;
					_windowsFormsPanel.AutoSize = true;
					_windowsFormsPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
					_windowsFormsHost.Child = _windowsFormsPanel;
					_windowsFormsPanel.SizeChanged += RedockWindow;
				}
				return _windowsFormsHost;
			}
			set
			{
				_windowsFormsHost = value;
				OnPropertyChanged(() => MyWindowsFormsHost);
			}
		}

		public Panel MyWindowsFormsPanel
		{
			get
			{
				// Creates a bare panel only when none exists. Because the constructor builds the
				// host first, this returns the host's Child after construction unless the setter
				// replaced it. A panel set here is not attached to the host.
				if (_windowsFormsPanel == null)
				{
					_windowsFormsPanel = new Panel();
				}
				return _windowsFormsPanel;
			}
			set
			{
				_windowsFormsPanel = value;
				OnPropertyChanged(() => MyWindowsFormsPanel);
				OnPropertyChanged(() => MyWindowsFormsHost);
			}
		}

		public CrmMetaDataObject ContactCrmData
		{
			set
			{
				if (_contactCrmData != value)
				{
					_contactCrmData = value;
					OnPropertyChanged(() => ContactCrmData);
				}
			}
			get
			{
				return _contactCrmData;
			}
		}

		public bool HasIMContent
		{
			set
			{
				if (_hasIMContent != value)
				{
					_hasIMContent = value;
					OnPropertyChanged(() => HasIMContent);
				}
			}
			get
			{
				return _hasIMContent;
			}
		}

		public ObservableCollection<CrmMetaDataObject> CrmDataCollection
		{
			set
			{
				_crmDataCollection = value;
				OnPropertyChanged(() => CrmDataCollection);
			}
			get
			{
				return _crmDataCollection;
			}
		}

		public bool HasCrmData
		{
			set
			{
				if (_hasCrmData != value)
				{
					_hasCrmData = value;
					OnPropertyChanged(() => HasCrmData);
				}
			}
			get
			{
				return _hasCrmData;
			}
		}

		public bool IsOutgoing
		{
			set
			{
				if (_isOutgoing != value)
				{
					_isOutgoing = value;
					OnPropertyChanged(() => IsOutgoing);
				}
			}
			get
			{
				return _isOutgoing;
			}
		}

		/// <summary>
		/// True when the chat had the focus as it arrived, so its window need not blink.
		/// </summary>
		public bool InitialFocus { get; set; }

		public bool IsClosing
		{
			set
			{
				if (_isClosing != value)
				{
					_isClosing = value;
					OnPropertyChanged(() => IsClosing);
				}
			}
			get
			{
				return _isClosing;
			}
		}

		public MyConversationViewModel()
		{
			try
			{
				// Until MyConversationObject is assigned, reads see this placeholder, whose name
				// and title are "Initializing". Assigning the field directly skips the
				// PropertyChanged subscription that the setter adds.
				_myConversation=new MyConversation
				{
					ContactsName="Initializing",
					ConversationTitle = "Initializing"
				};
				// Reading the property forces the host and panel to be built now, so PanelHandle,
				// docking and RedockWindow have a panel from the start.
				System.Windows.Forms.Integration.WindowsFormsHost myWindowsFormsHost = MyWindowsFormsHost;
			}
			catch (Exception ex)
			{
				NorreVio.Controller.UIController.Instance.DebugMsgForce("Error MyConversationViewModel: " + ex.Message, ex.StackTrace);
				// Failures are logged and rethrown wrapped, so construction fails instead of
				// leaving a half-built view model.
				throw new Exception("Error in MyConversationViewModel.cs > MyConversationViewModel", ex);
			}
		}

		internal void OnConversationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (e != null && !string.IsNullOrEmpty(e.PropertyName))
				{
					if (e.PropertyName == "MustBlink")
					{
						// Blink changes are ignored while the user has undocked the window on
						// purpose, a flag set by ToggleDock. The tab notice is raised only when
						// the tab is not selected or the parent window lacks focus, but
						// MustBlinkWindow always mirrors the model's MustBlink. Example: with a
						// selected tab in a focused window and MustBlink true, no tab notice is
						// raised, yet MustBlinkWindow becomes true.
						if (_myConversation != null && !_myConversation.UndockedOnPurpose)
						{
							if (!IsTabSelected || !ParentViewModel.IsWindowFocused)
							{
								OnPropertyChanged(() => MustBlinkTab);
							}
							if (_myConversation.MustBlink)
							{
								MustBlinkWindow = true;
							}
							else
							{
								MustBlinkWindow = false;
							}
						}
					}
					// The remaining names map one to one: the model's ContactsName, ContactsNames
					// and ContactsUri are re-raised as ContactName, ContactNames and ContactURI.
					if (e.PropertyName == "ConversationTitle")
					{
						OnPropertyChanged(() => ConversationTitle);
					}
					if (e.PropertyName == "ContactsName")
					{
						OnPropertyChanged(() => ContactName);
					}
					if (e.PropertyName == "ContactsNames")
					{
						OnPropertyChanged(() => ContactNames);
					}
					if (e.PropertyName == "ContactsUri")
					{
						OnPropertyChanged(() => ContactURI);
					}
					// A chat text change is surfaced as ConversationChat.
					if (e.PropertyName == "ConversationChat")
					{
						OnPropertyChanged(() => ConversationChat);
						System.Windows.Input.CommandManager.InvalidateRequerySuggested();
						// The null-conditional is needed because the letter command is created
						// only on the first read of CreateNewLetterCommand.
						_createnewlettercommand?.RaiseCanExecuteChanged();
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and reported to the first plugin with IsChat2013Enabled. They
				// are not rethrown, so they do not reach the model that raised the event.
				NorreVio.Controller.UIController.Instance.DebugMsgForce("Error MyConversationViewModel_PropertyChanged: " + ex.Message, ex.StackTrace);
				NorreVio.Controller.UIController.Instance.OnPluginNotify(NorreVio.Controller.UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(x => x.IsChat2013Enabled), "Error in MyConversationViewModel.cs > MyConversationViewModel_PropertyChanged", isError: true);
			}
		}

		/// <summary>
		/// Shows the chat text in a message box and shows nothing when the text is empty. It runs
		/// through the SaveChat command.
		/// </summary>
		private void ShowChat()
		{
			string text = string.Empty;
			text = ConversationChat;
			if (!string.IsNullOrEmpty(text))
			{
				System.Windows.Forms.MessageBox.Show(text, "Conversation");
			}
		}

		/// <summary>
		/// Enabled only when a model exists and that model returns a Lync Conversation.
		/// </summary>
		private bool CanSaveChat()
		{
			if (MyConversationObject == null)
			{
				return false;
			}
			if (MyConversationObject.GetConversation() == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Expression-bodied command properties build a new RelayCommand on every read; only
		/// CreateNewLetterCommand keeps one instance.
		/// </summary>
		public System.Windows.Input.ICommand SaveChat => new RelayCommand(ShowChat, CanSaveChat);

		/// <summary>
		/// Picks a URL in this order: the record passed in; otherwise ContactCrmData when exactly
		/// one record matched; otherwise, with several matches, a message box and no URL. A
		/// non-empty URL is opened through the parent view model. Exceptions are only logged.
		/// </summary>
		private void OpenEntity(CrmMetaDataObject record)
		{
			try
			{
				string text = string.Empty;
				if (record != null)
				{
					text = record.CrmUrl;
				}
				else if (ContactCrmData != null && CrmDataCollection != null && CrmDataCollection.Count == 1)
				{
					text = ContactCrmData.CrmUrl;
				}
				else if (CrmDataCollection.Count > 1)
				{
					System.Windows.Forms.MessageBox.Show("Sex sonic", "Taking the tigress into the secret room.");
				}
				if (text != string.Empty)
				{
					ParentViewModel.OpenInBrowser(text);
				}
			}
			catch (Exception ex)
			{
				NorreVio.Controller.UIController.Instance.DebugMsgForce("Error OpenEntityCommand: " + ex.Message, ex.StackTrace);
			}
		}

		/// <summary>
		/// Ignores its record argument. The command is enabled whenever a model exists and at least
		/// one CRM record matched.
		/// </summary>
		private bool CanOpenEntity(CrmMetaDataObject record)
		{
			if (MyConversationObject == null || CrmDataCollection == null || CrmDataCollection.Count == 0)
			{
				return false;
			}
			return true;
		}

		public System.Windows.Input.ICommand OpenEntityCommand => new RelayCommand<CrmMetaDataObject>(OpenEntity, CanOpenEntity);

		private void CreateNewContact()
		{
			try
			{
				string fieldNameFromSipURI = "telephone1";
				// The field that receives the SIP URI comes from the registry setting
				// sipContactField.
				fieldNameFromSipURI = NorreVio.Controller.RegistryController.Instance.sipContactField;
				KeyValuePair<string, string> sipAddress = new KeyValuePair<string, string>(fieldNameFromSipURI, ContactURI);
				if (!string.IsNullOrEmpty(ContactName))
				{
					// Only the first two space-separated parts are used: "first second third"
					// yields firstname "first" and lastname "second". A one-word name sends only
					// the SIP field.
					string[] nameParts = ContactName.Split(' ');
					if (nameParts != null && nameParts.Length > 1)
					{
						KeyValuePair<string, string> firstName = new KeyValuePair<string, string>("firstname", nameParts[0]);
						KeyValuePair<string, string> lastName = new KeyValuePair<string, string>("lastname", nameParts[1]);
						ParentViewModel.OpenInBrowser(NorreVio.Helper.CrmHelper.GetCrmEntityUrl("contact"), firstName, lastName, sipAddress);
					}
					else
					{
						ParentViewModel.OpenInBrowser(NorreVio.Helper.CrmHelper.GetCrmEntityUrl("contact"), sipAddress);
					}
				}
				else
				{
					ParentViewModel.OpenInBrowser(NorreVio.Helper.CrmHelper.GetCrmEntityUrl("contact"), sipAddress);
				}
			}
			catch (Exception ex)
			{
				// Errors are logged, reported to the chat plugin and rethrown wrapped.
				NorreVio.Controller.UIController.Instance.DebugMsgForce("Error CreateNewContactCommand: " + ex.Message, ex.StackTrace);
				NorreVio.Controller.UIController.Instance.OnPluginNotify(NorreVio.Controller.UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(x => x.IsChat2013Enabled), "Error in MyConversation.cs > CreateNewContactCommand", isError: true);
				throw new Exception("Error in MyConversation.cs > CreateNewContactCommand", ex);
			}
		}

		/// <summary>
		/// Shared by the contact, lead and account commands. Creating a record is offered only
		/// while no CRM record is known for this contact.
		/// </summary>
		private bool CanCreateNewEntity()
		{
			if (MyConversationObject == null)
			{
				return false;
			}
			if (ContactCrmData != null)
			{
				return false;
			}
			return true;
		}

		public System.Windows.Input.ICommand CreateNewContactCommand => new RelayCommand(CreateNewContact, CanCreateNewEntity);

		private void CreateNewLead()
		{
			try
			{
				string fieldName = "telephone1";
				// Follows the same flow as CreateNewContact, but uses the lead field setting and
				// the lead form URL.
				fieldName = NorreVio.Controller.RegistryController.Instance.sipLeadField;
				KeyValuePair<string, string> sipAddress = new KeyValuePair<string, string>(fieldName, ContactURI);
				if (!string.IsNullOrEmpty(ContactName))
				{
					string[] nameParts = ContactName.Split(' ');
					if (nameParts != null && nameParts.Length > 1)
					{
						KeyValuePair<string, string> firstName = new KeyValuePair<string, string>("firstname", nameParts[0]);
						KeyValuePair<string, string> lastName = new KeyValuePair<string, string>("lastname", nameParts[1]);
						ParentViewModel.OpenInBrowser(NorreVio.Helper.CrmHelper.GetCrmEntityUrl("lead"), firstName, lastName, sipAddress);
					}
					else
					{
						ParentViewModel.OpenInBrowser(NorreVio.Helper.CrmHelper.GetCrmEntityUrl("lead"), sipAddress);
					}
				}
				else
				{
					ParentViewModel.OpenInBrowser(NorreVio.Helper.CrmHelper.GetCrmEntityUrl("lead"), sipAddress);
				}
			}
			catch (Exception ex)
			{
				NorreVio.Controller.UIController.Instance.DebugMsgForce("Error CreateNewLeadCommand: " + ex.Message, ex.StackTrace);
				NorreVio.Controller.UIController.Instance.OnPluginNotify(NorreVio.Controller.UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(x => x.IsChat2013Enabled), "Error in MyConversation.cs > CreateNewLeadCommand", isError: true);
				throw new Exception("Error in MyConversation.cs > CreateNewLeadCommand", ex);
			}
		}

		public System.Windows.Input.ICommand CreateNewLeadCommand => new RelayCommand(CreateNewLead, CanCreateNewEntity);

		private void CreateNewAccount()
		{
			try
			{
				string fieldName = "telephone1";
				fieldName = NorreVio.Controller.RegistryController.Instance.sipAccountField;
				KeyValuePair<string, string> sipAddress = new KeyValuePair<string, string>(fieldName, ContactURI);
				if (!string.IsNullOrEmpty(ContactName))
				{
					// An account keeps the whole display name as one "name" value instead of
					// splitting it.
					KeyValuePair<string, string> accountName = new KeyValuePair<string, string>("name", ContactName);
					ParentViewModel.OpenInBrowser(NorreVio.Helper.CrmHelper.GetCrmEntityUrl("account"), accountName, sipAddress);
				}
				else
				{
					ParentViewModel.OpenInBrowser(NorreVio.Helper.CrmHelper.GetCrmEntityUrl("account"), sipAddress);
				}
			}
			catch (Exception ex)
			{
				NorreVio.Controller.UIController.Instance.DebugMsgForce("Error CreateNewContactCommand: " + ex.Message, ex.StackTrace);
				NorreVio.Controller.UIController.Instance.OnPluginNotify(NorreVio.Controller.UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(x => x.IsChat2013Enabled), "Error in MyConversation.cs > CreateNewContactCommand", isError: true);
				throw new Exception("Error in MyConversation.cs > CreateNewContactCommand", ex);
			}
		}

		/// <summary>
		/// No CanExecute is given, so this command is always enabled. AddSipToCrmItem ignores a
		/// null search result.
		/// </summary>
		public System.Windows.Input.ICommand AddSipToCRMItemCommand => new RelayCommand<ALVORIA.CrmDataProvider.Helper.CRMSearchDialogWrapper.SearchResult>(AddSipToCrmItem);

		public System.Windows.Input.ICommand CreateNewAccountCommand => new RelayCommand(CreateNewAccount, CanCreateNewEntity);

		/// <summary>
		/// Runs on its own thread after a SIP update. The loop body runs once, as num goes from 0
		/// to 1, so the method waits 10 s, calls ReadCrmInfoChat with the current ContactURI, and
		/// waits another 10 s, about 20 s in all.
		/// </summary>
		private void RefreshCrmInfoDelayed(object state)
		{
			int num = 0;
			Thread.Sleep(10000);
			while (num < 1)
			{
				num++;
				ReadCrmInfoChat(ContactURI);
				Thread.Sleep(10000);
			}
		}

		private void CreateNewChat(object parameter)
		{
			try
			{
				// A single known contact always wins: the selection passed as parameter is ignored
				// whenever exactly one CRM record matched and ContactCrmData is set.
				if (CrmDataCollection.Count == 1 && ContactCrmData != null)
				{
					List<CrmMetaDataObject> records = new List<CrmMetaDataObject>();
					records.Add(ContactCrmData);
					ParentViewModel.CreateChatActivity(ConversationTitle, ConversationChat, ConversationID, records, IsOutgoing);
					return;
				}
				// With no selection from the view, every non-null record in CrmDataCollection is
				// attached.
				if (parameter == null && CrmDataCollection != null && CrmDataCollection.Count > 0)
				{
					List<CrmMetaDataObject> records = new List<CrmMetaDataObject>();
					foreach (CrmMetaDataObject record in CrmDataCollection)
					{
						if (record != null)
						{
							records.Add(record);
						}
					}
					ParentViewModel.CreateChatActivity(ConversationTitle, ConversationChat, ConversationID, records, IsOutgoing);
					return;
				}
				if (parameter != null)
				{
					// The parameter must be an IList. Items are cast lazily, so an item that is
					// not a CrmMetaDataObject throws while the loop runs, and the error is logged
					// and rethrown.
					IList selection = (IList)parameter;
					IEnumerable<CrmMetaDataObject> enumerable = selection.Cast<CrmMetaDataObject>();
					if (selection.Count > 0 && enumerable != null)
					{
						List<CrmMetaDataObject> selectedRecords = new List<CrmMetaDataObject>();
						foreach (CrmMetaDataObject record in enumerable)
						{
							if (record != null)
							{
								selectedRecords.Add(record);
							}
						}
						ParentViewModel.CreateChatActivity(ConversationTitle, ConversationChat, ConversationID, selectedRecords, IsOutgoing);
						return;
					}
					// An empty selection falls back to all matched records, or to no records when
					// none matched.
					if (selection.Count == 0)
					{
						if (CrmDataCollection != null && CrmDataCollection.Count > 0)
						{
							List<CrmMetaDataObject> records = new List<CrmMetaDataObject>();
							foreach (CrmMetaDataObject record in CrmDataCollection)
							{
								if (record != null)
								{
									records.Add(record);
								}
							}
							ParentViewModel.CreateChatActivity(ConversationTitle, ConversationChat, ConversationID, records, IsOutgoing);
						}
						else
						{
							ParentViewModel.CreateChatActivity(ConversationTitle, ConversationChat, ConversationID, null, IsOutgoing);
						}
					}
					return;
				}
				// Reached only when no parameter was passed and no records matched.
				ParentViewModel.CreateChatActivity(ConversationTitle, ConversationChat, ConversationID, null, IsOutgoing);
			}
			catch (Exception ex)
			{
				NorreVio.Controller.UIController.Instance.DebugMsgForce("Error CreateNewChatCommand: " + ex.Message, ex.StackTrace);
				throw ex;
			}
		}

		private bool CanCreateNewChat(object parameter)
		{
			// Always enabled.
			return true;
		}

		public System.Windows.Input.ICommand CreateNewChatCommand => new RelayCommand<object>(CreateNewChat, CanCreateNewChat);

		/// <summary>
		/// Unlike CreateNewChat, a missing or empty selection creates the letter with no records
		/// and no regarding id or type code. Matched records are used without a selection only in
		/// the single-contact case.
		/// </summary>
		private void CreateNewLetter(object parameter)
		{
			try
			{
				if (CrmDataCollection.Count == 1 && ContactCrmData != null)
				{
					List<CrmMetaDataObject> records = new List<CrmMetaDataObject>();
					records.Add(ContactCrmData);
					// The single known contact supplies the record list as well as the regarding
					// id and the object type code, both as strings.
					ParentViewModel.CreateLetterActivity(ConversationTitle, ConversationChat, records, ContactCrmData.EntityGuid.ToString(), ContactCrmData.EntityObjectTypeCode.ToString(), IsOutgoing);
					return;
				}
				if (parameter != null)
				{
					IList selection = (IList)parameter;
					IEnumerable<CrmMetaDataObject> enumerable = selection.Cast<CrmMetaDataObject>();
					if (selection.Count > 0 && enumerable != null)
					{
						List<CrmMetaDataObject> selectedRecords = new List<CrmMetaDataObject>();
						foreach (CrmMetaDataObject record in enumerable)
						{
							if (record != null)
							{
								selectedRecords.Add(record);
							}
						}
						// The regarding id and type code passed here come from ContactCrmData, not
						// from the selected items, and are null when ContactCrmData is not set.
						ParentViewModel.CreateLetterActivity(ConversationTitle, ConversationChat, selectedRecords, ContactCrmData?.EntityGuid.ToString(), ContactCrmData?.EntityObjectTypeCode.ToString(), IsOutgoing);
					}
					else if (selection.Count == 0)
					{
						ParentViewModel.CreateLetterActivity(ConversationTitle, ConversationChat, null, null, null, IsOutgoing);
					}
				}
				else
				{
					ParentViewModel.CreateLetterActivity(ConversationTitle, ConversationChat, null, null, null, IsOutgoing);
				}
			}
			catch (Exception ex)
			{
				NorreVio.Controller.UIController.Instance.DebugMsgForce("Error CreateNewLetterCommand: " + ex.Message, ex.StackTrace);
				NorreVio.Controller.UIController.Instance.OnPluginNotify(NorreVio.Controller.UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(x => x.IsChat2013Enabled), "Error in MyConversationViewModel.cs > CreateNewLetterCommand", isError: true);
				throw new Exception("Error in MyConversation.cs > CreateNewLetterCommand", ex);
			}
		}

		private bool CanCreateNewLetter(object parameter)
		{
			// Enabled only when there is chat text. The ConversationChat setter and
			// OnConversationPropertyChanged raise CanExecuteChanged so this is checked again.
			if (!string.IsNullOrEmpty(ConversationChat))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Kept in a field, unlike the other commands, so change paths can call
		/// RaiseCanExecuteChanged on the same instance the view holds.
		/// </summary>
		public DelegateCommand<object> _createnewlettercommand;

		public System.Windows.Input.ICommand CreateNewLetterCommand
		{
			get
			{
				if (_createnewlettercommand == null)
				{
					_createnewlettercommand = new DelegateCommand<object>(CreateNewLetter, CanCreateNewLetter);
				}
				return _createnewlettercommand;
			}
		}

		/// <summary>
		/// Opens the phonecall form with the query value descr, which is the conversation title,
		/// plus otc and guid of one record when there is one. Order: single known contact; more
		/// than one selected item shows a message and opens nothing; one selected item is used, or
		/// nothing happens if it is null; an empty selection or no parameter sends only the
		/// description.
		/// </summary>
		private void CreateNewCase(object parameter)
		{
			try
			{
				if (CrmDataCollection.Count == 1 && ContactCrmData != null)
				{
					KeyValuePair<string, string> typeCode = new KeyValuePair<string, string>("otc", ContactCrmData.EntityObjectTypeCode.ToString());
					KeyValuePair<string, string> guid = new KeyValuePair<string, string>("guid", ContactCrmData.EntityGuid.ToString());
					KeyValuePair<string, string> description = new KeyValuePair<string, string>("descr", ConversationTitle);
					ParentViewModel.OpenInBrowser(NorreVio.Helper.CrmHelper.GetCrmEntityUrl("phonecall"), description, typeCode, guid);
					return;
				}
				if (parameter != null)
				{
					IList selection = (IList)parameter;
					IEnumerable<CrmMetaDataObject> enumerable = selection.Cast<CrmMetaDataObject>();
					if (selection.Count > 1)
					{
						System.Windows.Forms.MessageBox.Show("Not implemented.", "Conversation Plugin.");
						return;
					}
					if (selection.Count == 1 && enumerable != null)
					{
						foreach (CrmMetaDataObject record in enumerable)
						{
							if (record != null)
							{
								KeyValuePair<string, string> typeCode = new KeyValuePair<string, string>("otc", record.EntityObjectTypeCode.ToString());
								KeyValuePair<string, string> guid = new KeyValuePair<string, string>("guid", record.EntityGuid.ToString());
								KeyValuePair<string, string> description = new KeyValuePair<string, string>("descr", ConversationTitle);
								ParentViewModel.OpenInBrowser(NorreVio.Helper.CrmHelper.GetCrmEntityUrl("phonecall"), description, typeCode, guid);
								return;
							}
						}
						return;
					}
					if (selection.Count == 0)
					{
						KeyValuePair<string, string> description = new KeyValuePair<string, string>("descr", ConversationTitle);
						ParentViewModel.OpenInBrowser(NorreVio.Helper.CrmHelper.GetCrmEntityUrl("phonecall"), description);
					}
					return;
				}
				KeyValuePair<string, string> descriptionOnly = new KeyValuePair<string, string>("descr", ConversationTitle);
				ParentViewModel.OpenInBrowser(NorreVio.Helper.CrmHelper.GetCrmEntityUrl("phonecall"), descriptionOnly);
			}
			catch (Exception ex)
			{
				NorreVio.Controller.UIController.Instance.DebugMsgForce("Error CreateNewCaseCommand: " + ex.Message, ex.StackTrace);
				NorreVio.Controller.UIController.Instance.OnPluginNotify(NorreVio.Controller.UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(x => x.IsChat2013Enabled), "Error in MyConversationViewModel.cs > CreateNewCaseCommandcs > CreateNewCaseCommand", isError: true);
				throw new Exception("Error in MyConversation.cs > CreateNewCaseCommand", ex);
			}
		}

		private bool CanCreateNewCase(object parameter)
		{
			return true;
		}

		public System.Windows.Input.ICommand CreateNewCaseCommand => new RelayCommand<object>(CreateNewCase, CanCreateNewCase);

		private void CopyChat()
		{
			System.Windows.Clipboard.SetText(ConversationChat);
		}

		private bool CanCopyChat()
		{
			// Enabled only with non-empty chat text, so CopyChat never places an empty or null
			// string on the clipboard.
			if (string.IsNullOrEmpty(ConversationChat))
			{
				return false;
			}
			return true;
		}

		public System.Windows.Input.ICommand CopyChatCommand => new RelayCommand(CopyChat, CanCopyChat);

		private void ToggleDock()
		{
			try
			{
				// Toggles between docked and undocked. The panel handle is read here on the
				// calling thread before the UI work is queued. UndockedOnPurpose is set first, so
				// OnConversationPropertyChanged stops or resumes blink handling.
				if (MyWindowsFormsHost != null && MyWindowsFormsHost.Child != null)
				{
					IntPtr handle = MyWindowsFormsHost.Child.Handle;
					if (MyConversationObject != null)
					{
						ConversationWindow windowModel = MyConversationObject.GetConversationWindow();
						if (windowModel != null)
						{
							if (windowModel.IsDocked)
							{
								MyConversationObject.UndockedOnPurpose = true;
								// The MVVM Light dispatcher is initialized when it is missing or
								// its thread has ended. CheckBeginInvokeOnUI runs the delegate at
								// once on the UI thread and queues it otherwise.
								if (GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher == null || !GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.Thread.IsAlive)
								{
									GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
								}
								GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									// IsDocked is checked again inside the delegate because the
									// state can change between queueing and running.
									if (windowModel.IsDocked)
									{
										windowModel.UndockConversationWindow();
									}
								});
							}
							else
							{
								MyConversationObject.UndockedOnPurpose = false;
								if (GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher == null || !GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.Thread.IsAlive)
								{
									GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
								}
								GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									if (!windowModel.IsDocked)
									{
										windowModel.Dock(handle);
									}
								});
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				NorreVio.Controller.UIController.Instance.DebugMsgForce("Error DockCommand: " + ex.Message, ex.StackTrace);
				NorreVio.Controller.UIController.Instance.OnPluginNotify(NorreVio.Controller.UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(x => x.IsChat2013Enabled), "Error in MyConversationViewModel.cs > DockCommand", isError: true);
				throw new Exception("Error in MyConversation.cs > DockCommand: " + ex.Message, ex);
			}
		}

		private bool CanDock()
		{
			return true;
		}

		public System.Windows.Input.ICommand DockCommand => new RelayCommand(ToggleDock, CanDock);

		internal void UnsubscribeSizeChanged()
		{
			// Detaches RedockWindow from the current panel. After this call, size changes no
			// longer re-dock the window.
			if (_windowsFormsPanel != null)
			{
				_windowsFormsPanel.SizeChanged -= RedockWindow;
			}
		}

		public void ReadCrmInfoChat(string addr)
		{
			try
			{
				NorreVio.Controller.UIController.Instance.DebugMsgForce("Starting ReadCrmInfoChat with email: " + addr);
				// Returns at once for a null or empty address. If the address starts with "sip:",
				// every "sip:" is removed, so "sip:user@host" becomes "user@host", and the result
				// is queued to the thread pool as the work item's state. Exceptions are only
				// logged.
				if (string.IsNullOrEmpty(addr))
				{
					return;
				}
				if (addr.StartsWith("sip:"))
				{
					addr = addr.Replace("sip:", string.Empty);
				}
				ThreadPool.QueueUserWorkItem(delegate (object state)
				{
					string text = (string)state;
				}, addr);
			}
			catch (Exception ex)
			{
				NorreVio.Controller.UIController.Instance.DebugMsgForce("Exception ReadCrmInfoChat: " + ex.Message, ex.StackTrace);
			}
		}

		internal void RedockWindow(object sender, EventArgs e)
		{
			try
			{
				// Runs on every panel size change. A docked window is docked again into the
				// panel's current handle, and an undocked one is only logged. Errors are logged
				// and rethrown wrapped.
				ConversationWindow conversationWindow = MyConversationObject.GetConversationWindow();
				if (conversationWindow != null && conversationWindow.IsDocked)
				{
					conversationWindow.Dock(MyWindowsFormsHost.Child.Handle);
				}
				if (conversationWindow != null && !conversationWindow.IsDocked)
				{
					NorreVio.Controller.UIController.Instance.DebugMsgForce("Window was not Docked!");
				}
			}
			catch (Exception ex)
			{
				NorreVio.Controller.UIController.Instance.DebugMsgForce("Exception Resize: " + ex.Message, ex.StackTrace);
				throw new Exception("Exception MyConversationViewModel.Resize: " + ex.Message, ex);
			}
		}

		private void AddSipToCrmItem(ALVORIA.CrmDataProvider.Helper.CRMSearchDialogWrapper.SearchResult searchResult)
		{
			if (searchResult != null)
			{
				try
				{
					Microsoft.Xrm.Sdk.Entity entity = null;
					// Loads the chosen record with an empty column set. It uses ObjectTypeName
					// when that is present and otherwise the entity name resolved from
					// ObjectTypeCode.
					string entityNameByTypeCode = NorreVio.Controller.UIController.Instance.MetaData.GetEntityNameByTypeCode(searchResult.ObjectTypeCode);
					entity = ((!string.IsNullOrEmpty(searchResult.ObjectTypeName)) ? NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(searchResult.ObjectTypeName, searchResult.Id, new Microsoft.Xrm.Sdk.Query.ColumnSet()) : NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(entityNameByTypeCode, searchResult.Id, new Microsoft.Xrm.Sdk.Query.ColumnSet()));
					if (entity != null)
					{
						string fieldValue = "telephone1";
						// The target field depends on the name resolved from the type code: the
						// registry's account, contact or lead SIP field, or "telephone1" for any
						// other entity.
						if (entityNameByTypeCode.CompareTo("account") == 0)
						{
							fieldValue = NorreVio.Controller.RegistryController.Instance.sipAccountField;
						}
						else if (entityNameByTypeCode.CompareTo("contact") == 0)
						{
							fieldValue = NorreVio.Controller.RegistryController.Instance.sipContactField;
						}
						else if (entityNameByTypeCode.CompareTo("lead") == 0)
						{
							fieldValue = NorreVio.Controller.RegistryController.Instance.sipLeadField;
						}
						try
						{
							// Attributes.Add throws if the retrieved entity already holds this
							// field; the empty ColumnSet used above returns no columns, so the
							// field should be absent. A failure of the add or the update is shown
							// to the user, and the delayed refresh below does not start.
							entity.Attributes.Add(fieldValue, ContactURI);
							NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Update(entity);
						}
						catch (Exception ex)
						{
							NorreVio.ViewModel.ViewModelLocator.MainStatic.ShowException(ex);
							return;
						}
						// A new Thread is a foreground thread by default, so the process stays
						// alive until the roughly 20 s refresh finishes. Errors in the outer block
						// are shown through the main view model.
						new Thread(new ParameterizedThreadStart(RefreshCrmInfoDelayed)).Start();
					}
				}
				catch (Exception ex)
				{
					NorreVio.ViewModel.ViewModelLocator.MainStatic.ShowException(ex);
				}
			}
		}
	}
}
