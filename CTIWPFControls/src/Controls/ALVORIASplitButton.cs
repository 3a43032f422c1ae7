/*
 * Implements a templated split button: OnApplyTemplate finds the selector and button parts and
 * wires both. Each selection change goes through SelectionChanged_Handler to SetSelectedItem,
 * which stores a new, non-hit-testable copy of the chosen entry in SelectedSplitBoxItem for
 * display. SetSelectedItemPerKey reaches the same path by selecting an entry by its Key. Clicking
 * the main button raises this control's bubbling Click routed event. Lookups read the selector's
 * Items rather than SplitItems, so they only work after the template is applied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace CTIWPFControls.Controls
{
	[TemplatePart(Type = typeof(ComboBox), Name = "PART_ComboBox")]
	[TemplatePart(Type = typeof(ButtonBase), Name = "PART_Button")]
	[ContentProperty("SplitItems")]
	public class ALVORIASplitButton : Control
	{
		private Selector _selector;
		private ButtonBase _button;

		/// <summary>
		/// Created lazily by the getter, so XAML content can add items without first assigning a
		/// list.
		/// </summary>
		private List<SplitButtonItem> _splitItems;

		public static readonly DependencyProperty SelectedSplitBoxItemProperty =
				DependencyProperty.Register("SelectedSplitBoxItem", typeof(SplitButtonItem), typeof(ALVORIASplitButton));

		public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
			"Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ALVORIASplitButton));

		static ALVORIASplitButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(ALVORIASplitButton),
				new FrameworkPropertyMetadata(typeof(ALVORIASplitButton)));
		}

		public ALVORIASplitButton() { }

		[Description(" A list to display when the item is clicked.")]
		[Category("Common Properties")]
		public List<SplitButtonItem> SplitItems
		{
			get
			{
				if (_splitItems == null)
				{
					_splitItems = new List<SplitButtonItem>();
				}
				return _splitItems;
			}
			set { _splitItems = value; }
		}

		public SplitButtonItem SelectedSplitBoxItem
		{
			get { return (SplitButtonItem)this.GetValue(SelectedSplitBoxItemProperty); }
			set { this.SetValue(SelectedSplitBoxItemProperty, value); }
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_selector = this.GetTemplateChild("PART_ComboBox") as Selector;
			_button = this.GetTemplateChild("PART_Button") as ButtonBase;

			if (_selector != null)
			{
				// The handler is attached before the initial selection below, so that the initial
				// selection also fills SelectedSplitBoxItem.
				_selector.SelectionChanged += new SelectionChangedEventHandler(SelectionChanged_Handler);
				if (_selector.Items.Count > 0)
				{
					// The explicit foreach cast needs every item to be a SplitButtonItem, and any
					// other type throws InvalidCastException. The first item flagged IsSelected
					// wins; if none is flagged, index 0 is used.
					foreach (SplitButtonItem item in _selector.Items)
					{
						if (item.IsSelected == true)
						{
							_selector.SelectedItem = item;
							break;
						}
					}

					if (_selector.SelectedItem == null)
					{
						_selector.SelectedIndex = 0;
					}
				}
			}

			if (_button != null)
			{
				_button.Click += new RoutedEventHandler(Button_Click);
			}
		}

		public void SetSelectedItemPerKey(string key)
		{
			if (_selector != null && _selector.Items != null)
			{
				// Does nothing when the displayed item already has this key, and an unknown key
				// leaves the selection unchanged.
				if (this.SelectedSplitBoxItem == null || this.SelectedSplitBoxItem.Key != key)
				{
					foreach (SplitButtonItem item in _selector.Items)
					{
						if (item.Key == key)
						{
							_selector.SelectedItem = item;
							break;
						}
					}
				}
			}
		}
		
		private void SelectionChanged_Handler(object sender, SelectionChangedEventArgs e)
		{
			this.SetSelectedItem(_selector.SelectedItem);
		}

		public void SetSelectedItem(object itemObj)
		{
			SplitButtonItem selectedItem = itemObj as SplitButtonItem;

			if (selectedItem != null)
			{
				object content = selectedItem.Content;

				// A new Image sharing Source and Tag is built because an element can have only one
				// parent, and the original stays inside the list item. Content that is neither an
				// Image nor a string leaves SelectedSplitBoxItem unchanged.
				if (content is Image)
				{
					Image selectedImage = new Image();
					selectedImage.Source = ((Image)content).Source;
					selectedImage.Tag = ((Image)content).Tag;

					SelectedSplitBoxItem = new SplitButtonItem() { Content = selectedImage, Key = (selectedItem).Key, IsHitTestVisible = false };
				}
				else if (content is String)
				{
					SelectedSplitBoxItem = new SplitButtonItem()
					{
						Content = content,
						Key = (selectedItem).Key,
						IsHitTestVisible = false
					};
				}
			}
		}
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// RaiseEvent runs the handlers synchronously, so the control stays disabled while they
			// run.
			this.IsEnabled = false;
			RoutedEventArgs eventArg = new RoutedEventArgs(ClickEvent);
			this.RaiseEvent(eventArg);
			this.IsEnabled = true;
		}
		/// <summary>
		/// Event triggered when the main button of the Split control is clicked
		/// </summary>
		public event RoutedEventHandler Click
		{
			add { AddHandler(ClickEvent, value); }
			remove { RemoveHandler(ClickEvent, value); }
		}
	}
}
