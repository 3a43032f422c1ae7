// Types of the DorroNo control's type library that the interop files here and the plug-ins use but
// that the decompiled interop lacks: the phone interface with its event, the event interfaces of the
// voice, speak, fax, listen and serial-port parts with their delegates, and the enums.
namespace DorroNo
{
    /// <summary>
    /// eventID takes the values of TxKDPhoneEvents. pCancel is passed by value, so a handler that
    /// changes it changes only its own copy.
    /// </summary>
    public delegate void IKDPhoneEvents_OnKDPhoneEventEventHandler(int eventID, int msgID, int port, int param2, int handle, string pMsg1, string pMsg2, bool pCancel);

    /// <summary>
    /// The phone control. Methods returning int give 0 on success, otherwise an error code that
    /// GetErrorMsg explains.
    /// </summary>
    public interface KDPhone
    {
        /// <summary>
        /// This is the interface's only event: every phone notification comes through it, and
        /// notifications are told apart by eventID.
        /// </summary>
        event IKDPhoneEvents_OnKDPhoneEventEventHandler OnKDPhoneEvent;
        string LicenseName { get; set; }
        string LicenseKey { get; set; }
        bool AutoDisconnect { get; set; }
        TxLinePrivilege LinePrivilege { get; set; }
        TxLinePrivilege CurrentLinePrivilege { get; }
        int MediaMode { get; set; }
        /// <summary>
        /// These four properties are read-only: callers read line and call counts and the active
        /// and connected state here, but can change them only through the methods below.
        /// </summary>
        int NumberOfLines { get; }
        int NumberOfActiveCalls { get; }
        bool IsActive { get; }
        bool IsConnected { get; }
        /// <summary>
        /// The name comes back through the ref argument and the int return is the status code, so a
        /// caller should check the status before relying on lineName.
        /// </summary>
        int GetLineName(int lineIndex, ref string lineName);
        int ActivateLine(int lineIndex);
        int DeactivateLine();
        int DialNumber(string number, int mode);
        int Answer(int mode);
        int Hangup();
        int Hold();
        int Unhold();
        int BlindTransfer(string number);
        int ConsultCall(string number);
        int ConsultCallComplete();
        int ConsultCallCancel();
        int GenerateDTMFDigits(string digits);
        /// <summary>
        /// Same pattern as GetLineName: the display text comes back through the ref argument and
        /// the status is the return value.
        /// </summary>
        int ExtPhoneGetDisplay(ref string display);
        /// <summary>
        /// Both arguments are ref, so one call can return a rewritten number and a display string,
        /// with the status as the return value.
        /// </summary>
        int TranslateDialNumber(ref string number, ref string displayString);
        /// <summary>
        /// Unlike the int-returning methods, this returns the converted number directly and gives
        /// no status code.
        /// </summary>
        string TranslateConvertToIDF(string number);
        string GetErrorMsg(int errorCode);
    }

    /// <summary>Event ids of OnKDPhoneEvent.</summary>
    public enum TxKDPhoneEvents
    {
        /// <summary>
        /// Numbering starts at 1 and each later member counts up by one, so
        /// TAPI_PHONE_EVENT_ACDCALLINFO is 8 and CMSG_CONSULT_CALL_STATE is 11. No member has the
        /// value 0.
        /// </summary>
        TAPI_PHONE_EVENT_CALL = 1,
        TAPI_PHONE_EVENT_CALL_STATE,
        TAPI_PHONE_EVENT_ACXCONNECTED,
        TAPI_PHONE_EVENT_NUMBER_DISPLAY,
        TAPI_PHONE_EVENT_NEGOTIATED_CALL_PARAMS,
        TAPI_PHONE_EVENT_OPERATOR,
        TAPI_PHONE_EVENT_OTHER,
        TAPI_PHONE_EVENT_ACDCALLINFO,
        TAPI_PHONE_EVENT_CONSULT_CALL_STATE,
        CMSG_CALL_STATE,
        CMSG_CONSULT_CALL_STATE
    }

    /// <summary>Call states, sent as msgID of TAPI_PHONE_EVENT_ACDCALLINFO.</summary>
    public enum TxCallState
    {
        /// <summary>
        /// Numbered from 0: CS_IDLE is 1, CS_CONNECTED is 9 and CS_ABORT is 14.
        /// </summary>
        CS_UNKNOWN,
        CS_IDLE,
        CS_OFFERING,
        CS_INCOMING,
        CS_DIALTONE,
        CS_DIALING,
        CS_INITIATED,
        CS_PROCEEDING,
        CS_RINGBACK,
        CS_CONNECTED,
        CS_SPECIALINFO,
        CS_CONFERENCED,
        CS_DEPOSIT,
        CS_DISCONNECTED,
        CS_ABORT
    }

