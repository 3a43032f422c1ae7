/*
 * Registers system-wide key combinations for one window and turns its WM_HOTKEY messages into
 * HotKeyPressed events. A HotKeyHost takes the window handle and hooks the window's message
 * procedure when it is built, so it must exist before AddHotKey is called. Each added HotKey gets
 * an id and is registered under that id if it is enabled. WndProc then maps the id in wParam back
 * to that HotKey and calls RaiseHotKeyPress. HotKey keeps its key, modifiers and enabled flag, and
 * writes and reads them for serialization under matching names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows.Input;
using System.Windows.Interop;

namespace NorreVio.Classes.Hotkeys
{
    /// <summary>
    /// A system-wide key combination; OnHotKeyPress runs when it is pressed.
    /// </summary>
    [Serializable]
    public class HotKey : INotifyPropertyChanged, ISerializable
    {
        public HotKey(Key key, ModifierKeys modifiers, bool enabled)
        {
            Key = key;
            Modifiers = modifiers;
            Enabled = enabled;
        }

        /// <summary>
        /// Reads the three values under the same names GetObjectData writes, so serializing and
        /// deserializing gives back the same key, modifiers and flag.
        /// </summary>
        protected HotKey(SerializationInfo info, StreamingContext context)
        {
            Key = (Key)info.GetValue("Key", typeof(Key));
            Modifiers = (ModifierKeys)info.GetValue("Modifiers", typeof(ModifierKeys));
            Enabled = info.GetBoolean("Enabled");
        }

        public Key Key { get; private set; }

        public ModifierKeys Modifiers { get; private set; }

        public bool Enabled { get; private set; }

        public event EventHandler HotKeyPressed;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnHotKeyPress()
        {
            HotKeyPressed?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseHotKeyPress()
        {
            OnHotKeyPress();
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Key", Key, typeof(Key));
            info.AddValue("Modifiers", Modifiers, typeof(ModifierKeys));
            info.AddValue("Enabled", Enabled);
        }
    }

    /// <summary>
    /// Registers hot keys for a window and raises them when the window receives WM_HOTKEY.
    /// </summary>
    public sealed class HotKeyHost
    {
        private const int WM_HOTKEY = 0x0312;

        private readonly IntPtr handle;

        private readonly Dictionary<int, HotKey> hotKeys = new Dictionary<int, HotKey>();

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        public HotKeyHost(HwndSource hwndSource)
        {
            handle = hwndSource.Handle;
            hwndSource.AddHook(WndProc);
        }

        public void AddHotKey(HotKey hotKey)
        {
            // Ids follow the count: the first key added gets 1 and the third gets 3. A disabled
            // key still takes an id and a dictionary entry but is not registered.
            int id = hotKeys.Count + 1;
            hotKeys[id] = hotKey;
            if (hotKey.Enabled)
            {
                // ModifierKeys Alt, Control, Shift and Windows have the values 1, 2, 4 and 8, the
                // same bits RegisterHotKey expects, so the cast passes them unchanged.
                RegisterHotKey(handle, id, (uint)hotKey.Modifiers, (uint)KeyInterop.VirtualKeyFromKey(hotKey.Key));
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            HotKey hotKey;
            // For WM_HOTKEY, wParam carries the id that was given to RegisterHotKey.
            if (msg == WM_HOTKEY && hotKeys.TryGetValue(wParam.ToInt32(), out hotKey))
            {
                hotKey.RaiseHotKeyPress();
                // Marks the message handled so that later hooks of the source do not also process
                // it.
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
