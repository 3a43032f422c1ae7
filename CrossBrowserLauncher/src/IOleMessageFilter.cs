/*
 * Declares the COM message filter interface, bound to its fixed interface ID with an
 * IUnknown-based layout, and the numeric codes its methods return.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;

namespace CrossBrowserLauncher
{
   [ComImport]
   [Guid("00000016-0000-0000-C000-000000000046")]
   [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
   internal interface IOleMessageFilter
   {
       /// <summary>
       /// PreserveSig makes each method hand back its int result as-is, instead of the runtime
       /// turning failure codes into exceptions.
       /// </summary>
       [PreserveSig]
       int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);

       [PreserveSig]
       int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

       [PreserveSig]
       int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
   }

   /// <summary>
   /// The answers of the COM message filter (SERVERCALL_* and PENDINGMSG_* of the system headers).
   /// </summary>
   internal enum SERVERCALL
   {
       ISHANDLED = 0,
       RETRYLATER = 2
   }

   internal enum PENDINGMSG
   {
       WAITDEFPROCESS = 2
   }

}
