// Stand-in for Unity.Services.CloudSave.Models.Item (Unity Gaming Services, Cloud Save), written for
// this project: one saved key, its JSON value, write lock and times.
using System;
using Newtonsoft.Json.Linq;
using Unity.Services.CloudSave.Internal.Http;

namespace Unity.Services.CloudSave.Models
{
    public class Item
    {
        public string Key { get; }
        public IDeserializable Value { get; }
        public string WriteLock { get; }
        public DateTime? Modified { get; }
        public DateTime? Created { get; }

        internal Item(string key, JToken value, string writeLock, DateTime? modified, DateTime? created)
        {
            Key = key;
            Value = new JsonValue(value);
            WriteLock = writeLock;
            Modified = modified;
            Created = created;
        }

        private sealed class JsonValue : IDeserializable
        {
            private readonly JToken m_Token;

            public JsonValue(JToken token) { m_Token = token ?? JValue.CreateNull(); }

            public T GetAs<T>() { return m_Token.ToObject<T>(); }

            public string GetAsString()
            {
                return m_Token.Type == JTokenType.String ? (string)m_Token : m_Token.ToString(Newtonsoft.Json.Formatting.None);
            }
        }
    }
}
