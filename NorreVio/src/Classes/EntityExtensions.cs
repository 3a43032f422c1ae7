using Microsoft.Xrm.Sdk;

namespace NorreVio.Classes
{
    internal static class EntityExtensions
    {
        /// <summary>Sets an attribute as the indexer does (Entity.SetAttributeValue is protected in the SDK).</summary>
        public static void SetAttributeValue(this Entity entity, string attributeLogicalName, object value)
        {
            entity[attributeLogicalName] = value;
        }
    }
}
