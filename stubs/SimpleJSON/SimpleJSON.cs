// Stand-in for the SimpleJSON parser (SimpleJSON): real JSON parsing and writing, handed on to Newtonsoft.Json.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(aJSON)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                return new JSONNode(JToken.ReadFrom(reader));
            }
        }
    }

    /// <summary>One value of a parsed JSON text; a missing key or index gives null.</summary>
    public class JSONNode
    {
        private readonly JToken m_token;

        internal JSONNode(JToken token)
        {
            m_token = token;
        }

        public JSONNode this[string aKey]
        {
            get
            {
                JObject branch = m_token as JObject;
                JToken child = branch != null ? branch[aKey] : null;
                return child != null ? new JSONNode(child) : null;
            }
        }

        public JSONNode this[int aIndex]
        {
            get
            {
                JArray array = m_token as JArray;
                return array != null && aIndex >= 0 && aIndex < array.Count ? new JSONNode(array[aIndex]) : null;
            }
        }

        /// <summary>The text of a leaf value; for an object or array, its JSON.</summary>
        public string Value
        {
            get
            {
                JValue leaf = m_token as JValue;
                if (leaf == null)
                {
                    return m_token.ToString(Formatting.None);
                }
                return leaf.Type == JTokenType.Null ? null : System.Convert.ToString(leaf.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The compact JSON text of this value.</summary>
        public override string ToString()
        {
            return m_token.ToString(Formatting.None);
        }
    }
}
