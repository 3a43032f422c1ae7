/*
 * Groups an entity type name with a list of identifier strings; the constructor keeps the caller's
 * list reference, so later changes to it show through.
 */
using System.Collections.Generic;

namespace NorreVio.Models
{
    public class RelatedCrmRecords
    {
        public RelatedCrmRecords(string entityname, List<string> guids)
        {
            EntityTypeName = entityname;
            EntityGuids = guids;
        }
        private string bkt;
        public string EntityTypeName { get => bkt; set => bkt = value; }
        private List<string> bku;
        public List<string> EntityGuids { get => bku; set => bku = value; }
    }
}
