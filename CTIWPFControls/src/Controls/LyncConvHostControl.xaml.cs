/*
 * Hosts a conversation window inside WPF. Dependency properties carry the Windows Forms panel and
 * host, the conversation, its window and the parent view model, so XAML and the view model can
 * bind them. The wrappers for the panel handle, panel, host and test string also raise
 * INotifyPropertyChanged. HandleConversationSizeChanged follows the shared debugger pattern: it
 * opens a member scope when debugging is active, logs errors together with their inner-exception
 * chain, rethrows only when Debugger.ThrowOnException is set, and closes the scope in finally.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;
using GalaSoft.MvvmLight.Threading;
using CTIWPFControls.ViewModel;
using ALVORIA.CrmDataProvider.PerfectCoding;
using NorreVio.Controller;

namespace CTIWPFControls.Controls
{
	/// <summary>
	/// Interaction logic for LyncConvHostControl.xaml
	/// </summary>
	public partial class LyncConvHostControl : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// This is only called from the CLR setters. Bindings and XAML set the dependency property
		/// through SetValue directly, so those updates raise no PropertyChanged here.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public LyncConvHostControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// These dependency properties have no default or change callback; ContentHost shows the
		/// host MyWinFormHost is given (the chat tab's panel the conversation window docks into).
		/// </summary>
		public static readonly DependencyProperty MyPanelHandleProperty =
				DependencyProperty.Register("MyPanelHandle", typeof(int), typeof(LyncConvHostControl));

		public static readonly DependencyProperty MyWinFormPanelProperty =
			DependencyProperty.Register("MyWinFormPanel", typeof(System.Windows.Forms.Panel), typeof(LyncConvHostControl));

		public static readonly DependencyProperty MyWinFormHostProperty =
			DependencyProperty.Register("MyWinFormHost", typeof(WindowsFormsHost), typeof(LyncConvHostControl));

		public static readonly DependencyProperty MyTestProperty =
			DependencyProperty.Register("MyTest", typeof(string), typeof(LyncConvHostControl));

		public static readonly DependencyProperty MyCustomProperty =
			DependencyProperty.Register("MyCustom", typeof(string), typeof(LyncConvHostControl));

		public static readonly DependencyProperty MyConversationChatProperty =
			DependencyProperty.Register("MyConversationChat", typeof(Conversation), typeof(LyncConvHostControl));

		public static readonly DependencyProperty MyParentViewModelProperty =
			DependencyProperty.Register("MyParentViewModel", typeof(MyConversationViewModel), typeof(LyncConvHostControl));

		public static readonly DependencyProperty MyConversationChatWindowProperty =
			DependencyProperty.Register("MyConversationChatWindow", typeof(ConversationWindow), typeof(LyncConvHostControl));

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// SizeWidth and SizeHeight are plain fields, not dependency properties, and raise no
		/// change notification, so they cannot be binding targets.
		/// </summary>
		private int _SizeWidth;

		public int SizeWidth
		{
			get { return _SizeWidth; }
			set { _SizeWidth = value; }
		}

		private int _SizeHeight;

		public int SizeHeight
		{
			get { return _SizeHeight; }
			set { _SizeHeight = value; }
		}

		public int MyPanelHandle
		{
			get { return (int)GetValue(MyPanelHandleProperty); }
			set { SetValue(MyPanelHandleProperty, value); OnPropertyChanged("MyPanelHandle"); }
		}

		public System.Windows.Forms.Panel MyWinFormPanel
		{
			get { return (System.Windows.Forms.Panel)GetValue(MyWinFormPanelProperty); }
			set { SetValue(MyWinFormPanelProperty, value); OnPropertyChanged("MyWinFormPanel"); }
		}

		public WindowsFormsHost MyWinFormHost
		{
			get { return (WindowsFormsHost)GetValue(MyWinFormHostProperty); }
			set { SetValue(MyWinFormHostProperty, value); OnPropertyChanged("MyWinFormHost"); }
		}

		public string MyTest
		{
			get { return (string)GetValue(MyTestProperty); }
			set { SetValue(MyTestProperty, value); OnPropertyChanged("MyTest"); }
		}

		/// <summary>
		/// Unlike the four wrappers above, MyCustom and the three object properties below do not
		/// call OnPropertyChanged.
		/// </summary>
		public string MyCustom
		{
			get { return (string)GetValue(MyCustomProperty); }
			set { SetValue(MyCustomProperty, value); }
		}

		public Conversation MyConversationChat
		{
			// Returns null while the property is unset; the two getters below behave the same way.
			get
			{
				var conv = GetValue(MyConversationChatProperty);
				if (conv != null)
				{
					return conv as Conversation;
				}
				else
				{
					return null;
				}
			}
			set { SetValue(MyConversationChatProperty, value); }
		}

		public MyConversationViewModel MyParentViewModel
		{
			get
			{
				var conv = GetValue(MyParentViewModelProperty);
				if (conv != null)
				{
					return conv as MyConversationViewModel;
				}
				return null;
			}
			set { SetValue(MyParentViewModelProperty, value); }
		}

		public ConversationWindow MyConversationChatWindow
		{
			get
			{
				var conv = GetValue(MyConversationChatWindowProperty);
				if (conv != null)
				{
					return conv as ConversationWindow;
				}
				return null;
			}
			set { SetValue(MyConversationChatWindowProperty, value); }
		}

		[MethodName(@"OnSizeChanged")]
		internal void HandleConversationSizeChanged(object sender, ConversationWindowNeedsSizeChangeEventArgs e)
		{
			// Stays null when debugging is off, and every later debugger call is guarded by a null
			// check on it.
			IDebugger t_debuggerInstance = null;
			if (Debugger.DebuggingIsActive)
			{
				// The scope name is the declaring type and the method name joined by a colon, for
				// example
				// CTIWPFControls.Controls.LyncConvHostControl:HandleConversationSizeChanged.
				t_debuggerInstance = Debugger.UserDebugger.StartMemberDebugging(MethodBase.GetCurrentMethod().DeclaringType + ":" + MethodBase.GetCurrentMethod().Name, null);
			}
			try
			{
				ConversationWindow t_windowsSender = null;
				// If the sender is not a ConversationWindow, t_windowsSender stays null and the
				// method carries on.
				if (sender != null && sender is ConversationWindow)
				{
					t_windowsSender = sender as ConversationWindow;
					if (t_windowsSender == null)
					{
						return;
					}
				}
				try
				{
					// Initialize captures the calling thread's dispatcher. This runs when no UI
					// dispatcher has been captured yet or its thread has ended, so the next call
					// has a live dispatcher to post to.
					if (GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher == null || (GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.Thread.IsAlive == false))
					{
						DispatcherHelper.Initialize();
					}
					// CheckBeginInvokeOnUI runs the action immediately when already on the UI
					// thread and otherwise queues it with BeginInvoke.
					DispatcherHelper.CheckBeginInvokeOnUI(() =>
					{
					});
				}
				catch (Exception t_yException)
				{
					// Logs through UIController, then wraps the error with the same prefix so that
					// the outer catch records it.
					UIController.Instance.DebugMsgForce("SetDockingHostException: " + t_yException.Message, t_yException.StackTrace);
					throw new Exception("SetDockingHostException: " + t_yException.Message, t_yException);
				}

				if (Debugger.DebuggingIsActive && t_debuggerInstance != null)
				{
					t_debuggerInstance.Information("END REGION: " + MethodBase.GetCurrentMethod().DeclaringType + ":" + MethodBase.GetCurrentMethod().Name + " -> IN");
				}
			}
			catch (Exception x)
			{
				if (Debugger.DebuggingIsActive && t_debuggerInstance != null)
				{
					t_debuggerInstance.Error(x);
					for (Exception t_yInnerException = x.InnerException; t_yInnerException != null; t_yInnerException = t_yInnerException.InnerException)
						t_debuggerInstance.InnerError(t_yInnerException);
					t_debuggerInstance.LastException = x;
				}

				// Without ThrowOnException the exception is swallowed here, and the caller sees a
				// normal return.
				if (Debugger.ThrowOnException)
					throw x;

				if (Debugger.DebuggingIsActive && t_debuggerInstance != null)
				{
					t_debuggerInstance.Information("EXCEPTION REGION: " + MethodBase.GetCurrentMethod().DeclaringType + ":" + MethodBase.GetCurrentMethod().Name + " -> IN");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && t_debuggerInstance != null)
				{
					t_debuggerInstance.StopMemberDebugging();
				}
			}
		}

		private void Control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{

		}
	}
}
