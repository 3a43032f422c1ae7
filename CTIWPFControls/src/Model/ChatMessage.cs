namespace CTIWPFControls.Model
{
    /// <summary>
    /// A chat message with its sender.
    /// </summary>
    public class ChatMessage
    {
        #region Private Members

        /// <summary>
        /// Mesage.
        /// </summary>
        private string _Message;

        /// <summary>
        /// Sender.
        /// </summary>
        private string _Sender = string.Empty;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Create an instance of the ChatMessage.
        /// </summary>
        public ChatMessage()
        {
                }

        /// <summary>
        /// Create an instance of the ChatMessage.
        /// </summary>
        /// <param name="s">Sender</param>
        /// <param name="m">Message</param>
        public ChatMessage(string s, string m)
            {
            // The parameterless constructor leaves Sender empty and Message null. This one stores
            // whatever is passed, including null.
            this._Sender = s;
            this._Message = m;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the sender.
        /// </summary>
        /// <value>
        /// The sender.
        /// </value>
        public string Sender
        {
            // Sender and Message are read-only, so a message cannot change once it is created.
            get { return _Sender; }
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message
        {
            get { return _Message; }
        }
        #endregion
    }
}
