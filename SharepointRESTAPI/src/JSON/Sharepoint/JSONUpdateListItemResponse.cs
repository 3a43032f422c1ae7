/*
 * Contract for one field's outcome after a list-item update: the item and field, the value sent,
 * and whether it failed and with what message. A JSON string is cast into it through FromJson.
 */
using System.Runtime.Serialization;

namespace SharepointRESTAPI.JSON.Sharepoint
{
    [DataContract]
    class JSONUpdateListItemResponse : JSONBase
    {
        public JSONUpdateListItemResponse() : base() { }
        public static explicit operator JSONUpdateListItemResponse(string inJson) { return FromJson<JSONUpdateListItemResponse>(inJson); }

        [DataMember()]
        public string ErrorMessage { get; set; }
        [DataMember()]
        public string FieldName { get; set; }
        [DataMember()]
        public string FieldValue { get; set; }
        [DataMember()]
        public bool HasException { get; set; }
        [DataMember()]
        public int ItemId { get; set; }
    }
}
