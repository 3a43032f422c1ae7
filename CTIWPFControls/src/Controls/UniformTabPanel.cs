/*
 * Lays out tab headers in one row of five equal cells. Each measure pass left-aligns the panel
 * when the available width exceeds the tabs' total ActualWidth from the last layout, and stretches
 * it otherwise; for example, 800 available with tabs totalling 500 gives Left.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CTIWPFControls.Controls
{
	public class UniformTabPanel : UniformGrid
	{
		public UniformTabPanel()
		{
			this.IsItemsHost = true;
			this.Rows = 1;
			this.Columns = 5;
			this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
		}

		protected override Size MeasureOverride(Size constraint)
		{
			var width = this.Children.OfType<TabItem>().Sum(x => x.ActualWidth);
			if (!double.IsInfinity(width))
				HorizontalAlignment = (constraint.Width > width) ? HorizontalAlignment.Left : HorizontalAlignment.Stretch;
			return base.MeasureOverride(constraint);
		}
	}
}
