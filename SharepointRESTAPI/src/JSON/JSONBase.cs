/*
 * Shared data-contract base giving subclasses a generic FromJson shortcut to JSONSerializer.
 */
using System.Runtime.Serialization;

namespace SharepointRESTAPI.JSON
{
    [DataContract]
    public class JSONBase
    {
        protected static T FromJson<T>(string inJson) { return JSONSerializer<T>.FromJson(inJson); }
    }
}
