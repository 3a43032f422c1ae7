/*
 * Opens the clicked button's own context menu as a dropdown anchored below the button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CTIWPFControls.Controls
{
	/// <summary>
	/// Interaction logic for DropDownButton.xaml
	/// </summary>
	public partial class DropDownButton : UserControl
	{
		public DropDownButton()
		{
			InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// The sender must be a Button that has a ContextMenu; otherwise the cast or the
			// property access throws.
			var button = (Button)sender;
			button.ContextMenu.PlacementTarget = button;
			button.ContextMenu.Placement = PlacementMode.Bottom;
			ContextMenuService.SetPlacement(button, PlacementMode.Bottom);
			button.ContextMenu.IsOpen = true;
		}
	}
}
