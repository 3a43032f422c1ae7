/*
 * Supplies the view model with its single DataItem, through a callback or directly.
 */
using System;

namespace SIPPortTool2.Model
{
    public interface IDataService
    {
        void GetData(Action<DataItem, Exception> callback);
        DataItem GetInstance();
    }
}
