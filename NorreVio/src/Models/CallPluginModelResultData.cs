/*
 * Pairs a CRM search result with its call plugin data; the constructor stores both in public
 * fields, which otherwise start out null.
 */
namespace NorreVio.Models
{
    using ALVORIA.CrmDataProvider.Helper;

    public class CallPluginModelResultData
    {
        public CRMSearchDialogWrapper.SearchResult result = null;
        public CallModelPluginData callModelPluginData = null;

        public CallPluginModelResultData(CRMSearchDialogWrapper.SearchResult res, CallModelPluginData c)
        {
            this.result = res;
            this.callModelPluginData = c;
        }
    }
}
