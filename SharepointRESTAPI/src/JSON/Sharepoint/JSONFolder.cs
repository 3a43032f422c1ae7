/*
 * Data contracts for a folder and for a folder collection as the service returns them in JSON.
 * Each class is built from a JSON string by an explicit cast, which passes the text to FromJson of
 * its base class.
 */
using System.Runtime.Serialization;

namespace SharepointRESTAPI.JSON.Sharepoint
{
    [DataContract]
    public class JSONFolder : JSONBase
    {
        public static explicit operator JSONFolder(string inJson) { return FromJson<JSONFolder>(inJson); }

        [DataMember]
        public bool Exists { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string ServerRelativeUrl { get; set; }
        [DataMember]
        public int ItemCount { get; set; }
    }

    [DataContract]
    public class JSONFolderCollection : JSONCollectionBase<JSONFolder>
    {
        public static explicit operator JSONFolderCollection(string inJson) { return FromJson<JSONFolderCollection>(inJson); }
    }
}
