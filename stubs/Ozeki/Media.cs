// Stands in for Ozeki.Media of the Ozeki VoIP SIP SDK: one stand-in microphone and speaker (no
// sound is captured or played), codecs and DTMF events.
using System;
using System.Collections.Generic;

namespace Ozeki.Media
{
    public class AudioDeviceInfo
    {
        public AudioDeviceInfo(string productName) { ProductName = productName; }
        public string ProductName { get; }
        public override string ToString() => ProductName;
    }

    public enum CaptureState { Stopped, Started, Disconnected }

    public class Microphone : IDisposable
    {
        private static readonly AudioDeviceInfo device = new AudioDeviceInfo("Stand-in microphone");
        private static readonly Microphone defaultDevice = new Microphone(device);

        public Microphone(AudioDeviceInfo deviceInfo) { DeviceInfo = deviceInfo; }
        /// <summary>
        /// Gives one fixed device here, whereas the SDK lists the system's recording devices.
        /// </summary>
        public static List<AudioDeviceInfo> GetDevices() => new List<AudioDeviceInfo> { device };
        public static Microphone GetDefaultDevice() => defaultDevice;

        public AudioDeviceInfo DeviceInfo { get; }
        public CaptureState State { get; private set; }
        public bool Initialized { get; internal set; }
        public event EventHandler Stopped;

        public void Start() { State = CaptureState.Started; }
        public void Stop()
        {
            State = CaptureState.Stopped;
            Stopped?.Invoke(this, EventArgs.Empty);
        }
        public void Dispose() { Initialized = false; }
    }

    public class Speaker : IDisposable
    {
        private static readonly AudioDeviceInfo device = new AudioDeviceInfo("Stand-in speaker");
        private static readonly Speaker defaultDevice = new Speaker(device);

        public Speaker(AudioDeviceInfo deviceInfo) { DeviceInfo = deviceInfo; }
        public static List<AudioDeviceInfo> GetDevices() => new List<AudioDeviceInfo> { device };
        /// <summary>
        /// Always 1 in this stub; the SDK counts the system's playback devices.
        /// </summary>
        public static int GetDevicesCount() => 1;
        public static Speaker GetDefaultDevice() => defaultDevice;

        public AudioDeviceInfo DeviceInfo { get; }
        public bool Started { get; private set; }
        public void Start() { Started = true; }
        public void Stop() { Started = false; }
        public void Dispose() { }
    }

    public enum CodecMediaType { AUDIO, VIDEO }
    public enum VideoQuality { Low, Medium, High }

    public class CodecInfo
    {
        public CodecInfo(string codecName, int payloadType, CodecMediaType mediaType, bool enabled)
        {
            CodecName = codecName;
            PayloadType = payloadType;
            MediaType = mediaType;
            Enabled = enabled;
        }
        public string CodecName { get; }
        public int PayloadType { get; }
        public CodecMediaType MediaType { get; }
        public bool Enabled { get; set; }
        public override string ToString() => CodecName;
    }

    /// <summary>
    /// The DTMF events of RFC 4733 in their order: digits, star, pound, A to D.
    /// </summary>
    public enum DtmfNamedEvents
    {
        Number0, Number1, Number2, Number3, Number4, Number5, Number6, Number7, Number8, Number9,
        Star, Pound, NumberA, NumberB, NumberC, NumberD
    }
}
