/*
 * Contract for site usage figures, filled from JSON through the explicit string cast. Counts and
 * sizes arrive as strings and are kept as text; only the storage percentage is read as a Double.
 */
using System;
using System.Runtime.Serialization;

namespace SharepointRESTAPI.JSON.Sharepoint
{
    [DataContract]
    class JSONUsageInfo : JSONBase
    {
        public JSONUsageInfo() : base() { }
        public static explicit operator JSONUsageInfo (string inJson) { return FromJson<JSONUsageInfo>(inJson); }

        [DataMember(Name = "odata.metadata")]
        public string odata_metadata { get; set; }

        [DataMember()]
        public string Bandwidth { get; set; }
        [DataMember()]
        public string DiscussionStorage { get; set; }
        [DataMember()]
        public string Hits { get; set; }
        [DataMember()]
        public string Storage { get; set; }
        [DataMember()]
        public Double StoragePercentageUsed { get; set; }
        [DataMember()]
        public string Visits { get; set; }

    }
}
