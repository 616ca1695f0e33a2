// Stand-in for the Firebase Realtime Database (Firebase.Database): no server; one in-memory JSON tree shared by every reference, so a read of a path returns what was last written there.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        private static readonly object s_lock = new object();
        private static FirebaseDatabase s_defaultInstance;

        private FirebaseDatabase()
        {
        }

        public static FirebaseDatabase DefaultInstance
        {
            get
            {
                lock (s_lock)
                {
                    if (s_defaultInstance == null)
                    {
                        s_defaultInstance = new FirebaseDatabase();
                    }
                    return s_defaultInstance;
                }
            }
        }

        public DatabaseReference RootReference
        {
            get { return new DatabaseReference(new string[0]); }
        }
    }

    public sealed class DatabaseReference
    {
        private readonly string[] m_path;

        internal DatabaseReference(string[] path)
        {
            m_path = path;
        }

        /// <summary>A reference below this one; the path may hold several keys split by '/'.</summary>
        public DatabaseReference Child(string pathString)
        {
            if (pathString == null)
            {
                throw new ArgumentNullException("pathString");
            }

            List<string> path = new List<string>(m_path);
            foreach (string key in pathString.Split('/'))
            {
                if (key.Length == 0)
                {
                    continue;
                }
                DatabaseTree.CheckKey(key);
                path.Add(key);
            }
            return new DatabaseReference(path.ToArray());
        }

        public FirebaseTask<DataSnapshot> GetValueAsync()
        {
            JToken value = DatabaseTree.Get(m_path);
            string key = m_path.Length > 0 ? m_path[m_path.Length - 1] : null;
            return FirebaseTask<DataSnapshot>.Done(new DataSnapshot(key, value));
        }

        /// <summary>Replaces the data at this path with the JSON given; "null" removes it.</summary>
        public FirebaseTask SetRawJsonValueAsync(string jsonValue)
        {
            JToken value;
            try
            {
                value = DatabaseTree.Parse(jsonValue);
            }
            catch (Exception e)
            {
                return FirebaseTask.Failed(e);
            }

            DatabaseTree.Set(m_path, value);
            return FirebaseTask.Done();
        }
    }

    public sealed class DataSnapshot
    {
        // A copy of the data at the time of the read; null when there is none.
        private readonly JToken m_value;

        internal DataSnapshot(string key, JToken value)
        {
            Key = key;
            m_value = value;
        }

        public string Key { get; private set; }

        /// <summary>string, long, double or bool for a leaf, a Dictionary for a branch, null for no data.</summary>
        public object Value
        {
            // A branch always comes back as a Dictionary in this stub, even when its keys are 0 to
            // n-1; the real SDK can give a List<object> for such array-like data.
            get { return ToObject(m_value); }
        }

        /// <summary>The children in the database's order: integer keys by value first, then the rest by key.</summary>
        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                List<DataSnapshot> children = new List<DataSnapshot>();
                JObject branch = m_value as JObject;
                if (branch != null)
                {
                    List<JProperty> properties = new List<JProperty>(branch.Properties());
                    properties.Sort((a, b) => DatabaseTree.CompareKeys(a.Name, b.Name));
                    foreach (JProperty property in properties)
                    {
                        children.Add(new DataSnapshot(property.Name, property.Value));
                    }
                }
                return children;
            }
        }

        /// <summary>The data as JSON; a branch whose keys are 0 to n-1 comes back as an array, as it was written.</summary>
        public string GetRawJsonValue()
        {
            return m_value == null ? null : ToJson(m_value).ToString(Formatting.None);
        }

        private static JToken ToJson(JToken token)
        {
            JObject branch = token as JObject;
            if (branch == null)
            {
                return token;
            }

            bool isArray = true;
            int index = 0;
            foreach (JProperty property in branch.Properties())
            {
                isArray &= property.Name == (index++).ToString();
            }
            if (isArray)
            {
                JArray array = new JArray();
                foreach (JProperty property in branch.Properties())
                {
                    array.Add(ToJson(property.Value));
                }
                return array;
            }

            JObject result = new JObject();
            foreach (JProperty property in branch.Properties())
            {
                result[property.Name] = ToJson(property.Value);
            }
            return result;
        }

        private static object ToObject(JToken token)
        {
            if (token == null)
            {
                return null;
            }

            JObject branch = token as JObject;
            if (branch != null)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                foreach (JProperty property in branch.Properties())
                {
                    result[property.Name] = ToObject(property.Value);
                }
                return result;
            }

            return ((JValue)token).Value;
        }
    }

    /// <summary>The one tree that every reference reads and writes.</summary>
    internal static class DatabaseTree
    {
        private static readonly object s_lock = new object();
        private static JObject s_root = new JObject();

        internal static JToken Parse(string json)
        {
            if (json == null)
            {
                return null;
            }

            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                JToken token = JToken.ReadFrom(reader);
                if (reader.Read())
                {
                    throw new JsonReaderException("Unexpected text after the JSON value.");
                }
                return Normalize(token);
            }
        }

        internal static void CheckKey(string key)
        {
            // Only these six characters are refused here; the real database also refuses keys that
            // hold ASCII control characters 0 to 31 or 127, and keys longer than 768 bytes.
            if (key.IndexOfAny(new[] { '.', '#', '$', '[', ']', '/' }) >= 0)
            {
                throw new ArgumentException("Invalid database key '" + key + "': it may not hold '.', '#', '$', '[', ']' or '/'.");
            }
        }

        internal static JToken Get(string[] path)
        {
            lock (s_lock)
            {
                JToken node = s_root;
                foreach (string key in path)
                {
                    JObject branch = node as JObject;
                    node = branch != null ? branch[key] : null;
                    if (node == null)
                    {
                        return null;
                    }
                }
                return node.HasValues || node is JValue ? node.DeepClone() : null;
            }
        }

        internal static void Set(string[] path, JToken value)
        {
            lock (s_lock)
            {
                if (path.Length == 0)
                {
                    // In this stub, a leaf written at the root leaves an empty tree, while the
                    // real database stores that single value at its root.
                    s_root = value as JObject ?? new JObject();
                    Prune(s_root);
                    return;
                }

                // Walk down, making branches; a leaf on the way is replaced by a branch.
                JObject branch = s_root;
                for (int i = 0; i < path.Length - 1; i++)
                {
                    JObject next = branch[path[i]] as JObject;
                    if (next == null)
                    {
                        next = new JObject();
                        branch[path[i]] = next;
                    }
                    branch = next;
                }

                string last = path[path.Length - 1];
                if (value == null)
                {
                    branch.Remove(last);
                }
                else
                {
                    branch[last] = value;
                }

                Prune(s_root);
            }
        }

        /// <summary>Integer keys first, by value, then the other keys in ordinal order.</summary>
        internal static int CompareKeys(string a, string b)
        {
            int ia, ib;
            bool aIsInt = int.TryParse(a, out ia);
            bool bIsInt = int.TryParse(b, out ib);
            if (aIsInt && bIsInt)
            {
                return ia.CompareTo(ib);
            }
            if (aIsInt != bIsInt)
            {
                return aIsInt ? -1 : 1;
            }
            return string.CompareOrdinal(a, b);
        }

        // The database holds no arrays (they become branches keyed by index) and no nulls.
        private static JToken Normalize(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Array:
                {
                    JObject branch = new JObject();
                    int index = 0;
                    foreach (JToken item in (JArray)token)
                    {
                        JToken value = Normalize(item);
                        if (value != null)
                        {
                            branch[index.ToString()] = value;
                        }
                        index++;
                    }
                    return branch;
                }
                case JTokenType.Object:
                {
                    JObject branch = new JObject();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        CheckKey(property.Name);
                        JToken value = Normalize(property.Value);
                        if (value != null)
                        {
                            branch[property.Name] = value;
                        }
                    }
                    return branch;
                }
                default:
                    return token.DeepClone();
            }
        }

        // The database keeps no empty branches.
        private static void Prune(JObject branch)
        {
            List<string> empty = new List<string>();
            foreach (JProperty property in branch.Properties())
            {
                JObject child = property.Value as JObject;
                if (child != null)
                {
                    Prune(child);
                    if (!child.HasValues)
                    {
                        empty.Add(property.Name);
                    }
                }
            }
            foreach (string key in empty)
            {
                branch.Remove(key);
            }
        }
    }
}
