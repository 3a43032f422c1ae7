/*
 * Decides whether a context menu entry for a chat person applies, returning a bool chosen by the
 * converter parameter. Any other parameter, or a value that is not a MyPersonModel, gives false.
 */
using System;
using System.Windows;
using System.Windows.Data;
using NorreVio.Models;

namespace CTIWPFControls.Converter
{
	public class ChatPersonContextMenuConverter : IValueConverter
	{
		public ChatPersonContextMenuConverter() { }

		public object Convert(object value,
							  Type targetType,
							  object parameter,
							  System.Globalization.CultureInfo culture)
		{
			var val = false;
			var listval = value as MyPersonModel;
			if (listval != null)
			{
				// A null parameter with a person value throws here. MoveDataObject needs no single
				// assignment and at least two entries in MultipleAssignedDataObjects, so a count
				// of 1 gives false.
				switch (parameter.ToString())
				{
					case "SendCallLog":
						if (listval.AssignedDataObject != null)
						{
							val = true;
						}
						break;
					case "MoveDataObject":
						if (listval.AssignedDataObject == null && listval.MultipleAssignedDataObjects.Count > 1)
						{
							val = true;
						}
						break;
				}
			}

			return val;
		}

		public object ConvertBack(object value,
								  Type targetType,
								  object parameter,
								  System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
