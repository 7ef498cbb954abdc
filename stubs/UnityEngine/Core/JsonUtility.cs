// Stand-in for UnityEngine.JsonUtility, on Newtonsoft.Json with Unity's field rules.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }

    /// <summary>
    /// JSON of public and [SerializeField] fields (no properties, [NonSerialized] skipped); engine
    /// object references are not written.
    /// </summary>
    public static class JsonUtility
    {
        internal static JsonSerializer Serializer(bool pretty = false)
        {
            var settings = new JsonSerializerSettings
            {
                ContractResolver = UnityContractResolver.Instance,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                Formatting = pretty ? Formatting.Indented : Formatting.None,
                FloatParseHandling = FloatParseHandling.Double
            };
            settings.Converters.Add(new ObjectReferenceConverter());
            return JsonSerializer.Create(settings);
        }

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var writer = new System.IO.StringWriter();
            Serializer(prettyPrint).Serialize(writer, obj);
            return writer.ToString();
        }

        public static T FromJson<T>(string json)
        {
            return (T) FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            object obj = Serialization.CreateInstance(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }

            // Strings stay as written (Newtonsoft would turn a date-like one into a DateTime and
            // give it back in another form); numbers with a point are doubles.
            var reader = new JsonTextReader(new System.IO.StringReader(json))
            {
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Double
            };
            Populate(JObject.Load(reader), objectToOverwrite, Serializer());
        }

        /// <summary>
        /// Sets each serialized field named in the JSON object; the others keep their values.
        /// </summary>
        internal static void Populate(JObject json, object target, JsonSerializer serializer)
        {
            foreach (var field in Serialization.SerializedFields(target.GetType()))
            {
                JToken token;
                if (json.TryGetValue(field.Name, out token))
                {
                    field.SetValue(target, token.Type == JTokenType.Null ? null : token.ToObject(field.FieldType, serializer));
                }
            }

            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }
    }

    /// <summary>
    /// Reads a reference to an engine object in data: {"$ref": "path"} names another asset,
    /// {"$child": "path"} a part of the prefab being read, and a plain string names a blank
    /// placeholder (art) or, for a plain Object field, a named object such as a script reference.
    /// JsonUtility writes no references.
    /// </summary>
    internal sealed class ObjectReferenceConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Object).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            return AssetReader.ResolveReference(token, objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteNull();
        }
    }
}