    /// <summary>States of a consultation call, sent as msgID of TAPI_PHONE_EVENT_CONSULT_CALL_STATE.</summary>
    public enum TxConsultCallState
    {
        /// <summary>
        /// CCS_NULL is 0, CCS_CONSULTATIVEWAIT is 1 and CCS_CONFIRMATION is 2.
        /// </summary>
        CCS_NULL,
        CCS_CONSULTATIVEWAIT,
        CCS_CONFIRMATION
    }

    /// <summary>
    /// The values 1 and 2 are explicit and none is 0, so default(TxLinePrivilege) has no name.
    /// </summary>
    public enum TxLinePrivilege
    {
        LP_MONITOR = 1,
        LP_CONTROL_ALLOW = 2
    }

    // Parameter types of the other parts' events; their values are not used here.
    public enum TxSoundState { }
    /// <summary>
    /// An enum with no members still accepts any int by cast; the resulting value simply has no
    /// name.
    /// </summary>
    public enum TxTypeOfVoice { }
    public enum TxSpeakState { }
    public enum TxFaxState { }
    public enum TxFaxOperation { }
    public enum TxListenState { }
    public enum TxPortState { }

    /// <summary>
    /// Each voice delegate has the same parameters as the IKDVoiceEvents method of the same name,
    /// so a call to the sink method can be handed to the delegate unchanged.
    /// </summary>
    public delegate void IKDVoiceEvents_OnSoundStateEventHandler(TxSoundState a, int b, int c);
    public delegate void IKDVoiceEvents_OnTimerPlayEventHandler(int a);
    public delegate void IKDVoiceEvents_OnTimerRecEventHandler(int a);
    public delegate void IKDVoiceEvents_OnSilenceDetectedEventHandler();
    public delegate void IKDVoiceEvents_OnVUMeterEventHandler(int a);
    public delegate void IKDVoiceEvents_OnControlEventsEventHandler(int a, int b, int c, int d, string e);
    public delegate void IKDVoiceEvents_OnBeforeFileOpenEventHandler(string a, int b);
    public delegate void IKDVoiceEvents_OnDTMFDetectedEventHandler(string a, int b);
    public delegate void IKDVoiceEvents_OnCustomToneDetectedEventHandler(int a, string b, int c, int d);
    public delegate void IKDVoiceEvents_OnVoiceDetectedEventHandler(TxTypeOfVoice a);
    public delegate void IKDVoiceEvents_OnAudioDataAfterReadEventHandler(int a, int b);
    public delegate void IKDVoiceEvents_OnAudioDataBeforeWriteEventHandler(int a, int b);

    /// <summary>
    /// Sink interface with twelve methods, one per voice event; an object that implements it
    /// receives the voice events as method calls.
    /// </summary>
    public interface IKDVoiceEvents
    {
        void OnSoundState(TxSoundState a, int b, int c);
        void OnTimerPlay(int a);
        void OnTimerRec(int a);
        void OnSilenceDetected();
        void OnVUMeter(int a);
        void OnControlEvents(int a, int b, int c, int d, string e);
        void OnBeforeFileOpen(string a, int b);
        void OnDTMFDetected(string a, int b);
        void OnCustomToneDetected(int a, string b, int c, int d);
        void OnVoiceDetected(TxTypeOfVoice a);
        void OnAudioDataAfterRead(int a, int b);
        void OnAudioDataBeforeWrite(int a, int b);
    }

    /// <summary>
    /// The event form of the same twelve callbacks, implemented by the voice event provider with
    /// explicit accessors.
    /// </summary>
    public interface IKDVoiceEvents_Event
    {
        event IKDVoiceEvents_OnSoundStateEventHandler OnSoundState;
        event IKDVoiceEvents_OnTimerPlayEventHandler OnTimerPlay;
        event IKDVoiceEvents_OnTimerRecEventHandler OnTimerRec;
        event IKDVoiceEvents_OnSilenceDetectedEventHandler OnSilenceDetected;
        event IKDVoiceEvents_OnVUMeterEventHandler OnVUMeter;
        event IKDVoiceEvents_OnControlEventsEventHandler OnControlEvents;
        event IKDVoiceEvents_OnBeforeFileOpenEventHandler OnBeforeFileOpen;
        event IKDVoiceEvents_OnDTMFDetectedEventHandler OnDTMFDetected;
        event IKDVoiceEvents_OnCustomToneDetectedEventHandler OnCustomToneDetected;
        event IKDVoiceEvents_OnVoiceDetectedEventHandler OnVoiceDetected;
        event IKDVoiceEvents_OnAudioDataAfterReadEventHandler OnAudioDataAfterRead;
        event IKDVoiceEvents_OnAudioDataBeforeWriteEventHandler OnAudioDataBeforeWrite;
    }

    /// <summary>
    /// The speak part has one delegate, its sink method and its event, in the same pattern as
    /// voice.
    /// </summary>
    public delegate void IKDSpeakEvents_OnSpeakStateEventHandler(TxSpeakState a, string b);

