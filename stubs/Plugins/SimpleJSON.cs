// Stand-in for the SimpleJSON plug-in: JSON.Parse and the JSONNode/JSONArray reads the game makes.
// Parsing is done by Newtonsoft.Json. A missing key or index gives an empty node (Value "", AsInt 0).
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        // Text that is empty or not JSON gives an empty node.
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
                return new JSONNode(null);
            try
            {
                using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                    return JSONNode.Wrap(JToken.ReadFrom(reader));
            }
            catch (JsonException)
            {
                return new JSONNode(null);
            }
        }
    }

    public class JSONNode
    {
        protected readonly JToken token;

        internal JSONNode(JToken token) { this.token = token; }

        internal static JSONNode Wrap(JToken t) => t is JArray ? new JSONArray(t) : new JSONNode(t);

        public JSONNode this[int index]
        {
            get
            {
                if (token is JArray a && index >= 0 && index < a.Count)
                    return Wrap(a[index]);
                return new JSONNode(null);
            }
        }

        public JSONNode this[string key]
        {
            get
            {
                if (token is JObject o && key != null && o.TryGetValue(key, out JToken v))
                    return Wrap(v);
                return new JSONNode(null);
            }
        }

        // The text of a string, number or boolean; "" for anything else.
        public string Value
        {
            get
            {
                if (!(token is JValue v) || v.Value == null)
                    return "";
                if (v.Value is string s)
                    return s;
                if (v.Value is bool b)
                    return b ? "true" : "false";
                return System.Convert.ToString(v.Value, CultureInfo.InvariantCulture);
            }
        }

        public int AsInt
        {
            get
            {
                double d;
                if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return (int)d;
                return 0;
            }
        }

        // Not an array: an empty array.
        public JSONArray AsArray => this as JSONArray ?? new JSONArray(new JArray());

        // JSON text of the node (a string node is quoted); "" for a missing node.
        public override string ToString() => token == null ? "" : token.ToString(Formatting.None);
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JToken token) : base(token) { }

        public int Count => ((JArray)token).Count;
    }
}
