/*
 * Holds one simulated phone event: an event code, four integer and two string parameters, and a
 * delay. Execute waits for the delay and then hands the event and its parameters to the parent
 * sequence's line wrapper through simulate_event. ToString and Param1Details show ParamInt1 as a
 * call-state or consult-call-state name when the event code calls for it, and as a plain number
 * otherwise.
 */
namespace ALVORIA.SimulationWrapper
{
    using DorroNo;

    public class TapiEvent : SimulationEvent
    {
        TxKDPhoneEvents _Event;
        int _ParamInt1;
        int _ParamInt2;
        int _ParamInt3;
        int _ParamInt4;
        string _ParamString1;
        string _ParamString2;
        /// <summary>
        /// How long Execute blocks the calling thread before sending the event.
        /// </summary>
        int _DelayMilliseconds;

        public TapiEvent()
        {
        }

        public override string ToString()
        {
            // For call-state events, ParamInt1 carries a TxCallState value, so it is cast to show
            // the state's name instead of its number.
            if (Event == TxKDPhoneEvents.CMSG_CALL_STATE)
            {
                return this.Event.ToString() + ", (" + ((TxCallState)this.ParamInt1).ToString() + ", " + ParamInt2.ToString() + ", " + ParamInt3.ToString() + ", " + ParamInt4.ToString() + ", " + ParamString1 + ", " + ParamString2;
            }
            else if (Event == TxKDPhoneEvents.CMSG_CONSULT_CALL_STATE)
            {
                return this.Event.ToString() + ", (" + ((TxConsultCallState)this.ParamInt1).ToString() + ", " + ParamInt2.ToString() + ", " + ParamInt3.ToString() + ", " + ParamInt4.ToString() + ", " + ParamString1 + ", " + ParamString2;
            }
            else
            {
                return this.Event.ToString() + ", (" + ParamInt1.ToString() + ", " + ParamInt2.ToString() + ", " + ParamInt3.ToString() + ", " + ParamInt4.ToString() + ", " + ParamString1 + ", " + ParamString2;
            }
        }

        public string Param1Details
        {
            get
            {
                // Uses the same event-code branching as ToString, but returns only the first
                // parameter's text.
                if (Event == TxKDPhoneEvents.CMSG_CALL_STATE)
                {
                    return ((TxCallState)this.ParamInt1).ToString();
                }
                else if (Event == TxKDPhoneEvents.CMSG_CONSULT_CALL_STATE)
                {
                    return ((TxConsultCallState)this.ParamInt1).ToString();
                }
                else
                {
                    return ParamInt1.ToString();
                }
            }
        }

        public TxKDPhoneEvents Event
        {
            get
            {
                return this._Event;
            }

            set
            {
                this._Event = value;
            }
        }

        public int ParamInt1
        {
            get
            {
                return this._ParamInt1;
            }

            set
            {
                this._ParamInt1 = value;
            }
        }

        public int ParamInt2
        {
            get
            {
                return this._ParamInt2;
            }

            set
            {
                this._ParamInt2 = value;
            }
        }

        public int ParamInt3
        {
            get
            {
                return this._ParamInt3;
            }

            set
            {
                this._ParamInt3 = value;
            }
        }

        public int ParamInt4
        {
            get
            {
                return this._ParamInt4;
            }

            set
            {
                this._ParamInt4 = value;
            }
        }

        public string ParamString1
        {
            get
            {
                return this._ParamString1;
            }

            set
            {
                this._ParamString1 = value;
            }
        }

        public string ParamString2
        {
            get
            {
                return this._ParamString2;
            }

            set
            {
                this._ParamString2 = value;
            }
        }

        public int DelayMilliseconds
        {
            get
            {
                return this._DelayMilliseconds;
            }

            set
            {
                this._DelayMilliseconds = value;
            }
        }

        public override bool Execute()
        {
            // The parent's MaxDelay caps the wait. With MaxDelay 500 and DelayMilliseconds 2000,
            // the thread sleeps 500 ms. Without a parent, the full delay is used. A delay of -1
            // makes Thread.Sleep block indefinitely, and other negative values make it throw.
            if (this.ParentSequence != null && this.ParentSequence.MaxDelay < this.DelayMilliseconds)
            {
                System.Threading.Thread.Sleep(this.ParentSequence.MaxDelay);
            }
            else
            {
                System.Threading.Thread.Sleep(this.DelayMilliseconds);
            }
            // Without a parent sequence, the delay is still spent but nothing is sent, and false
            // is returned.
            if (this.ParentSequence != null)
            {
                // The event code is passed as its integer value, together with all six parameters
                // in order.
                this.ParentSequence._lineWrapper.simulate_event((int)this.Event, ParamInt1, ParamInt2, ParamInt3, ParamInt4, ParamString1, ParamString2,false);
                return (true);
            }
            else
            {
                return (false);
            }
        }

    }
}
