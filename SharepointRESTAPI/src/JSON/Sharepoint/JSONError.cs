using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SharepointRESTAPI.JSON.Sharepoint
{
    /// <summary>
    /// The service's error reply: {"odata.error":{"code":"...","message":{"lang":"..","value":"..."}}}.
    /// </summary>
    [DataContract]
    public class JSONError : JSONBase
    {
        [DataMember(Name = "odata.error")]
        public JSONOdataError odata_error { get; set; }

        /// <summary>
        /// Text that holds no odata error (e.g. the message of a failed connection) becomes an
        /// UnspecificError around it.
        /// </summary>
        public static explicit operator JSONError(string inJson)
        {
            JSONError tError = null;
            try { tError = FromJson<JSONError>(inJson); }
            catch (JsonException) { }
            return tError?.odata_error != null ? tError : new UnspecificError(inJson);
        }
    }

    [DataContract]
    public class JSONOdataError
    {
        [DataMember]
        public string code { get; set; }
        [DataMember]
        public JSONMessage message { get; set; }
    }

    [DataContract]
    public class JSONMessage
    {
        [DataMember]
        public string lang { get; set; }
        [DataMember]
        public string value { get; set; }
    }
}
