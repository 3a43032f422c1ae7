using System;
using System.Runtime.Serialization;

namespace SharepointRESTAPI.JSON.Sharepoint
{
    /// <summary>
    /// Reply of _api/contextinfo: the form digest for write calls and the web's address.
    /// </summary>
    [DataContract]
    public class JSONContextInfo : JSONBase
    {
        public static explicit operator JSONContextInfo(string inJson) { return FromJson<JSONContextInfo>(inJson); }

        [DataMember]
        public int FormDigestTimeoutSeconds { get; set; }
        [DataMember]
        public string FormDigestValue { get; set; }
        [DataMember]
        public string SiteFullUrl { get; set; }
        [DataMember]
        public string WebFullUrl { get; set; }

        /// <summary>
        /// Set when the reply arrives; the digest ages out from here.
        /// </summary>
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// The web's REST root below WebFullUrl.
        /// </summary>
        public string sitereferenceurl { get { return "_api/web"; } }
    }
}
