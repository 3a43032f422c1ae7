/*
 * Adds a string Key, empty by default, to a combo box item. The split button matches on it in
 * SetSelectedItemPerKey and copies it into its displayed item.
 */
using System.Windows;
using System.Windows.Controls;

namespace CTIWPFControls.Controls
{
	public class SplitButtonItem : ComboBoxItem
	{
		public SplitButtonItem() { }

		public static readonly DependencyProperty KeyProperty =
				DependencyProperty.Register("Key", typeof(string), typeof(SplitButtonItem), new UIPropertyMetadata(string.Empty));

		public string Key
		{
			get { return (string)GetValue(KeyProperty); }
			set { SetValue(KeyProperty, value); }
		}
	}
}
