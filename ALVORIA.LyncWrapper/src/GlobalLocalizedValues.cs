namespace ALVORIA.LyncWrapper
{
	/// <summary>
	/// The messages the plug-in shows the user.
	/// </summary>
	internal static class GlobalLocalizedValues
	{
		internal const string AutodialFailure = "The call could not be ended.";
		internal const string LyncClientActionFailed = "The Lync client could not carry out the action.";
		internal const string LyncClientCannotStartNewChat = "The Lync client cannot start a conversation with ";
		internal const string LyncClientException = "The link with the Lync client failed.";
		internal const string LyncClientNotFound = "The Lync client was not found.";
		internal const string LyncClientNotInitializable = "The Lync client cannot be initialized.";
		internal const string LyncClientNotSignedIn = "The Lync client is not signed in.";
		internal const string LyncClientShutdown = "The Lync client is shutting down.";
		internal const string LyncClientSignedIn = "The Lync client is signed in.";
		internal const string NoUriData = "No URI data";
		internal const string NotImplemented = "Not implemented.";
		internal const string NumberInvalidOrContactNotOnList = "The number is invalid or the contact is not on the list: ";
		internal const string TransferCallFailed = "The call could not be transferred.";
		internal const string UnknownLyncError = "Unknown Lync error.";
	}

	/// <summary>
	/// The fixed texts the plug-in reads addresses with.
	/// </summary>
	internal static class MagicStrings
	{
		/// <summary>
		/// Marks a Lync (SIP) address, as opposed to a phone number.
		/// </summary>
		internal const string SIPSymbol = "@";
		internal const string Semicolon = ";";
		/// <summary>
		/// Part of the address of a caller whose identity is withheld.
		/// </summary>
		internal const string NotFound = "anonymous";
		internal const string NonDigitCharRegex = "[^0-9]";
	}
}
