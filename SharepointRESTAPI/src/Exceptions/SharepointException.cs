/*
 * Base exception for SharePoint REST failures that keeps the message and code from an optional
 * JSON error next to the normal exception message and adds them to ToString. Throw logs the
 * exception at ERR level through an optional debugger before throwing it, and each subclass in
 * this folder repeats that pattern.
 */
using System;
using SharepointRESTAPI.Debugging;
using SharepointRESTAPI.JSON.Sharepoint;

namespace SharepointRESTAPI.Exceptions
{
	public class SharepointException : Exception
	{
		/// <summary>
		/// Known error code strings, each a number followed by a SharePoint exception type name.
		/// </summary>
		public const string FILE_NOT_FOUND = "-2130575338, Microsoft.SharePoint.SPException";
		public const string FILE_LOCKED = "-2130575306, Microsoft.SharePoint.SPFileCheckOutException";
		public const string FILE_NOT_CHECKED_OUT = "-2147024738, Microsoft.SharePoint.SPFileCheckOutException";
		public const string OBJECT_NOT_FOUND = "-2146232832, Microsoft.SharePoint.SPException";
		public const string LIST_ALREADY_EXISTS = "-2130575342, Microsoft.SharePoint.SPException";
		private string fieldSharepointMessage;
		private string fieldSharepointCode;

		public SharepointException(string inMessage, JSONError inErr = null, Exception innerException = null) : base(inMessage, innerException)
		{
			// With a null inErr both values stay null; a non-null inErr needs odata_error and its
			// message set, because only inErr itself is null-checked.
			SetSharepointMessage(inErr?.odata_error.message.value);
			SetSharepointCode(inErr?.odata_error.code);
		}

		public string SharepointMessage => this.fieldSharepointMessage;

		private void SetSharepointMessage(string message)
		{
			this.fieldSharepointMessage = message;
		}

		public string SharepointCode => this.fieldSharepointCode;

		private void SetSharepointCode(string code)
		{
			this.fieldSharepointCode = code;
		}

		public override string ToString()
		{
			// A null code or message adds an empty line.
			return base.ToString() + Environment.NewLine + SharepointCode + Environment.NewLine + SharepointMessage;
		}

		public static void Throw(string inMessage, JSONError inErr = null, SPDebug debugger = null, Exception innerException = null)
		{
			SharepointException e = new SharepointException(inMessage, inErr, innerException);
			debugger.Filter(SPDebug.eMsg.ERR)?.Error(nameof(Throw), e);
			throw e;
		}
	}
}
