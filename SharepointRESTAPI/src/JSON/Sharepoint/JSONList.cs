/*
 * Data contracts for what the service returns about lists: one list, a collection of lists, the
 * list item behind a file or folder, and role definitions with their collection. Each type with an
 * explicit operator builds itself from a JSON string through FromJson. The two role definition
 * types have no access modifier, so they are internal to the assembly.
 */
using System.Runtime.Serialization;

namespace SharepointRESTAPI.JSON.Sharepoint
{
    [DataContract]
    public class JSONList : JSONBase
    {
        public static explicit operator JSONList(string inJson) { return FromJson<JSONList>(inJson); }

        /// <summary>
        /// Id is kept as text here, although ListEndpoint's column map types the Id column as Guid.
        /// </summary>
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string EntityTypeName { get; set; }
        /// <summary>
        /// 101 for a document library.
        /// </summary>
        [DataMember]
        public int BaseTemplate { get; set; }
        [DataMember]
        public bool Hidden { get; set; }
        [DataMember]
        public bool EnableVersioning { get; set; }
        [DataMember]
        public bool ForceCheckout { get; set; }
        [DataMember]
        public int ItemCount { get; set; }
    }

    [DataContract]
    public class JSONListCollection : JSONCollectionBase<JSONList>
    {
        public static explicit operator JSONListCollection(string inJson) { return FromJson<JSONListCollection>(inJson); }
    }

    /// <summary>
    /// The list item behind a file or folder.
    /// </summary>
    [DataContract]
    public class JSONListItemAllFields : JSONBase
    {
        public static explicit operator JSONListItemAllFields(string inJson) { return FromJson<JSONListItemAllFields>(inJson); }

        /// <summary>
        /// The JSON key "odata.etag" is not a valid C# identifier, so the DataMember Name maps it
        /// onto this property.
        /// </summary>
        [DataMember(Name = "odata.etag")]
        public string odata_etag { get; set; }
        [DataMember]
        public int Id { get; set; }
    }

    /// <summary>
    /// This class has no cast from a JSON string of its own; only its collection class has one.
    /// </summary>
    [DataContract]
    class JSONRoleDefinition : JSONBase
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    class JSONRoleDefinitionCollection : JSONCollectionBase<JSONRoleDefinition>
    {
        public static explicit operator JSONRoleDefinitionCollection(string inJson) { return FromJson<JSONRoleDefinitionCollection>(inJson); }
    }
}
