/*
 * An observable model of a call party or CRM record: phone number, presence, name, display text
 * and CRM attribute values. Most setters raise PropertyChanged only when the value actually
 * changes. ID and CF_PhoneNumberLookup raise no notification. Assigning BaseCrmValues builds the
 * CrmValue text from the attribute list. The font-size properties read from the UIController
 * singleton and fall back to "11" on any failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Xrm.Sdk;
using NorreVio.Controller;

namespace NorreVio.Models
{
	public class CallModelBase : INotifyPropertyChanged
	{
		public enum ContactAvailabilityEnum
		{
			Unknown,
			Busy,
			DoNotDisturb,
			Away,
			Offline,
			Available
		}

		private string _phoneNumber;

		private ContactAvailabilityEnum _presenceState;

		private string _primaryName;

		private Guid _id;

		private List<CrmAttributeValue> _crmValues;

		private string _crmValue = string.Empty;

		private string _displayValue;

		private List<PhoneNumberBase> _phoneNumbers;

		public PropertyChangedEventHandler PropertyChangedHandler;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Values of the record shown in the search result list; the sortBy entry orders the list.</summary>
		public List<NameListEntry> NameListEntries { get; } = new List<NameListEntry>();

		private EntityReference _entityReference;

		public string PhoneNumber
		{
			get
			{
				return _phoneNumber;
			}
			set
			{
				// Strings are compared by value, so assigning an equal string raises no
				// PropertyChanged event.
				if (_phoneNumber != value)
				{
					_phoneNumber = value;
					RaisePropertyChanged("PhoneNumber");
				}
			}
		}

		public ContactAvailabilityEnum PresenceStateInfo
		{
			get
			{
				return _presenceState;
			}
			set
			{
				if (_presenceState != value)
				{
					_presenceState = value;
					RaisePropertyChanged("PresenceStateInfo");
				}
			}
		}

		public string PrimaryName
		{
			get
			{
				return _primaryName;
			}
			set
			{
				if (_primaryName != value)
				{
					_primaryName = value;
					RaisePropertyChanged("PrimaryName");
				}
			}
		}

		/// <summary>
		/// Unlike the name and phone setters, this raises no PropertyChanged, so bound views won't
		/// see the change.
		/// </summary>
		public Guid ID
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		public string CrmValue
		{
			get
			{
				// Used only while no text is stored. A null list yields "CRM Values Empty", while
				// an empty list yields an empty string, because LastIndexOf returns -1 on it.
				if (string.IsNullOrEmpty(_crmValue))
				{
					if (_crmValues != null)
					{
						string text = string.Empty;
						foreach (CrmAttributeValue crmValue in _crmValues)
						{
							text += crmValue.KeyDisplayName + ": " + crmValue.Value + Environment.NewLine;
						}
						// Each line is built ending in a newline, and this strips the trailing
						// one. For example, "Name: A\r\nCity: B\r\n" becomes "Name: A\r\nCity: B".
						int lastNewLineIndex = text.LastIndexOf(Environment.NewLine);
						if (lastNewLineIndex > 0)
						{
							text = text.Substring(0, lastNewLineIndex);
						}
						return text;
					}
					return "CRM Values Empty";
				}
				// The returned text is cut at the last newline; _crmValue itself is left as stored,
				// so repeated reads return the same text.
				string result = _crmValue;
				int storedLastNewLineIndex = result.LastIndexOf(Environment.NewLine);
				if (storedLastNewLineIndex > 0)
				{
					result = result.Substring(0, storedLastNewLineIndex);
				}
				return result;
			}
			set
			{
				if (_crmValue != value)
				{
					_crmValue = value;
					RaisePropertyChanged("CrmValue");
				}
			}
		}

		public List<CrmAttributeValue> BaseCrmValues
		{
			get
			{
				return _crmValues;
			}
			set
			{
				// Each attribute becomes one "KeyDisplayName: Value" line with a trailing newline,
				// which the CrmValue getter strips. The text is stored through CrmValue, so
				// PropertyChanged("CrmValue") fires only if the text differs. Assigning null
				// clears the list but leaves the stored text unchanged.
				_crmValues = value;
				if (value != null)
				{
					string text = string.Empty;
					foreach (CrmAttributeValue baseCrmValue in BaseCrmValues)
					{
						text += baseCrmValue.KeyDisplayName + ": " + baseCrmValue.Value + Environment.NewLine;
					}
					CrmValue = text;
				}
			}
		}

		public string DisplayCRMValueFontSize
		{
			get
			{
				try
				{
					// Any exception, including a missing or failing UIController instance, falls
					// back to "11". DisplayValueFontSize below does the same.
					int displayCRMValuesFontSize = UIController.Instance.DisplayCRMValuesFontSize;
					return displayCRMValuesFontSize.ToString();
				}
				catch
				{
					return "11";
				}
			}
		}

		public string DisplayValueFontSize
		{
			get
			{
				try
				{
					int displayValueFontSize = UIController.Instance.DisplayValueFontSize;
					return displayValueFontSize.ToString();
				}
				catch
				{
					return "11";
				}
			}
		}

		public string DisplayValue
		{
			get
			{
				return _displayValue;
			}
			set
			{
				if (_displayValue != value)
				{
					_displayValue = value;
					RaisePropertyChanged("DisplayValue");
				}
			}
		}

		public List<PhoneNumberBase> PhoneNumberList
		{
			get
			{
				// The list is created lazily, so the getter never returns null, even after null
				// has been assigned. Creating it raises no notification.
				if (_phoneNumbers == null)
				{
					_phoneNumbers = new List<PhoneNumberBase>();
				}
				return _phoneNumbers;
			}
			set
			{
				if (_phoneNumbers != value)
				{
					_phoneNumbers = value;
					RaisePropertyChanged("PhoneNumberList");
				}
			}
		}

		/// <summary>
		/// A relative URI resolved against the binding context; subclasses override it to show a
		/// type-specific icon.
		/// </summary>
		public virtual Uri CrmEntityTypeImgUri => new Uri("../Assests/Icons/Addressbook_16.png", UriKind.Relative);

		/// <summary>
		/// By default the display text is the primary name; subclasses may override this to compose
		/// it differently.
		/// </summary>
		public virtual void SetDisplayValue()
		{
			DisplayValue = PrimaryName;
		}

		public void RaisePropertyChanged(string name)
		{
			// Fires only when at least one handler is subscribed. Callers pass the property name
			// as a literal, so it must match the property's real name for bindings to refresh.
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		public EntityReference CF_PhoneNumberLookup
		{
			get
			{
				return _entityReference;
			}
			set
			{
				_entityReference = value;
			}
		}
	}
}
