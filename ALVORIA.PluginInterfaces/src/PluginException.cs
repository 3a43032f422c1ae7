/*
 * Exception type that carries an integer ErrorCode next to the usual message and inner exception;
 * the constructors that take a code store it exactly as given.
 */
using System;
using System.Runtime.CompilerServices;

namespace ALVORIA.PluginInterfaces.Interfaces
{
    public class PluginException : Exception
    {
        private int _errorCode;

        /// <summary>
        /// Leaves ErrorCode at the field default 0, whereas the message-only constructor sets it to
        /// -1.
        /// </summary>
        public PluginException()
        {
        }

        public PluginException(string message)
        : base(message)
        {
            this.ErrorCode = -1;
        }

        public PluginException(int errorCode, string message)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public PluginException(int errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            this.ErrorCode = errorCode;
        }

        public int ErrorCode
        {
            get
            {
                return this._errorCode;
            }
            set
            {
                this._errorCode = value;
            }
        }
    }
}
