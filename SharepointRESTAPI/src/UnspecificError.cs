/*
 * Wraps a locally produced message in the server's OData error shape, with a fixed code and
 * language tag, so it can go wherever a JSONError is expected.
 */
namespace SharepointRESTAPI
{
    namespace JSON.Sharepoint
    {
        public class UnspecificError : JSONError
        {
            public UnspecificError(string inMessage)
            {
                this.odata_error = new JSONOdataError();
                this.odata_error.code = "entitlement/error";
                this.odata_error.message = new JSONMessage();
                this.odata_error.message.lang = "ru";
                this.odata_error.message.value = inMessage;
            }
        }
    }
}
