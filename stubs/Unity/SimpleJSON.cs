// Stand-in for the SimpleJSON plug-in (Bunny83), handed on to Newtonsoft.Json's JToken.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            try
            {
                var r = new JsonTextReader(new StringReader(aJSON)) { DateParseHandling = DateParseHandling.None };
                return JSONNode.Envolver(JToken.ReadFrom(r));
            }
            catch (JsonException)
            {
                // SimpleJSON no falla con texto que no es JSON: lo deja como string.
                return new JSONValue(new JValue(aJSON));
            }
        }
    }

    public abstract class JSONNode
    {
        internal JToken tok;

        internal static JSONNode Envolver(JToken t)
        {
            if (t is JObject o) return new JSONObject(o);
            if (t is JArray a) return new JSONArray(a);
            if (t == null || t.Type == JTokenType.Null) return new JSONNull();
            return new JSONValue((JValue)t);
        }

        public virtual JSONNode this[string aKey] { get => null; set { } }
        public virtual string Value { get => ""; set { } }
        public virtual bool IsNull => false;
        public virtual double AsDouble => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0.0;
        public virtual int AsInt => (int)AsDouble;
        public virtual float AsFloat => (float)AsDouble;
        public virtual bool AsBool => bool.TryParse(Value, out var v) ? v : !string.IsNullOrEmpty(Value);
        // SimpleJSONDotNetTypes: con cultura invariante, como AsDouble.
        public virtual decimal AsDecimal => decimal.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0m;
        public virtual short AsShort => short.TryParse(Value, out var v) ? v : (short)0;
        public virtual JSONArray AsArray => this as JSONArray;

        static bool Nulo(object o) => o == null || o is JSONNull || o is JSONLazy;
        public static bool operator ==(JSONNode a, object b) => ReferenceEquals(a, b) || (Nulo(a) && Nulo(b)) || (!Nulo(a) && a.Equals(b));
        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => obj is JSONNode n && tok != null && ReferenceEquals(tok, n.tok);
        public override int GetHashCode() => tok == null ? 0 : tok.GetHashCode();

        public static implicit operator string(JSONNode d) => d == null ? null : d.Value;
        public static implicit operator int(JSONNode d) => d == null ? 0 : d.AsInt;
    }

    public class JSONObject : JSONNode
    {
        internal JSONObject(JObject o) { tok = o; }

        /// <summary>
        /// Only the getter is overridden, so assigning obj[key] falls through to JSONNode's empty
        /// setter and is ignored in this stub, whereas SimpleJSON's JSONObject stores the node
        /// under that key.
        /// </summary>
        public override JSONNode this[string aKey]
        {
            get
            {
                var t = ((JObject)tok)[aKey];
                return t == null ? new JSONLazy() : Envolver(t);
            }
        }
    }

    public class JSONArray : JSONNode
    {
        public JSONArray() : this(new JArray()) { }
        internal JSONArray(JArray a) { tok = a; }

        // A diferencia del original, `foreach (var n in arreglo)` entrega JSONNode.
        public IEnumerator<JSONNode> GetEnumerator() => ((JArray)tok).Select(Envolver).GetEnumerator();
    }

    public class JSONNull : JSONNode
    {
        internal JSONNull() { tok = JValue.CreateNull(); }
        public override string Value => "null";
        public override bool IsNull => true;
        public override bool AsBool => false;
    }

    // Nodo de una clave ausente (JSONLazyCreator del original): vale null y su AsArray es un arreglo vacío.
    internal class JSONLazy : JSONNode
    {
        public override JSONNode this[string aKey] => new JSONLazy();
        /// <summary>
        /// SimpleJSON's lazy node attaches the array it creates to its parent under the missing
        /// key; this one returns a detached empty array.
        /// </summary>
        public override JSONArray AsArray => new JSONArray();
    }

    internal class JSONValue : JSONNode
    {
        internal JSONValue(JValue v) { tok = v; }

        public override string Value
        {
            get
            {
                var v = (JValue)tok;
                return v.Type == JTokenType.String ? (string)v.Value : System.Convert.ToString(v.Value, CultureInfo.InvariantCulture);
            }
        }
    }
}
