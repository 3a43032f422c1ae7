/*
 * Turns a bool into a Visibility for one-way bindings: true shows the element, false hides it
 * while keeping its layout space, and null collapses it. The parameter invers swaps the results
 * for true and false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace CTIWPFControls.Converter
{
	public class BoolVisibilityConverter : IValueConverter
	{
		public BoolVisibilityConverter() { }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return Visibility.Collapsed;
			}
			else
			{
				// A non-null value that is not a bool throws InvalidCastException, and the
				// parameter check ignores case.
				bool isSet = (bool)value;
				if (parameter != null && parameter.ToString().ToLower() == "invers")
				{
					if (isSet)
					{
						return Visibility.Hidden;
					}
					else
					{
						return Visibility.Visible;
					}
				}
				if (isSet)
				{
					return Visibility.Visible;
				}
				else
				{
					return Visibility.Hidden;
				}
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
