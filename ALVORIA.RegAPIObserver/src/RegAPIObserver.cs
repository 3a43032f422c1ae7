using System;
using System.Windows.Forms;

namespace ALVORIA.RegAPIObserver
{
    /// <summary>
    /// Class to control passage of command requests to the agent emulator
    /// </summary>
    public class TICommandEvent : System.EventArgs
    {
        /// <summary>
        /// Stays null until set, for example when no number is given.
        /// </summary>
        private string fData;
        /// <summary>
        /// Set to None because the enum's default value is Dial, so an unset event would otherwise
        /// ask for a dial.
        /// </summary>
        private EnumCommand fCommand = EnumCommand.None;


        /// <summary>
        /// Constructor
        /// </summary>
        /// 
        public TICommandEvent() { }

        /// <summary>
        /// Command requested on the emulator
        /// </summary>
        /// 
        public EnumCommand RequestedCommand
        {
            get
            {
                return fCommand;
            }
            set
            {
                fCommand = value;
            }
        }

        /// <summary>
        /// Data used with the command, like telephone number to dial or Transfer to
        /// </summary>
        /// 
        public string RequestedData
        {
            get
            {
                return fData;
            }
            set
            {
                fData = value;
            }
        }
    }


    /// <summary>
    /// Selectable commands from the comamnd interface 
    /// </summary>
    public enum EnumCommand
    {
        Dial,
        Answer,
        Drop,
        Transfer,
        /// <summary>
        /// None is last, so its value is 4 rather than the default.
        /// </summary>
        None

    }


    interface RegObserver {
        void Notify();
    }
}
