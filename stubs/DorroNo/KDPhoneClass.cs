// Stand-in for the DorroNo telephony control (an ActiveX control over Windows TAPI: a device, not
// rebuilt, and there is no COM here). DorroNo/DorroNo.csproj compiles this file into the DorroNo
// interop assembly, so the plug-ins' "new DorroNo.KDPhoneClass()" gets it. The phone system is kept
// in memory: its lines are listed and activated, calls are dialled, answered, held, transferred and
// hung up, and each change is raised through OnKDPhoneEvent as the control raises it. RingLine,
// RemoteAnswer and RemoteHangUp let a try or a test act as the far end of a call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroNo
{
    public class KDPhoneClass : KDPhone
    {
        const int ErrNoSuchLine = 1, ErrNoLineActive = 2, ErrNoCall = 3, ErrLineBusy = 4;
        static readonly List<KDPhoneClass> activePhones = new List<KDPhoneClass>();
        static int lastCallHandle = 100;

        int line = -1;
        int call;
        bool connected, held, consulting;

        /// <summary>The lines of the phone system, by index.</summary>
        public static List<string> LineNames { get; } = new List<string> { "DorroNo Line 1", "DorroNo Line 2" };

        public event IKDPhoneEvents_OnKDPhoneEventEventHandler OnKDPhoneEvent;
        public string LicenseName { get; set; }
        public string LicenseKey { get; set; }
        public bool AutoDisconnect { get; set; }
        public TxLinePrivilege LinePrivilege { get; set; }
        public TxLinePrivilege CurrentLinePrivilege => LinePrivilege;
        public int MediaMode { get; set; }
        public int NumberOfLines => LineNames.Count;
        public int NumberOfActiveCalls => call != 0 ? 1 : 0;
        public bool IsActive => line >= 0;
        public bool IsConnected => connected;

        /// <summary>
        /// An incoming call on a line: every control that has the line activated gets the caller's
        /// number and name, then OFFERING (a control busy with a call is passed over). Returns the call's handle.
        /// </summary>
        public static int RingLine(int lineIndex, string callerNumber, string callerName = null)
        {
            int handle = ++lastCallHandle;
            foreach (KDPhoneClass phone in PhonesOn(lineIndex).Where(p => p.call == 0))
            {
                phone.call = handle;
                phone.Raise(TxKDPhoneEvents.TAPI_PHONE_EVENT_CALL_STATE, 0, callerNumber, callerName);
                phone.RaiseState(TxCallState.CS_OFFERING);
            }
            return handle;
        }

        /// <summary>The called party of a dialled call answers.</summary>
        public static void RemoteAnswer(int handle)
        {
            foreach (KDPhoneClass phone in activePhones.ToArray().Where(p => p.call == handle))
            {
                phone.connected = true;
                phone.RaiseState(TxCallState.CS_CONNECTED);
            }
        }

        /// <summary>The other party hangs up.</summary>
        public static void RemoteHangUp(int handle)
        {
            foreach (KDPhoneClass phone in activePhones.ToArray().Where(p => p.call == handle))
            {
                phone.RaiseState(TxCallState.CS_DISCONNECTED);
                phone.EndCall();
            }
        }

        static KDPhoneClass[] PhonesOn(int lineIndex)
        {
            lock (activePhones)
                return activePhones.Where(p => p.line == lineIndex).ToArray();
        }

        public int GetLineName(int lineIndex, ref string lineName)
        {
            if (lineIndex < 0 || lineIndex >= LineNames.Count)
            {
                lineName = null;
                return ErrNoSuchLine;
            }
            lineName = LineNames[lineIndex];
            return 0;
        }

        public int ActivateLine(int lineIndex)
        {
            if (lineIndex < 0 || lineIndex >= LineNames.Count)
                return ErrNoSuchLine;
            line = lineIndex;
            lock (activePhones)
                if (!activePhones.Contains(this))
                    activePhones.Add(this);
            return 0;
        }

        public int DeactivateLine()
        {
            lock (activePhones)
                activePhones.Remove(this);
            line = -1;
            call = 0;
            connected = held = consulting = false;
            return 0;
        }

        /// <summary>Dial tone, the called number, then ringback until RemoteAnswer.</summary>
        public int DialNumber(string number, int mode)
        {
            if (line < 0)
                return ErrNoLineActive;
            if (call != 0)
                return ErrLineBusy;
            call = ++lastCallHandle;
            RaiseState(TxCallState.CS_DIALTONE);
            Raise(TxKDPhoneEvents.TAPI_PHONE_EVENT_ACXCONNECTED, 0, number, null);
            RaiseState(TxCallState.CS_RINGBACK);
            return 0;
        }

        public int Answer(int mode)
        {
            if (call == 0 || connected)
                return ErrNoCall;
            connected = true;
            RaiseState(TxCallState.CS_CONNECTED);
            return 0;
        }

        public int Hangup()
        {
            if (call == 0)
                return ErrNoCall;
            EndCall();
            return 0;
        }

        public int Hold()
        {
            if (!connected || held)
                return ErrNoCall;
            held = true;
            return 0;
        }

        public int Unhold()
        {
            if (!held)
                return ErrNoCall;
            held = false;
            return 0;
        }

        public int BlindTransfer(string number)
        {
            if (call == 0)
                return ErrNoCall;
            EndCall();
            return 0;
        }

        public int ConsultCall(string number)
        {
            if (!connected || consulting)
                return ErrNoCall;
            consulting = true;
            Raise(TxKDPhoneEvents.TAPI_PHONE_EVENT_CONSULT_CALL_STATE, (int)TxConsultCallState.CCS_CONSULTATIVEWAIT, number, null);
            return 0;
        }

        /// <summary>Joins the held call to the consulted party: the call leaves this line.</summary>
        public int ConsultCallComplete()
        {
            if (!consulting)
                return ErrNoCall;
            EndCall();
            return 0;
        }

        public int ConsultCallCancel()
        {
            if (!consulting)
                return ErrNoCall;
            consulting = false;
            return 0;
        }

        public int GenerateDTMFDigits(string digits)
        {
            return connected ? 0 : ErrNoCall;
        }

        public int ExtPhoneGetDisplay(ref string display)
        {
            display = line >= 0 ? LineNames[line] : string.Empty;
            return 0;
        }

        public int TranslateDialNumber(ref string number, ref string displayString)
        {
            displayString = number;
            return 0;
        }

        public string TranslateConvertToIDF(string number)
        {
            return number;
        }

        public string GetErrorMsg(int errorCode)
        {
            switch (errorCode)
            {
                case 0: return "no error";
                case ErrNoSuchLine: return "no such line";
                case ErrNoLineActive: return "no line is active";
                case ErrNoCall: return "no call in that state";
                case ErrLineBusy: return "the line is busy";
                default: return "error " + errorCode;
            }
        }

        /// <summary>The call goes idle, as TAPI reports a dropped or handed-over call.</summary>
        void EndCall()
        {
            RaiseState(TxCallState.CS_IDLE);
            call = 0;
            connected = held = consulting = false;
        }

        void RaiseState(TxCallState state)
        {
            Raise(TxKDPhoneEvents.TAPI_PHONE_EVENT_ACDCALLINFO, (int)state, null, null);
        }

        /// <summary>
        /// Raises an event of the current call. As with a COM event source, an exception in a
        /// handler stays with the handler and does not reach the caller of the control.
        /// </summary>
        void Raise(TxKDPhoneEvents eventId, int msgId, string msg1, string msg2)
        {
            try
            {
                OnKDPhoneEvent?.Invoke((int)eventId, msgId, call, call, call, msg1, msg2, false);
            }
            catch (Exception)
            {
            }
        }
    }
}
