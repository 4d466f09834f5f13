// Stand-in for the LanroLia platform framework: JSON serialization of objects.
using Newtonsoft.Json;

namespace LanroLia.Utils.Serialization
{
    public static class JsonSerializationHelper
    {
        /// <summary>
        /// Reads an object of type T from JSON text.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
