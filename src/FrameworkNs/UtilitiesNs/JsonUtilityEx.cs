using Newtonsoft.Json;

namespace FrameworkNs.UtilitiesNs
{
    /// <summary>
    /// Deep copies and in-place loading through JSON.
    /// </summary>
    public static class JsonUtilityEx
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        /// <summary>
        /// A deep copy made by writing the object to JSON and reading it back.
        /// </summary>
        public static T Clone<T>(T obj)
        {
            if (obj == null)
            {
                return default;
            }
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj, settings), settings);
        }

        /// <summary>
        /// Overwrites the fields of target with the values in json.
        /// </summary>
        public static void ApplyData<T>(string json, T target)
        {
            JsonConvert.PopulateObject(json, target, settings);
        }

        /// <summary>
        /// Overwrites the fields of target with those of source, keeping target's identity.
        /// </summary>
        public static void ApplyData<T>(T target, T source) where T : class
        {
            if (target == null || source == null)
            {
                return;
            }
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(source, settings), target, settings);
        }
    }
}
