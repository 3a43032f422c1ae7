/*
 * Starts the WPF application as a single instance guarded by a named system mutex, with a "-r"
 * argument marking a restart that takes the lock over. It builds the app so that closing windows
 * does not end it, hooks handlers for unhandled exceptions from worker threads and from the UI
 * dispatcher, runs the message loop, and then releases the lock and forcibly ends the process.
 * UI-thread errors are logged, shown through the main view model or plain message boxes, and also
 * end the process.
 */
using System;
using System.Windows;

using GalaSoft.MvvmLight.Threading;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows.Automation;
using NorreVio.Controller;
using System.Threading;
using System.Windows.Automation.Peers;
using Properties = NorreVio.Properties;

internal sealed partial class Startup
{
    /// <summary>
    /// Passing true asks for ownership at creation; this thread owns the mutex only if the name did
    /// not already exist. Otherwise the later WaitOne calls must take it.
    /// </summary>
    private static Mutex _mutex = new Mutex(true, "TIC2007_Single_Mutex");

    [STAThread]
    static void Main(string[] args)
    {
        bool restart = false;

        if (args != null && args.Length > 0 && args[0] == "-r") {
            restart = true;
            // The two-second pause comes before any attempt to take the lock. ReleaseMutex throws
            // ApplicationException when this thread does not own the mutex, and that case is
            // ignored.
            Thread.Sleep(2000);
            try
            {
                _mutex.ReleaseMutex();
            }
            catch (ApplicationException)
            {
            }
        }

        if (restart)
        {
            try
            {
                // Blocks until the mutex can be taken. An AbandonedMutexException means the
                // previous owner ended without releasing it.
                _mutex.WaitOne();
            }
            catch (AbandonedMutexException ex)
            {
                if (ex.Mutex != null)
                {
                    ex.Mutex.ReleaseMutex();
                }
            }
        }

        // The non-short-circuit | makes the zero-timeout WaitOne run even on restart. A restart
        // enters this branch whatever that call returns.
        if (_mutex.WaitOne(TimeSpan.Zero, true) | restart)
        {
            if (restart)
            {
                UIController.Instance.DebugMsgForce("Restart: single instance lock taken over");
            }
            NorreVio.App app = new NorreVio.App();
            app.InitializeComponent();
            // With OnExplicitShutdown, Run returns only when Shutdown is called, not when the last
            // window closes.
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;


            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            app.DispatcherUnhandledException += OnUnhandledException;
            app.InitApplication();
            // Blocks until the application shuts down.
            app.Run();
            if (UIController.Instance.DebugMode)
            {
                UIController.Instance.DebugMsg("Application run has ended");
            }
            try
            {
                // ReleaseMutex throws if this thread holds no ownership. The exception is logged
                // only in debug mode.
                _mutex.ReleaseMutex();
                if (UIController.Instance.DebugMode)
                {
                    UIController.Instance.DebugMsg("Single instance lock released");
                }
            }
            catch (Exception ex)
            {
                if (UIController.Instance.DebugMode)
                {
                    UIController.Instance.DebugMsg("Single instance lock could not be released: " + ex.Message);
                }
            }
            try
            {
                // For the running process HasExited reads false, so this branch closes the process
                // handle and then calls Kill, which ends the process here.
                if (!System.Diagnostics.Process.GetCurrentProcess().HasExited)
                {
                    UIController.Instance.DebugMsgForce("Process still running, closing it");
                    try
                    {
                        System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
                        System.Diagnostics.Process.GetCurrentProcess().Close();
                        UIController.Instance.DebugMsgForce("Process closed");
                    }
                    catch { }
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                    UIController.Instance.DebugMsgForce("Process killed");
                }
                else
                {
                    UIController.Instance.DebugMsgForce("Process has already exited");
                }
            }
            catch
            {
                UIController.Instance.DebugMsgForce("Process could not be closed, killing it");
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }
        else
        {
            // Another process holds the mutex, so this instance shows a message and returns
            // without starting the app.
            UIController.Instance.DebugMsgForce("Application is already running");
            MessageBox.Show(Properties.Resources.ApplicationAlreadyRunning, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
     }

    /// <summary>
    /// Errors of threads other than the UI thread: they are logged; the runtime ends the process.
    /// </summary>
    static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        UIController.Instance.DebugMsgForce("Unhandled exception: " + e.ExceptionObject);
    }

    static void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        // A null argument returns without marking anything handled and without killing the
        // process.
        if (e == null)
            return;
        try
        {
            UIController.Instance.DebugMsgForce("Unhandled exception: " + e.Exception.Message + " StackTrace: " + e.Exception.StackTrace);
            // The message is built from the inner exception when there is one, and from the outer
            // exception otherwise.
            Exception inner = e.Exception.InnerException ?? e.Exception;
            Exception parentEx = new Exception(Properties.Resources.UnknonwnError + UIController.Instance.CTIVersionMajorMinor + Environment.NewLine + inner.Message + Environment.NewLine + inner.TargetSite + Environment.NewLine + Properties.Resources.StackTrace, inner);
            if (e.Exception.InnerException != null)
            {
                UIController.Instance.DebugMsgForce("Inner exception: " + e.Exception.InnerException.Message + " StackTrace: " + e.Exception.InnerException.StackTrace);
            }
            // If logging, building the message or showing it throws, the catch falls back to one
            // or two message boxes.
            NorreVio.ViewModel.ViewModelLocator.MainStatic.ShowException(parentEx);
        }
        catch
        {
            MessageBox.Show(Properties.Resources.ErrorBox + e.Exception.Message + Environment.NewLine + Properties.Resources.StackTrace + e.Exception.StackTrace);
            if (e.Exception.InnerException != null)
            {
                MessageBox.Show(Properties.Resources.InnerException + e.Exception.InnerException.Message + Environment.NewLine + Properties.Resources.StackTrace + e.Exception.InnerException.StackTrace);
            }
        }
        // The exception is marked handled, but the process is killed right after in every case.
        e.Handled = true;
        System.Diagnostics.Process.GetCurrentProcess().Kill();
    }
}
