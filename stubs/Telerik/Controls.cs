// Stand-in for the Telerik WPF controls the user interface uses (grid, grid column, context menu,
// menu item, data pager): plain WPF controls under Telerik's names and XAML namespace.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]

namespace Telerik.Windows
{
    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);

    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The grid: a WPF DataGrid that also shows whether it is busy.
    /// </summary>
    public class RadGridView : DataGrid
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(RadGridView));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride() => new GridView.GridViewRow();
    }

    /// <summary>
    /// A grid column that shows its cell template, bound to one member of the row.
    /// </summary>
    public class GridViewDataColumn : DataGridTemplateColumn
    {
        public BindingBase DataMemberBinding { get; set; }
    }

    /// <summary>
    /// A context menu set on an element through RadContextMenu.ContextMenu; ItemClick tells which
    /// item was clicked, GetClickedElement which element of the owner was right-clicked.
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu),
                new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ContextMenu = (ContextMenu)e.NewValue));

        public static RadContextMenu GetContextMenu(DependencyObject element) => (RadContextMenu)element.GetValue(ContextMenuProperty);

        public static void SetContextMenu(DependencyObject element, RadContextMenu value) => element.SetValue(ContextMenuProperty, value);

        public event RadRoutedEventHandler ItemClick;

        public RadContextMenu()
        {
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((s, e) => ItemClick?.Invoke(this, new RadRoutedEventArgs(e.RoutedEvent, e.OriginalSource))));
        }

        /// <summary>
        /// The element of type T under the mouse where the menu was opened, or null.
        /// </summary>
        public T GetClickedElement<T>() where T : FrameworkElement
        {
            DependencyObject d = PlacementTarget as UIElement == null ? null : (PlacementTarget.InputHitTest(System.Windows.Input.Mouse.GetPosition(PlacementTarget)) as DependencyObject);
            while (d != null && !(d is T))
            {
                d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            return (T)d;
        }
    }

    public class RadMenuItem : MenuItem
    {
    }

    /// <summary>
    /// The pager under a grid: holds the items it pages.
    /// </summary>
    public class RadDataPager : Control
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(nameof(Source), typeof(System.Collections.IEnumerable), typeof(RadDataPager));

        public System.Collections.IEnumerable Source
        {
            get { return (System.Collections.IEnumerable)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewRow : DataGridRow
    {
        public bool IsCurrent { get; set; }
    }

    public class GridViewCell : DataGridCell
    {
        public bool IsCurrent { get; set; }
    }
}
