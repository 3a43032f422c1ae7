/*
 * Reads the "value" array of per-field update results from a JSON string and summarises it.
 * ErrorOccured and Errors pick out the items whose HasException is set. ToString lists each item's
 * text, one per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SharepointRESTAPI.JSON.Sharepoint
{
    [DataContract]
    class JSONUpdateListItemResponseCollection : JSONBase
    {
        public JSONUpdateListItemResponseCollection() : base() { }
        public static explicit operator JSONUpdateListItemResponseCollection(string inJson) { return FromJson<JSONUpdateListItemResponseCollection>(inJson); }

        [DataMember(Name = "odata.metadata")]
        public string odata_metadata { get; set; }

        [DataMember(Name = "value")]
        public List<JSONUpdateListItemResponse> Items { get; set; }

        public bool ErrorOccured { get { return Items?.Where(s => s.HasException).FirstOrDefault() != null; } }
        /// <summary>
        /// A null Items list gives an empty list, not null. Each error entry is that item's
        /// ToString text.
        /// </summary>
        public List<string> Errors { get { return Items == null ? new List<string>() : new List<string>(Items.Where(s => s.HasException).Select(t => t.ToString())); } }
        public override string ToString()
        {
            // An empty but non-null list yields an empty string, not this message.
            if (Items == null)
            {
                return "no items in collection";
            }
            else
            {
                string ret = string.Empty;
                foreach (string line in this.Items.Select(i => i.ToString()))
                {
                    ret += line + Environment.NewLine;
                }

                return ret;
            }
        }


        const string successTemplate = @"Field <{0}> ({1}) updated to <{2}>";
        const string errorTemplate   = @"Field <{0}> ({1}) failed for <{2}> : {3}";

    }
}
