using System;
using System.Runtime.Serialization;

namespace SharepointRESTAPI.JSON.Sharepoint
{
    [DataContract]
    public class JSONFile : JSONBase
    {
        public enum eCheckOutType { Online, Offline, None }

        public static explicit operator JSONFile(string inJson) { return FromJson<JSONFile>(inJson); }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string ServerRelativeUrl { get; set; }
        [DataMember]
        public long Length { get; set; }
        [DataMember]
        public string ETag { get; set; }
        /// <summary>
        /// None (2) when the file is not checked out.
        /// </summary>
        [DataMember]
        public eCheckOutType CheckOutType { get; set; }
        [DataMember]
        public DateTime TimeLastModified { get; set; }
    }

    [DataContract]
    public class JSONFileCollection : JSONCollectionBase<JSONFile>
    {
        public static explicit operator JSONFileCollection(string inJson) { return FromJson<JSONFileCollection>(inJson); }
    }

    /// <summary>
    /// Reply of a file's LockedByUser: the user holding the lock, or {"odata.null":true} when
    /// nobody does.
    /// </summary>
    [DataContract]
    class JSONLockingUser : JSONBase
    {
        public static explicit operator JSONLockingUser(string inJson) { return FromJson<JSONLockingUser>(inJson); }

        [DataMember]
        public string LoginName { get; set; }
        [DataMember]
        public string Email { get; set; }

        public JSONLockingUser Details { get { return this; } }
        public string LockedByUser { get { return LoginName; } }
    }

    /// <summary>
    /// Reply of an action without result (check out, check in, role changes).
    /// </summary>
    [DataContract]
    class JSONActionResponse : JSONBase
    {
        public static explicit operator JSONActionResponse(string inJson) { return FromJson<JSONActionResponse>(inJson); }

        [DataMember(Name = "odata.null")]
        public bool odata_null { get; set; }
    }
}
