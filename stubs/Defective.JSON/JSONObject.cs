// Stand-in for the Unity add-on JSONObject (Defective.JSON): parse a JSON object and read its top-level fields as strings.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Defective.JSON
{
    public class JSONObject
    {
        private readonly JToken token;

        private JSONObject(JToken token)
        {
            this.token = token;
        }

        public static JSONObject Create(string json)
        {
            return new JSONObject(JToken.Parse(json));
        }

        /// <summary>
        /// The object's fields with a plain value (string, number, bool) as strings; nested objects,
        /// arrays and nulls are left out.
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            var result = new Dictionary<string, string>();
            if (token is JObject obj)
            {
                foreach (var property in obj.Properties())
                {
                    if (property.Value is JValue value && value.Type != JTokenType.Null)
                    {
                        result[property.Name] = value.Type == JTokenType.Boolean ? value.ToString().ToLowerInvariant() : value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
            return result;
        }
    }
}
