using System;

namespace SIPPortTool2.Model
{
    /// <summary>
    /// Runtime service keeps the single DataItem created by GetData.
    /// </summary>
    public class DataService : IDataService
    {
        DataItem _instance;

        public void GetData(Action<DataItem, Exception> callback)
        {
            _instance = new DataItem("Welcome to MVVM Light");
            // Use this to connect to the actual data service

            callback(_instance, null);
        }

        /// <summary>
        /// Return the DataItem model object.
        /// </summary>
        /// <returns></returns>
        public DataItem GetInstance()
        {
            // Returns null until GetData has run once.
            return _instance;
        }
    }
}
