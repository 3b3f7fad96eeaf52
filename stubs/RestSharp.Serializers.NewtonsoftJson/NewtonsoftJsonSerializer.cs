// Stand-in for the RestSharp.Serializers.NewtonsoftJson package: only 108.0.3 is served, and it
// does not fit RestSharp 112. A Newtonsoft IRestSerializer and the UseNewtonsoftJson extension.
using Newtonsoft.Json;
using System.IO;
using System.Text;

namespace RestSharp.Serializers.NewtonsoftJson
{
    public class JsonNetSerializer : IRestSerializer, ISerializer, IDeserializer
    {
        readonly JsonSerializer _serializer;

        public JsonNetSerializer(JsonSerializerSettings settings)
        {
            _serializer = JsonSerializer.Create(settings ?? new JsonSerializerSettings());
        }

        public ContentType ContentType { get; set; } = ContentType.Json;

        public string Serialize(object obj)
        {
            if (obj == null) return null;
            var sb = new StringBuilder();
            using (var writer = new StringWriter(sb))
                _serializer.Serialize(writer, obj);
            return sb.ToString();
        }

        public string Serialize(Parameter bodyParameter) => Serialize(bodyParameter?.Value);

        public T Deserialize<T>(RestResponse response)
        {
            if (string.IsNullOrEmpty(response?.Content)) return default;
            using (var reader = new StringReader(response.Content))
                return (T)_serializer.Deserialize(reader, typeof(T));
        }

        public ISerializer Serializer => this;
        public IDeserializer Deserializer => this;
        public string[] AcceptedContentTypes => ContentType.JsonAccept;
        public SupportsContentType SupportsContentType => contentType => contentType.Value.EndsWith("json", System.StringComparison.OrdinalIgnoreCase) || contentType.Value.Contains("+json");
        public DataFormat DataFormat => DataFormat.Json;
    }

    public static class ConfigExtensions
    {
        public static SerializerConfig UseNewtonsoftJson(this SerializerConfig config, JsonSerializerSettings settings)
            => config.UseSerializer(() => new JsonNetSerializer(settings));
    }
}
