/*
 * Registers and removes a custom URL protocol named mscrm-addons.<product> in the classes root of
 * the registry, whose open command launches cbl.exe from the directory of the executing assembly.
 * It also turns the Internet Explorer prompt for that protocol off or on under the current user.
 * Install takes its command path from ApplicationExcutionPath, RegistrationExists only reads the
 * key that Install writes, and UnInstall deletes that key. Every method runs inside an optional
 * debugger session that is started first, logs the exception chain on failure and is stopped in
 * finally. The devDebug flag adds blocking message boxes that trace each step.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Security.Principal;
using CrossBrowserLauncher.Properties;
using ALVORIA.CrmDataProvider.PerfectCoding;
using System.Web;



namespace CrossBrowserLauncher
{
    /// <summary>
    /// Stateless static helpers; the protocol name is always "mscrm-addons." followed by the
    /// product string as passed.
    /// </summary>
    public class UrlProtocolHelper
    {
       [MethodName("DisableWarnOnOpen")]
      public static void DisableWarnOnOpen(string product)
      {
         // Numbered message boxes let a developer see how far the method got; each one blocks
         // until dismissed.
         if (CrossBrowserLauncher.devDebug){MessageBox.Show("DisableWarnOnOpen 1 ");}
         IDebugger dbgrMethod = null;
         // dbgrMethod stays null unless debugging is active, which is why every later use checks
         // both conditions.
         if (Debugger.DebuggingIsActive) { dbgrMethod = Debugger.UserDebugger.StartMemberDebugging("DisableWarnOnOpen"); }

         Microsoft.Win32.RegistryKey regkey;

         try
         {
            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("DisableWarnOnOpen 2");}
            // Opened writable because a subkey is created beneath it.
            regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\ProtocolExecute", true);
            if (regkey == null)
            {
               if (CrossBrowserLauncher.devDebug) {MessageBox.Show("DisableWarnOnOpen 2b");}
               // If the Internet Explorer key is absent as well, OpenSubKey returns null here and
               // the chained CreateSubKey throws, which the catch below logs and swallows.
               regkey=Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\", true).CreateSubKey("ProtocolExecute");
            }
            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("DisableWarnOnOpen 3");}

            // CreateSubKey opens the key when it already exists, so calling this method again just
            // rewrites the same value.
            regkey = regkey.CreateSubKey("mscrm-addons." + product);
            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("DisableWarnOnOpen 4");}

            regkey.SetValue("WarnOnOpen", 0, Microsoft.Win32.RegistryValueKind.DWord);

            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("DisableWarnOnOpen 5");}

            if (Debugger.DebuggingIsActive && dbgrMethod != null) { dbgrMethod.Information("finished"); }
         }
         catch (Exception ex)
         {
            // Logs the exception and then each inner exception down to the innermost, and keeps it
            // as LastException; nothing is rethrown, so callers see a normal return.
            if (Debugger.DebuggingIsActive && dbgrMethod != null)
            {
                  dbgrMethod.Error(ex);
                  Exception exInner = ex.InnerException;
                  while (exInner != null)
                  {
                    dbgrMethod.InnerError(exInner);
                    exInner = exInner.InnerException;
                  }
                  dbgrMethod.LastException = ex;    // thia makes the exception visible to method callers in the debugger
            }
            else if (Debugger.DebuggingIsActive && dbgrMethod != null)
            {
               dbgrMethod.Information(string.Format("ExceptionHandling returning"));
            }
         }
         finally
         {
            // Runs on every exit path, so the debugger session opened above is always closed.
            if (Debugger.DebuggingIsActive && dbgrMethod != null) { dbgrMethod.StopMemberDebugging(); }
         }
      }



      [MethodName("EnableWarnOnOpen")]
      public static void EnableWarnOnOpen(string product)
      {
         IDebugger dbgrMethod = null;
         if (Debugger.DebuggingIsActive) { dbgrMethod = Debugger.UserDebugger.StartMemberDebugging("EnableWarnOnOpen"); }

         Microsoft.Win32.RegistryKey regkey;

         try
         {
           regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\ProtocolExecute", true);

            if (Debugger.DebuggingIsActive && dbgrMethod != null) { dbgrMethod.Information("product: mscrm-addons." + product); }

            // The false argument makes a missing product key a no-op rather than an error.
            regkey.DeleteSubKeyTree("mscrm-addons." + product, false);

            if (Debugger.DebuggingIsActive && dbgrMethod != null) { dbgrMethod.Information("finished"); }
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && dbgrMethod != null)
            {
                  dbgrMethod.Error(ex);
                  Exception exInner = ex.InnerException;
                  while (exInner != null)
                  {
                    dbgrMethod.InnerError(exInner);
                    exInner = exInner.InnerException;
                  }
                  dbgrMethod.LastException = ex;    // thia makes the exception visible to method callers in the debugger
            }
            else if (Debugger.DebuggingIsActive && dbgrMethod != null)
            {
               dbgrMethod.Information(string.Format("ExceptionHandling returning"));
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && dbgrMethod != null) { dbgrMethod.StopMemberDebugging(); }
         }
      }



      [MethodName("RegistrationExists")]
      public static bool RegistrationExists(string product)
      {
         IDebugger dbgrMethod = null;
         if (Debugger.DebuggingIsActive) { dbgrMethod = Debugger.UserDebugger.StartMemberDebugging("RegistrationExists"); }
         try
         {
            if(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("mscrm-addons." + product, false) != null)
            {
               return true;
            }
            return false;
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && dbgrMethod != null)
            {
                  dbgrMethod.Error(ex);
                  Exception exInner = ex.InnerException;
                  while (exInner != null)
                  {
                    dbgrMethod.InnerError(exInner);
                    exInner = exInner.InnerException;
                  }
                  dbgrMethod.LastException = ex;    // thia makes the exception visible to method callers in the debugger
            }
            // Rethrows only when the debugger is configured to; otherwise the failure reads as
            // "not registered".
            if (Debugger.ThrowOnException) {throw ex;}
            if (Debugger.DebuggingIsActive && dbgrMethod != null)
            {
               dbgrMethod.Information(string.Format("ExceptionHandling returning"));
            }
            return false;
         }
         finally
         {
            if (Debugger.DebuggingIsActive && dbgrMethod != null) { dbgrMethod.StopMemberDebugging(); }
         }
      }


      [MethodName("Install")]
      public static void Install(string product)
      {
         if (CrossBrowserLauncher.devDebug) {MessageBox.Show("Install 1");}
         IDebugger dbgrMethod = null;
         if (Debugger.DebuggingIsActive) { dbgrMethod = Debugger.UserDebugger.StartMemberDebugging("Install"); }
         try
         {
            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("Install 2");}
            Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey("mscrm-addons." + product);
            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("Install 3");}

                 // An empty "URL Protocol" value is what marks this key as a URL scheme handler
                 // for Windows.
                 regkey.SetValue("URL Protocol", "");
            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("Install 4");}
                 // Default value is the display description, e.g. product "X" gives
                 // "URL:mscrm-addons.X Protocol".
                 regkey.SetValue("", "URL:mscrm-addons." +  product + " Protocol");

            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("Install 5");}

            Microsoft.Win32.RegistryKey defaulticonkey = regkey.CreateSubKey("DefaultIcon");
            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("Install 6");}
                defaulticonkey.SetValue("", "\"cbl.exe,1\"");
            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("Install 7");}

            Microsoft.Win32.RegistryKey shellKey = regkey.CreateSubKey("shell");
            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("Install 8");}
                    Microsoft.Win32.RegistryKey openKey = shellKey.CreateSubKey("open");
            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("Install 9");}
                      Microsoft.Win32.RegistryKey commandKey = openKey.CreateSubKey("command");
            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("Install 10");}
                        // Quotes keep a path with spaces and the URL each as one argument. For an
                        // assembly in C:\Apps the command is "C:\Apps\cbl.exe" "%1", and Windows
                        // puts the clicked URL in place of %1.
                        commandKey.SetValue("", "\"" + ApplicationExcutionPath() + "\" \"%1\"");

            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("Install 11");}

            if (Debugger.DebuggingIsActive && dbgrMethod != null) { dbgrMethod.Information("finished"); }
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && dbgrMethod != null)
            {
                  dbgrMethod.Error(ex);
                  Exception exInner = ex.InnerException;
                  while (exInner != null)
                  {
                    dbgrMethod.InnerError(exInner);
                    exInner = exInner.InnerException;
                  }
                  dbgrMethod.LastException = ex;    // thia makes the exception visible to method callers in the debugger
            }
            // Unlike the WarnOnOpen methods, failures here are shown to the user with their stack
            // trace before the optional rethrow.
            MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
            if (Debugger.ThrowOnException) {throw ex;}
            if (Debugger.DebuggingIsActive && dbgrMethod != null)
            {
               dbgrMethod.Information(string.Format("ExceptionHandling returning"));
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && dbgrMethod != null) { dbgrMethod.StopMemberDebugging(); }
         }
      }


      [MethodName("UnInstall")]
      public static void UnInstall(string product)
      {
         IDebugger dbgrMethod = null;
         if (Debugger.DebuggingIsActive) { dbgrMethod = Debugger.UserDebugger.StartMemberDebugging("UnInstall"); }
         try
         {

            // Removes the command, shell and DefaultIcon subkeys together with the protocol key.
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree("mscrm-addons." + product, false);
                   if (Debugger.DebuggingIsActive && dbgrMethod != null) { dbgrMethod.Information("finished"); }
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && dbgrMethod != null)
            {
                  dbgrMethod.Error(ex);
                  Exception exInner = ex.InnerException;
                  while (exInner != null)
                  {
                    dbgrMethod.InnerError(exInner);
                    exInner = exInner.InnerException;
                  }
                  dbgrMethod.LastException = ex;    // thia makes the exception visible to method callers in the debugger
            }
            MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
            if (Debugger.ThrowOnException) {throw ex;}
            if (Debugger.DebuggingIsActive && dbgrMethod != null)
            {
               dbgrMethod.Information(string.Format("ExceptionHandling returning"));
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && dbgrMethod != null) { dbgrMethod.StopMemberDebugging(); }
         }
      }

      [MethodName("ApplicationExcutionPath")]
      public static string ApplicationExcutionPath()
      {

         if (CrossBrowserLauncher.devDebug) {MessageBox.Show("ApplicationExcutionPath 1");}
         IDebugger dbgrMethod = null;
         if (Debugger.DebuggingIsActive) { dbgrMethod = Debugger.UserDebugger.StartMemberDebugging("ApplicationExcutionPath"); }
         try
         {
            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("ApplicationExcutionPath 2");}
            string sPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("ApplicationExcutionPath 3 " + sPath);}
            // Plain concatenation: a directory of C:\Apps becomes C:\Apps\cbl.exe.
            sPath = sPath + @"\cbl.exe";
            if (CrossBrowserLauncher.devDebug) {MessageBox.Show("ApplicationExcutionPath 4 " + sPath);}
            return sPath;
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && dbgrMethod != null)
            {
                  dbgrMethod.Error(ex);
                  Exception exInner = ex.InnerException;
                  while (exInner != null)
                  {
                    dbgrMethod.InnerError(exInner);
                    exInner = exInner.InnerException;
                  }
                  dbgrMethod.LastException = ex;    // thia makes the exception visible to method callers in the debugger
            }
            MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
            if (Debugger.ThrowOnException) {throw ex;}
            if (Debugger.DebuggingIsActive && dbgrMethod != null)
            {
               dbgrMethod.Information(string.Format("ExceptionHandling returning"));
            }
            // On failure without rethrow the empty path is returned, and Install then writes ""
            // "%1" as the command.
            return "";

         }
         finally
         {
            // Closes the debugger session after either return above.
            if (Debugger.DebuggingIsActive && dbgrMethod != null) { dbgrMethod.StopMemberDebugging(); }
         }
      }
   }
}
