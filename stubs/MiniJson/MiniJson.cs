// Stand-in for the MiniJson helper (MiniJson): real JSON decoding, handed on to Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class MiniJson
{
    /// <summary>
    /// Dictionary&lt;string, object&gt; for an object, List&lt;object&gt; for an array, string, long,
    /// double, bool or null for the rest; null when the text is empty or not JSON.
    /// </summary>
    public static object JsonDecode(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }

        try
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                JToken token = JToken.ReadFrom(reader);
                if (reader.Read())
                {
                    return null;
                }
                return ToObject(token);
            }
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static object ToObject(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                foreach (JProperty property in ((JObject)token).Properties())
                {
                    result[property.Name] = ToObject(property.Value);
                }
                return result;
            }
            case JTokenType.Array:
            {
                List<object> result = new List<object>();
                foreach (JToken item in (JArray)token)
                {
                    result.Add(ToObject(item));
                }
                return result;
            }
            default:
                return ((JValue)token).Value;
        }
    }
}
