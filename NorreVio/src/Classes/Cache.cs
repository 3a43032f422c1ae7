/*
 * Looks up entity metadata by key in the UI controller's metadata store and asks it to load all
 * attribute metadata on demand. A failing lookup is logged through DebugMsg and that key is
 * skipped, so one bad key does not stop LoadAttributeCache from handling the rest.
 * GetAttributeListFromEntity does the same for one key and returns the loaded attributes, or null
 * on failure.
 */
using NorreVio.Controller;
using Microsoft.Xrm.Sdk.Metadata;
using System;
using System.Linq;

namespace NorreVio.Classes
{
    public class Cache
    {
        /// <summary>
        /// Ladet eine Reihe von Metadata im Cache nach.
        /// </summary>
        public static void LoadAttributeCache(string[] entityKeys)
        {
            EntityMetadata emd;
            //lade attribute Liste vorsorglich in der Cache
            foreach (string entityKey in entityKeys)
            {
                // Reset each round so a failed lookup does not reuse the previous key's metadata.
                emd = null;
                try
                {
                    // Forces a full garbage collection and waits for it, both before and after the
                    // lookup; the returned byte count is discarded.
                    GC.GetTotalMemory(true);
                    emd = UIController.Instance.MetaData[entityKey];
                    GC.GetTotalMemory(true);
                }
                catch (Exception ex)
                {
                    UIController.Instance.DebugMsg("Error loading Entitymetadata: "
                + ex.Message, ex.StackTrace);
                }
                if (emd != default(EntityMetadata))
                {
                    // Only the indexer lookup is inside the try, so an exception from
                    // AttributesOnDemand propagates to the caller.
                    emd.AttributesOnDemand(UIController.Instance.MetaData, EntityFilters.All);
                }
            }
        }
        /// <summary>
        /// Läd die Attribute zu einer spezifischen EntityKey in den Cache.
        /// </summary>
        public static AttributeMetadata[] GetAttributeListFromEntity(string entityKey)
        {
            AttributeMetadata[] attributes = null;
            EntityMetadata emd = null;
            try
            {
                emd = UIController.Instance.MetaData[entityKey];
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsg("Error loading Entitymetadata: " 
                    + ex.Message, ex.StackTrace);
            }

            if (emd != default(EntityMetadata))
            {
                attributes = emd.AttributesOnDemand(UIController.Instance.MetaData,
                    EntityFilters.All);
            }
            // Null when the key lookup threw; callers must check before using the array.
            return attributes;
        }
    }
}
