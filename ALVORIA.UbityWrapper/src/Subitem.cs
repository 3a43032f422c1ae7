/*
 * Shapes for Json.NET to read a calls listing: the root maps each key to a Subitem carrying caller
 * and callee numbers and names, an answered flag that stays null when absent, and a numeric ts
 * timestamp.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ALVORIA.CrmDataProvider.PerfectCoding;

namespace ALVORIA.UbityWrapper
{
    [JsonObject()]
    public class Subitem
    {
        [JsonProperty("answered")]
        public bool? answered { get; set; }

        [JsonProperty("from_callerid_name")]
        public string from_callerid_name { get; set; }

        [JsonProperty("from_callerid_num")]
        public string from_callerid_num { get; set; }

        [JsonProperty("to_callerid_num")]
        public string to_callerid_num { get; set; }

        [JsonProperty("to_callerid_name")]
        public string to_callerid_name { get; set; }

        [JsonProperty("ts")]
        public double ts { get; set; }
    }
    public class JsonRootObject
    {
        [JsonProperty("calls")]
        public Dictionary<string, Subitem> calls { get; set; }
    }
}
