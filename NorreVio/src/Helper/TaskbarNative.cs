/*
 * Declares the Win32 shell and window interop used to ask where the taskbar sits. SHAppBarMessage
 * fills an APPBARDATA for ABM.GetTaskbarPos or GetState, and FindWindow locates a window by class
 * or title. TaskbarPosition orders Left to Bottom as 0 to 3, the order of the edge values uEdge
 * reports.
 */
using System;
using System.Runtime.InteropServices;

namespace NorreVio.Helper
{
    public enum TaskbarPosition
    {
        Unknown = -1,
        Left,
        Top,
        Right,
        Bottom
    }

    internal enum ABM : uint
    {
        GetState = 0x04,
        GetTaskbarPos = 0x05
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct APPBARDATA
    {
        /// <summary>
        /// Must hold the structure's size, for example Marshal.SizeOf(typeof(APPBARDATA)), before
        /// the call.
        /// </summary>
        public uint cbSize;
        public IntPtr hWnd;
        public uint uCallbackMessage;
        public uint uEdge;
        public RECT rc;
        public int lParam;
    }

    internal static class Shell32
    {
        [DllImport("shell32.dll", SetLastError = true)]
        public static extern IntPtr SHAppBarMessage(ABM dwMessage, [In] ref APPBARDATA pData);
    }

    internal static class User32
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    }
}
