/*
 * Carries an integer ErrorCode alongside the message; ExceptionHandling matches this code to
 * choose the dialog shown to the user.
 */
using System;

namespace NorreVio.Classes
{
    public class CustomException : Exception
    {
        public CustomException(int errorCode, string message) : base(message)
        {
            this.ErrorCode = errorCode;

        }

        public CustomException(int errorCode, string message, Exception innerException) : base(message, innerException)
        {
            this.ErrorCode = errorCode;
        }

        public int ErrorCode { get; set; }
    }
}
