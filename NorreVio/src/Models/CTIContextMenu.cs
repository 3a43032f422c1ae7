/*
 * A context-menu entry model that turns the data of its owning call into a list of named
 * parameters. The string fields name the parameter keys, and GetKeyValuePairParameters reads the
 * matching values from ParentOwner. Keys left null or empty are skipped, so each entry can choose
 * which call details it passes on. MyIcon holds the WPF Image shown for the entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Controls;

namespace NorreVio.Models
{
	public class CTIContextMenu
	{
		private ObservableCollection<CTIContextMenu> children;

		private string _entityName;

		private CallModelPluginData _parentOwner;

		private string _cTIHeader;

		private string _myImgPath;

		private string _myCommandParameter;

		/// <summary>
		/// Key under which GetKeyValuePairParameters puts the owner's phone number; if null or
		/// empty, no phone pair is added. The direction, date-time and duration key fields below
		/// follow the same rule.
		/// </summary>
		private string _phoneField;

		private Image _myIcon;

		private string _directionField;

		private string _dateTimeField;

		private string _durationField;

		public string EntityName
		{
			get
			{
				return _entityName;
			}
			set
			{
				_entityName = value;
			}
		}

		public CallModelPluginData ParentOwner
		{
			get
			{
				return _parentOwner;
			}
			set
			{
				_parentOwner = value;
			}
		}

		public string CTIHeader
		{
			get
			{
				return _cTIHeader;
			}
			set
			{
				_cTIHeader = value;
			}
		}

		public string MyImgPath
		{
			get
			{
				return _myImgPath;
			}
			set
			{
				_myImgPath = value;
			}
		}

		public string MyCommandParameter
		{
			get
			{
				return _myCommandParameter;
			}
			set
			{
				_myCommandParameter = value;
			}
		}

		public string PhoneField
		{
			get
			{
				return _phoneField;
			}
			set
			{
				_phoneField = value;
			}
		}

		public Image MyIcon
		{
			get
			{
				return _myIcon;
			}
			// Only the change from a set icon to null clears the old Image's Source before the
			// reference is dropped. Assigning a new non-null icon replaces the reference and
			// leaves the previous Image untouched.
			set
			{
				if (_myIcon != null && value == null)
				{
					Image obj = _myIcon;
					obj.Source = null;
					_myIcon = null;
				}
				else
				{
					_myIcon = value;
				}
			}
		}

		/// <summary>
		/// Returns null when there is no ParentOwner; otherwise it returns a new list, which may be
		/// empty. Pairs come in a fixed order: phone, start time, direction, duration, then the CRM
		/// record pairs.
		/// </summary>
		public List<KeyValuePair<string, string>> GetKeyValuePairParameters(bool isActivity = true)
		{
			if (ParentOwner != null)
			{
				string phoneNumber = ParentOwner.PhoneNumber;
				List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
				if (!string.IsNullOrEmpty(PhoneField))
				{
					list.Add(new KeyValuePair<string, string>(PhoneField, phoneNumber));
				}
				if (!string.IsNullOrEmpty(DateTimeField))
				{
					DateTime? beginDateTime = ParentOwner.BeginDateTime;
					// The pair is left out while no start time is set. ToString uses the current culture.
					if (beginDateTime.HasValue)
					{
						list.Add(new KeyValuePair<string, string>(DateTimeField, beginDateTime.Value.ToString()));
					}
				}
				if (!string.IsNullOrEmpty(DirectionField))
				{
					// Incoming maps to "1", and every other direction value maps to "2".
					if (ParentOwner.CallDirection == CallModelPluginData.CallDirectionEnum.Incoming)
					{
						list.Add(new KeyValuePair<string, string>(DirectionField, "1"));
					}
					else
					{
						list.Add(new KeyValuePair<string, string>(DirectionField, "2"));
					}
				}
				if (!string.IsNullOrEmpty(DurationField))
				{
					TimeSpan duration = ParentOwner.Duration;
					// The duration is rounded to whole minutes and padded to at least two digits.
					// For example, 200 seconds is 3.33 minutes and gives "03", and 125 minutes
					// gives "125".
					list.Add(new KeyValuePair<string, string>(DurationField, duration.TotalMinutes.ToString("00", CultureInfo.InvariantCulture)));
				}
				// AssignedData must be a CallModelCrmData, because each cast below throws
				// InvalidCastException for any other type.
				if (ParentOwner.AssignedData != null)
				{
					// Both branches add ObjectTypeCode and EntityID. Only the activity case (the
					// default) also adds LinkedEntityName with the record's primary name.
					if (!isActivity)
					{
						list.Add(new KeyValuePair<string, string>("ObjectTypeCode", ((CallModelCrmData)ParentOwner.AssignedData).EntityObjectTypeCode.ToString()));
						list.Add(new KeyValuePair<string, string>("EntityID", ((CallModelCrmData)ParentOwner.AssignedData).ID.ToString()));
					}
					else
					{
						list.Add(new KeyValuePair<string, string>("ObjectTypeCode", ((CallModelCrmData)ParentOwner.AssignedData).EntityObjectTypeCode.ToString()));
						list.Add(new KeyValuePair<string, string>("EntityID", ((CallModelCrmData)ParentOwner.AssignedData).ID.ToString()));
						list.Add(new KeyValuePair<string, string>("LinkedEntityName", ((CallModelCrmData)ParentOwner.AssignedData).PrimaryName));
					}
				}
				return list;
			}
			return null;
		}

		public string DirectionField
		{
			get
			{
				return _directionField;
			}
			set
			{
				_directionField = value;
			}
		}

		public string DateTimeField
		{
			get
			{
				return _dateTimeField;
			}
			set
			{
				_dateTimeField = value;
			}
		}

		public string DurationField
		{
			get
			{
				return _durationField;
			}
			set
			{
				_durationField = value;
			}
		}
	}
}
