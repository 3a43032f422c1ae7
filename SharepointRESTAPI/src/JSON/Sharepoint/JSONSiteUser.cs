/*
 * Data contracts for reading a site user, or a list of them, from the server's JSON, including a
 * nested object for the user's name identifier. Each type is made from a JSON string by an
 * explicit cast that goes through FromJson. The dotted odata.* keys map to underscore property
 * names because C# identifiers cannot contain dots.
 */
using System.Runtime.Serialization;

namespace SharepointRESTAPI.JSON.Sharepoint
{    
    [DataContract]
    class JSONSiteUser : JSONBase
    {
        public JSONSiteUser() : base() { }
        public static explicit operator JSONSiteUser (string inJson) { return FromJson<JSONSiteUser>(inJson); }

        [DataMember(Name = "odata.type")]
        public string odata_type { get; set; }
        [DataMember(Name = "odata.id")]
        public string odata_id { get; set; }
        [DataMember(Name = "odata.editLink")]
        public string odata_editLink { get; set; }

        [DataMember()]
        public int Id { get; set; }

        [DataMember()]
        public bool IsHiddenInUI { get; set; }

        [DataMember()]
        public string LoginName { get; set; }

        [DataMember()]
        public string Title { get; set; }

        /// <summary>
        /// Raw numeric principal kind as sent by the server; no enum is applied to it.
        /// </summary>
        [DataMember()]
        public int PrincipalType { get; set; }

        [DataMember()]
        public string Email { get; set; }

        [DataMember()]
        public bool IsEmailAuthenticationGuestUser { get; set; }

        [DataMember()]
        public bool IsShareByEmailGuestUser { get; set; }

        [DataMember()]
        public bool IsSiteAdmin { get; set; }

        [DataMember()]
        public UserId UserId { get; set; }

    }

    [DataContract]
    class JSONSiteUserCollection : JSONCollectionBase<JSONSiteUser>
    {
        public JSONSiteUserCollection() : base() { }
        public static explicit operator JSONSiteUserCollection(string inJson) { return FromJson<JSONSiteUserCollection>(inJson); }
    }

    [DataContract]
    class UserId
    {
        public UserId() { }
        [DataMember()]
        public string NameId { get; set; }
        [DataMember()]
        public string NameIdIssuer { get; set; }
    }

}
