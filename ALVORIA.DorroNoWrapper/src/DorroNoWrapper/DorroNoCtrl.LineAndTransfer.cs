using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.DorroNoWrapper
{
    /// <summary>
    /// The line's life cycle on the control (activate by index, shut down), the transfer and DND
    /// members, the public event raisers and the replay entry point.
    /// </summary>
    public partial class DorroNoCtrl
    {
        /// <summary>
        /// Activates the line with this device index; from then on the control's events reach
        /// HandleKDPhoneEvent. The index is kept as the line to reactivate after a restart.
        /// </summary>
        public bool ActivateLine(int lineIndex)
        {
            if (kdPhone == null)
                return false;
            activeLine = lineIndex;
            kdPhone.OnKDPhoneEvent -= HandleKDPhoneEvent;
            kdPhone.OnKDPhoneEvent += HandleKDPhoneEvent;
            int ret = kdPhone.ActivateLine(lineIndex);
            if (ret != 0)
            {
                DebugMessage("could not activate line " + lineIndex + ": " + kdPhone.GetErrorMsg(ret));
                return false;
            }
            DebugMessage("activated line " + lineIndex);
            return true;
        }

        /// <summary>
        /// The host's line this plug-in reconnects to on "re-initialize".
        /// </summary>
        protected virtual string RetrieveTapiLine()
        {
            return ICT.RetrieveTapiLine();
        }

        /// <summary>
        /// Releases the line and the control; Initialize creates the control again.
        /// </summary>
        public void ShutDown()
        {
            if (kdPhone == null)
                return;
            kdPhone.OnKDPhoneEvent -= HandleKDPhoneEvent;
            kdPhone.DeactivateLine();
            kdPhone = null;
        }

        /// <summary>
        /// The control has no do-not-disturb, as GetDND reports.
        /// </summary>
        public bool SetDND(bool flag)
        {
            return false;
        }

        public bool TransferCallBlind(string target)
        {
            return kdPhone != null && CheckResult(kdPhone.BlindTransfer(target));
        }

        public bool RequestTransferCallConsultative(string target)
        {
            IsConsultiveTransferCallActive = kdPhone != null && CheckResult(kdPhone.ConsultCall(target));
            IsReadyToExecuteConsultativeTransfer = IsConsultiveTransferCallActive;
            return IsConsultiveTransferCallActive;
        }

        public bool ConnectTransferCallConsultative()
        {
            if (kdPhone == null || !IsConsultiveTransferCallActive)
                return false;
            IsConsultiveTransferCallActive = IsReadyToExecuteConsultativeTransfer = false;
            return CheckResult(kdPhone.ConsultCallComplete());
        }

        public bool DropConsultativeCall()
        {
            if (kdPhone == null || !IsConsultiveTransferCallActive)
                return false;
            IsConsultiveTransferCallActive = IsReadyToExecuteConsultativeTransfer = false;
            return CheckResult(kdPhone.ConsultCallCancel());
        }

        private bool CheckResult(int errorCode)
        {
            if (errorCode == 0)
                return true;
            UserMessageHandling("DorroNo.CallError", " '" + kdPhone.GetErrorMsg(errorCode) + "'", true);
            return false;
        }

        public void RaiseCallEvent(LineCallState lineCallState)
        {
            RaiseCallEvent(lineCallState, 0);
        }

        public void RaiseCallInfoEvent(string callerNumber, string callerFullName, string calleeNumber, string calleeFullName)
        {
            RaiseCallInfoEvent(callerNumber, callerFullName, calleeNumber, calleeFullName, null, null, null);
        }

        /// <summary>
        /// Hands an event of the control (from a replayed sequence or the simulator) to the handler
        /// the control's own events reach.
        /// </summary>
        public void simulate_event(int eventID, int msgID, int port, int param2, int handle, string pMsg1, string pMsg2, bool pCancel)
        {
            HandleKDPhoneEvent(eventID, msgID, port, param2, handle, pMsg1, pMsg2, pCancel);
        }
    }
}
