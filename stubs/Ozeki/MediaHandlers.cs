// Stands in for MediaHandlers, the helper of the Ozeki VoIP SIP SDK's softphone sample that joins
// the microphone and speaker to a call, plays ring tones and records: here it keeps the state of
// each (attached, ringing, recording) and moves no sound.
using System;
using Ozeki.VoIP;

namespace Ozeki.Media
{
    public class AudioQualityEnhancer : IDisposable
    {
        public void Stop() { }
        public void Dispose() { }
    }

    public class MediaHandlers : IDisposable
    {
        private readonly AudioDeviceInfo microphoneInfo;
        private readonly AudioDeviceInfo speakerInfo;

        public MediaHandlers(AudioDeviceInfo microphone, AudioDeviceInfo speaker)
        {
            microphoneInfo = microphone;
            speakerInfo = speaker;
        }

        public Microphone MicrophoneProp { get; private set; }
        public Speaker SpeakerProp { get; private set; }
        public AudioQualityEnhancer AudioEnhancer { get; private set; }
        public IPhoneCall AttachedCall { get; private set; }
        public bool IsRingtonePlaying { get; private set; }
        public bool IsRingbackPlaying { get; private set; }
        public bool IsRecording { get; private set; }

        public void Init()
        {
            MicrophoneProp = microphoneInfo == null ? Microphone.GetDefaultDevice() : new Microphone(microphoneInfo);
            MicrophoneProp.Initialized = true;
            SpeakerProp = speakerInfo == null ? Speaker.GetDefaultDevice() : new Speaker(speakerInfo);
            AudioEnhancer = new AudioQualityEnhancer();
        }

        public void Reinit()
        {
            Dispose();
            Init();
        }

        public void AttachAudio(IPhoneCall call) { AttachedCall = call; }
        public void DetachAudio() { AttachedCall = null; }

        public void StartMicAndSpeaker()
        {
            MicrophoneProp?.Start();
            SpeakerProp?.Start();
        }

        public void StopMicAndSpeaker()
        {
            MicrophoneProp?.Stop();
            SpeakerProp?.Stop();
        }

        public void StartRingtone() { IsRingtonePlaying = true; }
        public void StopRingtone() { IsRingtonePlaying = false; }
        public void StartRingback() { IsRingbackPlaying = true; }
        public void StopRingback() { IsRingbackPlaying = false; }

        public void StartDtmf(int signal) { }
        public void StartDtmf(DtmfNamedEvents signal) { }
        public void StopDtmf(int signal) { }
        public void StopDtmf(DtmfNamedEvents signal) { }

        /// <summary>
        /// Records to filename + ".wav"; no sound is captured, so no file is written.
        /// </summary>
        public void StartWavRecording(string filename, out string recordedFilename)
        {
            recordedFilename = filename + ".wav";
            IsRecording = true;
        }

        public void StopWavRecording() { IsRecording = false; }

        public void Dispose()
        {
            DetachAudio();
            IsRecording = false;
            MicrophoneProp?.Dispose();
        }
    }
}
