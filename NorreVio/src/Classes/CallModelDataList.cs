/*
 * Call model list that calls SetDisplayValue on every item handed to OnAdd.
 */
using NorreVio.Models;

namespace NorreVio.Classes
{
    public class CallModelDataList : ListBase<CallModelBase>
    {
        #region Methoden
        public override void OnAdd(CallModelBase value)
        {
            value.SetDisplayValue();
        }
        #endregion
    }
}
