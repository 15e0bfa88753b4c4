// Stand-in for BestHTTP's bundled LitJson (BestHTTP.JSON.LitJson): JsonData and JsonMapper as the app uses them,
// handing the work to the LitJson package. A JSON null reads as a null JsonData, as in LitJson.
using System;
using System.Collections;
using System.Linq;
using Lit = global::LitJson;

namespace BestHTTP.JSON.LitJson
{
    public sealed class JsonData : IEnumerable
    {
        readonly Lit.JsonData m_Data;
        JsonData(Lit.JsonData data) { m_Data = data; }
        internal static JsonData Wrap(Lit.JsonData data) => data == null ? null : new JsonData(data);

        public int Count => m_Data.Count;
        public bool IsArray => m_Data.IsArray;
        public JsonData this[int index] => Wrap(m_Data[index]);
        public string ToJson() => m_Data.ToJson();
        public override string ToString() => m_Data.ToString();
        /// <summary>The elements of an array, each wrapped; a JSON null is null.</summary>
        public IEnumerator GetEnumerator() => ((IList)m_Data).Cast<Lit.JsonData>().Select(Wrap).GetEnumerator();

        // A number converts whichever way LitJson stored it (int, long or double); anything else must be of the asked type.
        static Lit.JsonData Of(JsonData d, string type) =>
            d?.m_Data ?? throw new InvalidCastException("A JSON null can't be cast to " + type);
        public static explicit operator int(JsonData d)
        {
            var x = Of(d, "int");
            if (x.IsLong) return checked((int)(long)x);
            if (x.IsDouble) return checked((int)(double)x);
            return (int)x;
        }
        public static explicit operator long(JsonData d)
        {
            var x = Of(d, "long");
            if (x.IsInt) return (int)x;
            if (x.IsDouble) return checked((long)(double)x);
            return (long)x;
        }
        public static explicit operator double(JsonData d)
        {
            var x = Of(d, "double");
            if (x.IsInt) return (int)x;
            if (x.IsLong) return (long)x;
            return (double)x;
        }
        public static explicit operator bool(JsonData d) => (bool)Of(d, "bool");
        public static explicit operator string(JsonData d) => d == null ? null : (string)d.m_Data;
    }

    public static class JsonMapper
    {
        public static string ToJson(object obj) => Lit.JsonMapper.ToJson(obj);
        public static JsonData ToObject(string json) => JsonData.Wrap(Lit.JsonMapper.ToObject(json));
    }
}

namespace BestHTTP { public static class ImportedNamespace { } }
namespace BestHTTP.JSON { public static class ImportedNamespace { } }
namespace BestHTTP.WebSocket { public static class ImportedNamespace { } }
