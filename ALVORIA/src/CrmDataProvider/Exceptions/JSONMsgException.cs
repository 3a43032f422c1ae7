using System;

namespace ALVORIA.CrmDataProvider.Exceptions
{
    /// <summary>
    /// An error reported in a JSON answer, with a code; derived errors read their details from the
    /// message with _pattern (a regular expression with named groups).
    /// </summary>
    public class JSONMsgException : Exception
    {
        protected string _pattern;

        public JSONMsgException(string message) : base(message) { }

        public JSONMsgException(string message, Exception innerException) : base(message, innerException) { }

        public int ErrorCode { get; set; }
    }
}
