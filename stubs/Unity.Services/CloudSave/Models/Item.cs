// Stand-in for Unity.Services.CloudSave.Models.Item (Unity Gaming Services, Cloud Save), written for
// this project: one saved key's JSON value.
using Newtonsoft.Json.Linq;
using Unity.Services.CloudSave.Internal.Http;

namespace Unity.Services.CloudSave.Models
{
    public class Item
    {
        public IDeserializable Value { get; }

        internal Item(JToken value)
        {
            Value = new JsonValue(value);
        }

        private sealed class JsonValue : IDeserializable
        {
            private readonly JToken m_Token;

            public JsonValue(JToken token) { m_Token = token ?? JValue.CreateNull(); }

            public string GetAsString()
            {
                return m_Token.Type == JTokenType.String ? (string)m_Token : m_Token.ToString(Newtonsoft.Json.Formatting.None);
            }
        }
    }
}
