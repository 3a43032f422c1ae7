using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.SimulationWrapper
{
    /// <summary>
    /// Call state event
    /// </summary>
    public class CallStateEvent : SimulationEvent
    {
        #region Members

        //call state
        private LineCallState m_state;

        //caller id
        private int m_callInterfaceID;

        #endregion

        #region Constructors

        public CallStateEvent()
            : base()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets the line call state
        /// </summary>
        public LineCallState State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        /// <summary>
        /// Gets and sets the caller id
        /// </summary>
        public int CallerID
        {
            get { return m_callInterfaceID; }
            set { m_callInterfaceID = value; }
        }

        /// <summary>
        /// To string method, displays some information about the simulation state event
        /// </summary>
        /// <returns>string representatitn of the class</returns>
        public override string ToString()
        {
            // Formatted as "State;CallerID", e.g. a state named Connected with id 5 gives
            // "Connected;5".
            return State.ToString() + ";" + CallerID;
        }

        /// <summary>
        /// Call state event execution
        /// </summary>
        /// <returns>true if success</returns>
        public override bool Execute()
        {
            return true;
        }
        #endregion


    }
}
