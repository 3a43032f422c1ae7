// The event providers' other half: their add_/remove_ methods become the accessors of the events of
// the IKD..._Event interfaces, and Dispose (or the finalizer) unadvises every sink still listed and
// releases the connection point.
using System.Runtime.InteropServices;

namespace DorroNo
{
    internal sealed partial class IKDVoiceEvents_EventProvider
    {
        /// <summary>
        /// Each explicit accessor passes the handler to the provider's add_ or remove_ method for
        /// the same event, so subscribing through IKDVoiceEvents_Event and calling those methods
        /// directly reach the same sink list. The twelve events here match the twelve of that
        /// interface.
        /// </summary>
        event IKDVoiceEvents_OnSoundStateEventHandler IKDVoiceEvents_Event.OnSoundState { add { add_OnSoundState(value); } remove { remove_OnSoundState(value); } }
        event IKDVoiceEvents_OnTimerPlayEventHandler IKDVoiceEvents_Event.OnTimerPlay { add { add_OnTimerPlay(value); } remove { remove_OnTimerPlay(value); } }
        event IKDVoiceEvents_OnTimerRecEventHandler IKDVoiceEvents_Event.OnTimerRec { add { add_OnTimerRec(value); } remove { remove_OnTimerRec(value); } }
        event IKDVoiceEvents_OnSilenceDetectedEventHandler IKDVoiceEvents_Event.OnSilenceDetected { add { add_OnSilenceDetected(value); } remove { remove_OnSilenceDetected(value); } }
        event IKDVoiceEvents_OnVUMeterEventHandler IKDVoiceEvents_Event.OnVUMeter { add { add_OnVUMeter(value); } remove { remove_OnVUMeter(value); } }
        event IKDVoiceEvents_OnControlEventsEventHandler IKDVoiceEvents_Event.OnControlEvents { add { add_OnControlEvents(value); } remove { remove_OnControlEvents(value); } }
        event IKDVoiceEvents_OnBeforeFileOpenEventHandler IKDVoiceEvents_Event.OnBeforeFileOpen { add { add_OnBeforeFileOpen(value); } remove { remove_OnBeforeFileOpen(value); } }
        event IKDVoiceEvents_OnDTMFDetectedEventHandler IKDVoiceEvents_Event.OnDTMFDetected { add { add_OnDTMFDetected(value); } remove { remove_OnDTMFDetected(value); } }
        event IKDVoiceEvents_OnCustomToneDetectedEventHandler IKDVoiceEvents_Event.OnCustomToneDetected { add { add_OnCustomToneDetected(value); } remove { remove_OnCustomToneDetected(value); } }
        event IKDVoiceEvents_OnVoiceDetectedEventHandler IKDVoiceEvents_Event.OnVoiceDetected { add { add_OnVoiceDetected(value); } remove { remove_OnVoiceDetected(value); } }
        event IKDVoiceEvents_OnAudioDataAfterReadEventHandler IKDVoiceEvents_Event.OnAudioDataAfterRead { add { add_OnAudioDataAfterRead(value); } remove { remove_OnAudioDataAfterRead(value); } }
        event IKDVoiceEvents_OnAudioDataBeforeWriteEventHandler IKDVoiceEvents_Event.OnAudioDataBeforeWrite { add { add_OnAudioDataBeforeWrite(value); } remove { remove_OnAudioDataBeforeWrite(value); } }

        /// <summary>
        /// The finalizer reaches the same Release, so cleanup happens even if nothing else calls
        /// it. A later call finds the connection point already null.
        /// </summary>
        ~IKDVoiceEvents_EventProvider()
        {
            Release();
        }

        /// <summary>
        /// Unadvises every listed sink by its cookie, then releases the connection point once. With
        /// three sinks listed, that is three Unadvise calls and one ReleaseComObject.
        /// </summary>
        private void Release()
        {
            // The lock makes concurrent calls, for example from the finalizer thread and another
            // thread, run one after the other, so only the first of them does the release.
            lock (this)
            {
                // Null means Release has already run, so further calls do nothing.
                if (m_ConnectionPoint == null)
                    return;
                // Each cookie is the one returned when that sink was advised; passing it back
                // detaches that sink alone.
                foreach (IKDVoiceEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                // ReleaseComObject drops the runtime callable wrapper's reference count on the
                // connection point. The field is nulled right after, so it is not used again.
                Marshal.ReleaseComObject(m_ConnectionPoint);
                // Clearing both fields after the release is what the null check above relies on to
                // see the provider as released.
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }

    internal sealed partial class IKDSpeakEvents_EventProvider
    {
        /// <summary>
        /// The speak provider's one event maps to add_OnSpeakState and remove_OnSpeakState.
        /// </summary>
        event IKDSpeakEvents_OnSpeakStateEventHandler IKDSpeakEvents_Event.OnSpeakState { add { add_OnSpeakState(value); } remove { remove_OnSpeakState(value); } }

        ~IKDSpeakEvents_EventProvider()
        {
            Release();
        }

        /// <summary>
        /// Same steps as the voice provider's Release, over the speak sink helpers.
        /// </summary>
        private void Release()
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                    return;
                foreach (IKDSpeakEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }

    internal sealed partial class IKDFaxEvents_EventProvider
    {
        /// <summary>
        /// The fax provider has four events, each forwarded to its add_ or remove_ method.
        /// </summary>
        event IKDFaxEvents_OnFaxStateEventHandler IKDFaxEvents_Event.OnFaxState { add { add_OnFaxState(value); } remove { remove_OnFaxState(value); } }
        event IKDFaxEvents_OnPageProgressEventHandler IKDFaxEvents_Event.OnPageProgress { add { add_OnPageProgress(value); } remove { remove_OnPageProgress(value); } }
        event IKDFaxEvents_OnControlEventsEventHandler IKDFaxEvents_Event.OnControlEvents { add { add_OnControlEvents(value); } remove { remove_OnControlEvents(value); } }
        event IKDFaxEvents_OnTiffFaxPageReceivedEventHandler IKDFaxEvents_Event.OnTiffFaxPageReceived { add { add_OnTiffFaxPageReceived(value); } remove { remove_OnTiffFaxPageReceived(value); } }

        ~IKDFaxEvents_EventProvider()
        {
            Release();
        }

        /// <summary>
        /// Same steps as the voice provider's Release, over the fax sink helpers.
        /// </summary>
        private void Release()
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                    return;
                foreach (IKDFaxEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }

    internal sealed partial class IKDListenEvents_EventProvider
    {
        /// <summary>
        /// The listen provider has four events, each forwarded to its add_ or remove_ method.
        /// </summary>
        event IKDListenEvents_OnRecognitionEventHandler IKDListenEvents_Event.OnRecognition { add { add_OnRecognition(value); } remove { remove_OnRecognition(value); } }
        event IKDListenEvents_OnListenStateEventHandler IKDListenEvents_Event.OnListenState { add { add_OnListenState(value); } remove { remove_OnListenState(value); } }
        event IKDListenEvents_OnVUMeterEventHandler IKDListenEvents_Event.OnVUMeter { add { add_OnVUMeter(value); } remove { remove_OnVUMeter(value); } }
        event IKDListenEvents_OnControlEventsEventHandler IKDListenEvents_Event.OnControlEvents { add { add_OnControlEvents(value); } remove { remove_OnControlEvents(value); } }

        ~IKDListenEvents_EventProvider()
        {
            Release();
        }

        /// <summary>
        /// Same steps as the voice provider's Release, over the listen sink helpers; the finalizer
        /// above reaches it too.
        /// </summary>
        private void Release()
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                    return;
                foreach (IKDListenEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }
}
