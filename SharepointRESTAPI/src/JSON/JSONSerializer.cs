using Newtonsoft.Json;

namespace SharepointRESTAPI.JSON
{
    /// <summary>
    /// Reads the service's JSON replies into the DataContract types (their DataMember names are
    /// the JSON keys).
    /// </summary>
    public static class JSONSerializer<T>
    {
        public static T FromJson(string inJson)
        {
            return JsonConvert.DeserializeObject<T>(inJson);
        }
    }

    public static class JSONExtensions
    {
        public static T Deserialize<T>(this string inJson)
        {
            return JSONSerializer<T>.FromJson(inJson);
        }
    }
}
