/*
 * Shows a message overlay whose visibility and text follow the State dependency property. IsIdle
 * hides the overlay and clears its text, while IsBusy, NoResult and ShowInfo show it with
 * BusyText, NoResultText or InfoText. The static callback forwards each change to the virtual
 * OnStateChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CTIWPFControls.Controls
{
	/// <summary>
	/// Interaction logic for BusyIndicator.xaml
	/// </summary>
	public partial class BusyIndicator : UserControl
	{
		/// <summary>
		/// These are plain fields, not dependency properties. The text is read only when State
		/// changes, so setting it while a state is showing has no visible effect until the next
		/// change.
		/// </summary>
		private string _noResultText;
		private string _busyText;
		private string _infoText;

		public BusyIndicator()
		{
			InitializeComponent();
		}

		public static readonly DependencyProperty StateProperty =
			DependencyProperty.Register("State",
				typeof(StatusEnum),
				typeof(BusyIndicator),
				new PropertyMetadata(StatusEnum.IsIdle, StateChanged));

		public string NoResultText
		{
			get { return _noResultText; }
			set { _noResultText = value; }
		}

		public string BusyText
		{
			get { return _busyText; }
			set { _busyText = value; }
		}

		public string InfoText
		{
			get { return _infoText; }
			set { _infoText = value; }
		}

		public StatusEnum State
		{
			get { return (StatusEnum)GetValue(StateProperty); }
			set { SetValue(StateProperty, value); }
		}

		private static void StateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((BusyIndicator)d).OnStateChanged(e);
		}

		protected virtual void OnStateChanged(DependencyPropertyChangedEventArgs e)
		{
			switch ((StatusEnum)e.NewValue)
			{
				case StatusEnum.IsIdle:
					if ((StatusEnum)e.OldValue != StatusEnum.IsIdle)
					{
						// Hidden, unlike Collapsed, keeps the control's layout space.
						this.Visibility = Visibility.Hidden;
						MessageTextBlock.Text = String.Empty;
					}
					break;
				case StatusEnum.IsBusy:
					if ((StatusEnum)e.OldValue != StatusEnum.IsBusy)
					{
						this.Visibility = Visibility.Visible;
						MessageTextBlock.Text = BusyText;
					}
					break;
				case StatusEnum.NoResult:
					if ((StatusEnum)e.OldValue != StatusEnum.NoResult)
					{
						this.Visibility = Visibility.Visible;
						MessageTextBlock.Text = NoResultText;
					}
					break;
				case StatusEnum.ShowInfo:
					if ((StatusEnum)e.OldValue != StatusEnum.ShowInfo)
					{
						this.Visibility = Visibility.Visible;
						MessageTextBlock.Text = InfoText;
					}
					break;
			}
		}

		/// <summary>
		/// IsIdle is the default and the callback runs only on a change, so the control's initial
		/// look comes from the XAML rather than from this code.
		/// </summary>
		public enum StatusEnum
		{
			IsIdle = 1,
			IsBusy = 2,
			NoResult = 3,
			ShowInfo = 4,
		}
	}
}
