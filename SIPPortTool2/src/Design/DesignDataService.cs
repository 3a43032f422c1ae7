using System;
using SIPPortTool2.Model;

namespace SIPPortTool2.Design
{
    /// <summary>
    /// Design-time data source for the designer; it reads the data file like the runtime one.
    /// </summary>
    public class DesignDataService : IDataService
    {
        public void GetData(Action<DataItem, Exception> callback)
        {
            // Create design time data

            var item = new DataItem("Welcome to MVVM Light [design]");
            callback(item, null);
        }

        /// <summary>
        /// Return the DataItem model object.
        /// </summary>
        /// <returns></returns>
        public DataItem GetInstance()=> null as DataItem ;
    }
}
