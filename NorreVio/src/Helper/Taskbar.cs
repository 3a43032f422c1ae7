/*
 * Reads the Windows taskbar's edge, bounds, auto-hide and always-on-top flags once, in the
 * constructor, through two app-bar messages to the shell; the properties are a snapshot and never
 * refresh.
 */
using System; // IntPtr, InvalidOperationException
using System.Drawing; // Rectangle, Point, Size
using System.Runtime.InteropServices; // Marshal

namespace NorreVio.Helper {
	public class Taskbar {
		private const int ABS_AUTOHIDE = 0x01;
		private const int ABS_ALWAYSONTOP = 0x02;

		private Rectangle bounds;

		public Taskbar() {
			IntPtr hWnd = User32.FindWindow("Shell_TrayWnd", null);
			var data = new APPBARDATA();
			data.cbSize = (uint)Marshal.SizeOf(typeof(APPBARDATA));
			data.hWnd = hWnd;
			var result = Shell32.SHAppBarMessage(ABM.GetTaskbarPos, ref data);
			// A zero reply means the position could not be read, so construction fails rather than
			// leaving default bounds.
			if (result == IntPtr.Zero) {
				throw new InvalidOperationException();
			}
			Position = (TaskbarPosition)data.uEdge;
			// Edges become location and size, e.g. left 0, top 1040, right 1920, bottom 1080 gives
			// a 1920 by 40 bar at (0, 1040).
			Bounds = Rectangle.FromLTRB(data.rc.left, data.rc.top, data.rc.right, data.rc.bottom);

			data.cbSize = (uint)Marshal.SizeOf(typeof(APPBARDATA));
			result = Shell32.SHAppBarMessage(ABM.GetState, ref data);
			var state = result.ToInt32();
			// The state reply is a bit set, e.g. 3 sets both flags and 2 only AlwaysOnTop.
			AlwaysOnTop = (state & ABS_ALWAYSONTOP) == ABS_ALWAYSONTOP;
			AutoHide = (state & ABS_AUTOHIDE) == ABS_AUTOHIDE;
		}

		public Rectangle Bounds { get => bounds; private set => bounds = value; }
		private TaskbarPosition position;
		public TaskbarPosition Position { get => position; private set => position = value; }
		public Point Location => Bounds.Location;
		public Size Size => Bounds.Size;

		private bool alwaysOnTop;
		public bool AlwaysOnTop { get => alwaysOnTop; private set => alwaysOnTop = value; }

		private bool autoHide;
		public bool AutoHide { get => autoHide; private set => autoHide = value; }
	}
}