    public interface IKDSpeakEvents
    {
        void OnSpeakState(TxSpeakState a, string b);
    }

    public interface IKDSpeakEvents_Event
    {
        event IKDSpeakEvents_OnSpeakStateEventHandler OnSpeakState;
    }

    /// <summary>
    /// Parameter names keep their prefixes (n, u, bstr), while the declared types are int, string
    /// or the fax enums.
    /// </summary>
    public delegate void IKDFaxEvents_OnFaxStateEventHandler(TxFaxState ntxState, int nValue, string bstrPhoneNumber);
    public delegate void IKDFaxEvents_OnPageProgressEventHandler(TxFaxOperation ntxOperation, int nPage, int uTotalSize, int uTransferredSize);
    public delegate void IKDFaxEvents_OnControlEventsEventHandler(int uMsg, int wParam, int lParam, int nWindowHandle, int nItemHandle, string bstrString);
    public delegate void IKDFaxEvents_OnTiffFaxPageReceivedEventHandler(int nPageIndex, int nPagesCount, int nPageStatus);

    /// <summary>
    /// Four fax sink methods, matching the four delegates above one to one.
    /// </summary>
    public interface IKDFaxEvents
    {
        void OnFaxState(TxFaxState ntxState, int nValue, string bstrPhoneNumber);
        void OnPageProgress(TxFaxOperation ntxOperation, int nPage, int uTotalSize, int uTransferredSize);
        void OnControlEvents(int uMsg, int wParam, int lParam, int nWindowHandle, int nItemHandle, string bstrString);
        void OnTiffFaxPageReceived(int nPageIndex, int nPagesCount, int nPageStatus);
    }

    /// <summary>
    /// Implemented by the fax event provider with explicit accessors.
    /// </summary>
    public interface IKDFaxEvents_Event
    {
        event IKDFaxEvents_OnFaxStateEventHandler OnFaxState;
        event IKDFaxEvents_OnPageProgressEventHandler OnPageProgress;
        event IKDFaxEvents_OnControlEventsEventHandler OnControlEvents;
        event IKDFaxEvents_OnTiffFaxPageReceivedEventHandler OnTiffFaxPageReceived;
    }

    /// <summary>
    /// The listen part follows the same delegate, sink and event pattern, with four callbacks.
    /// </summary>
    public delegate void IKDListenEvents_OnRecognitionEventHandler(string bstrRecognizedWord);
    public delegate void IKDListenEvents_OnListenStateEventHandler(TxListenState ntxState, int nValue);
    public delegate void IKDListenEvents_OnVUMeterEventHandler(int nValue);
    public delegate void IKDListenEvents_OnControlEventsEventHandler(int uMsg, int wParam, int lParam, string bstrString);

    public interface IKDListenEvents
    {
        void OnRecognition(string bstrRecognizedWord);
        void OnListenState(TxListenState ntxState, int nValue);
        void OnVUMeter(int nValue);
        void OnControlEvents(int uMsg, int wParam, int lParam, string bstrString);
    }

    public interface IKDListenEvents_Event
    {
        event IKDListenEvents_OnRecognitionEventHandler OnRecognition;
        event IKDListenEvents_OnListenStateEventHandler OnListenState;
        event IKDListenEvents_OnVUMeterEventHandler OnVUMeter;
        event IKDListenEvents_OnControlEventsEventHandler OnControlEvents;
    }

    public delegate void IKDSerialPortEvents_OnTimerEventHandler();
    /// <summary>
    /// pSavedLength and pFlagStopReceive are ref, so values a handler assigns to them are seen by
    /// the caller after the call returns; pData is typed only as object.
    /// </summary>
    public delegate void IKDSerialPortEvents_OnReceiveDataEventHandler(object pData, int lArrayLength, ref int pSavedLength, ref bool pFlagStopReceive);
    public delegate void IKDSerialPortEvents_OnPortStateEventHandler(TxPortState ntxState, int nValue);
    public delegate void IKDSerialPortEvents_OnReceiveDataMemEventHandler(int nMemSize, int nMemSavedSize);
    /// <summary>
    /// Here lParam is ref as well, unlike in the fax and listen control-event delegates, where it
    /// is passed by value.
    /// </summary>
    public delegate void IKDSerialPortEvents_OnControlEventsEventHandler(int uMsg, int wParam, ref int lParam, object pData, ref bool pFlagStopReceive);

    /// <summary>
    /// Sink interface with the same five signatures as the delegates above, ref parameters
    /// included.
    /// </summary>
    public interface IKDSerialPortEvents
    {
        void OnTimer();
        void OnReceiveData(object pData, int lArrayLength, ref int pSavedLength, ref bool pFlagStopReceive);
        void OnPortState(TxPortState ntxState, int nValue);
        void OnReceiveDataMem(int nMemSize, int nMemSavedSize);
        void OnControlEvents(int uMsg, int wParam, ref int lParam, object pData, ref bool pFlagStopReceive);
    }
}
