/*
 * Holds a list field's metadata (internal name, title, type name) and a collection of such fields.
 * Each type is built from JSON text by an explicit cast that calls FromJson.
 */
using System.Runtime.Serialization;

namespace SharepointRESTAPI.JSON.Sharepoint
{
    [DataContract]
    public class JSONField : JSONBase
    {
        public static explicit operator JSONField(string inJson) { return FromJson<JSONField>(inJson); }

        [DataMember]
        public string InternalName { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string TypeAsString { get; set; }
    }

    [DataContract]
    public class JSONFieldsCollection : JSONCollectionBase<JSONField>
    {
        public static explicit operator JSONFieldsCollection(string inJson) { return FromJson<JSONFieldsCollection>(inJson); }
    }
}
