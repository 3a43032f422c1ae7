/*
 * Exception for a file-lock error that carries the file name and the locking user as serializable
 * data members.
 */
using ALVORIA.CrmDataProvider.Exceptions;
using System;
using System.Runtime.Serialization;

namespace SharepointRESTAPI.Exceptions
{

	public class SPJSONFileLockedException : JSONMsgException
	{

		private string fieldFileName;
		private string fieldUser;
		public SPJSONFileLockedException(string message)
			: base(message)
		{
			// The named groups split a message like 'File a.txt is locked by user1' into file
			// 'a.txt' and user 'user1'; both constructors set this same pattern.
			_pattern = "File (?<file>.*) is locked by (?<user>.*)";
		}

		public SPJSONFileLockedException(string message, Exception innerException)
			: base(message, innerException)
		{
			_pattern = "File (?<file>.*) is locked by (?<user>.*)";
		}

		[DataMember]
		public string FileName
		{
			get => this.fieldFileName;
			set => this.fieldFileName = value;
		}

		[DataMember]
		public string User
		{
			get => this.fieldUser;
			set => this.fieldUser = value;
		}
	}
}
