using System;

namespace CTIWPFControls.Model
{
    /// <summary>
    /// Unique reference service on a dynamics entity
    /// </summary>
    public class BaseMetaDataObject
    {
        #region Private members.

        /// <summary>
        /// Entity GUID.
        /// </summary>
        private Guid _EntityGuid;

        /// <summary>
        /// Entity object type code.
        /// </summary>
        private int _EntityObjectTypeCode;

        /// <summary>
        /// Primary Value of the Entity.
        /// </summary>
        private string _PrimaryValue = string.Empty;

        #endregion
        #region Construction and Destruction

        /// <summary>
        /// Create an instance of the BaseMetaDataObject.
        /// </summary>
        public BaseMetaDataObject()
            {
        }

        #endregion
        #region Public Properties
        /// <summary>
        /// Gets or sets the entity GUID.
        /// </summary>
        /// <value>
        /// The entity GUID.
        /// </value>
        public Guid EntityGuid { get => _EntityGuid; set => _EntityGuid = value; }

        /// <summary>
        /// Gets or sets the primary value of the entity.
        /// </summary>
        /// <value>
        /// The primary value.
        /// </value>
        public string PrimaryValue { get => _PrimaryValue; set => _PrimaryValue = value; }

        /// <summary>
        /// Gets or sets the entity object type code.
        /// </summary>
        /// <value>
        /// The entity object type code.
        /// </value>
        public int EntityObjectTypeCode { get => _EntityObjectTypeCode; set => _EntityObjectTypeCode = value; }
        #endregion
    }
}
