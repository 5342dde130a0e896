/*
 * Serializer settings for log entries: null properties are left out and property names are
 * camel-cased. The instance is created lazily on first access and reused afterwards.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Logging
{
    public static class JsonSettings
    {
        private static JsonSerializerSettings? _default;
        public static JsonSerializerSettings Default => _default ??= new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
    }
}
