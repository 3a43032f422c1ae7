namespace CTIWPFControls.Model
{
    /// <summary>
    /// Class that represents key value pair of type string. Used for property bag of LogoffReason.
    /// </summary>
    public class CrmAttributeValue
    {
        #region Private Members

        /// <summary>
        /// Private variable mapped to the public property Key. Should not be accessed out of the
        /// containing class.
        /// </summary>
        private string _Key;

        /// <summary>
        /// Private variable mapped to the public property Value. Should not be accessed out of the
        /// containing class.
        /// </summary>
        private string _Value;

        /// <summary>
        /// Private variable mapped to the public property Display Name. Should not be accessed out of the
        /// containing class.
        /// </summary>
        private string _KeyDisplayName;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public string Key { get => _Key; set => _Key = value; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get => _Value; set => _Value = value; }

        /// <summary>
        /// Gets or sets the key display name.
        /// </summary>
        /// <value>
        /// The key display name.
        /// </value>
        public string KeyDisplayName { get => _KeyDisplayName; set => _KeyDisplayName = value; }
        #endregion
    }
}
