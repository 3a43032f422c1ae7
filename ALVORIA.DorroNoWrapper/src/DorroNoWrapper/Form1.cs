using System.Windows.Forms;
using DorroNo;

namespace ALVORIA.DorroNoWrapper
{
    /// <summary>
    /// Simulator of the line for trying the plug-in (ShowSimulator): it rings the line from a typed
    /// number, hangs up, and connects the calls the plug-in dials or picks up, sending the control's
    /// events through simulate_event.
    /// </summary>
    public class Form1 : Form
    {
        private readonly DorroNoCtrl ctrl;
        private readonly TextBox txtNumber = new TextBox { Dock = DockStyle.Top };
        private int lastHandle = 1000;

        public Form1(DorroNoCtrl ctrl)
        {
            this.ctrl = ctrl;
            Text = "KD Tele simulator";
            Button btnRing = new Button { Text = "Ring", Dock = DockStyle.Top };
            Button btnHangUp = new Button { Text = "Hang up", Dock = DockStyle.Top };
            btnRing.Click += (sender, e) => Ring(txtNumber.Text);
            btnHangUp.Click += (sender, e) => { Raise(TxCallState.CS_DISCONNECTED); Raise(TxCallState.CS_IDLE); };
            Controls.AddRange(new Control[] { btnHangUp, btnRing, txtNumber });
            ClientSize = new System.Drawing.Size(240, 80);
        }

        /// <summary>The dialled party answers.</summary>
        public void SimOutboundCall()
        {
            Raise(TxCallState.CS_CONNECTED);
        }

        /// <summary>The picked-up call connects.</summary>
        public void SimPickUp()
        {
            Raise(TxCallState.CS_CONNECTED);
        }

        private void Ring(string number)
        {
            int handle = ++lastHandle;
            ctrl.simulate_event((int)TxKDPhoneEvents.TAPI_PHONE_EVENT_CALL_STATE, 0, handle, handle, handle, number, null, false);
            ctrl.simulate_event((int)TxKDPhoneEvents.TAPI_PHONE_EVENT_ACDCALLINFO, (int)TxCallState.CS_OFFERING, handle, handle, handle, null, null, false);
        }

        private void Raise(TxCallState state)
        {
            int handle = ctrl.ActiveCallHandle;
            ctrl.simulate_event((int)TxKDPhoneEvents.TAPI_PHONE_EVENT_ACDCALLINFO, (int)state, handle, handle, handle, null, null, false);
        }
    }
}
