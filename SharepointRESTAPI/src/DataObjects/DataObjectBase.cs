/*
 * Abstract base for data objects that hold a data handler, the JSON they were built from and a
 * parent object, while subclasses supply the id, schema name and display name.
 */
using SharepointRESTAPI.JSON;

namespace SharepointRESTAPI.DataObjects
{
    public abstract class DataObjectBase
    {
        private DataObjectBase _Parent;
        protected SharepointBase _dataHandler;
        internal JSONBase _Json;

        /// <summary>
        /// Internal, so only code in this assembly can build these objects; the parent is set
        /// through the public property, which does no null check.
        /// </summary>
        internal DataObjectBase(SharepointBase dataHandler, JSONBase jsonBase, DataObjectBase parent)
        {
            Parent = parent;
            _dataHandler = dataHandler;
            _Json = jsonBase;
        }

        public DataObjectBase Parent
        {
            get
            {
                return _Parent;
            }
            set
            {
                _Parent = value;
            }
        }

        public abstract string Id { get; }

        public abstract string SchemaName { get; }

        public abstract string DisplayName { get; }
    }
}
