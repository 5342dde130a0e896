/*
 * Serializer settings shared by all settings JSON: dates parse as DateTimeOffset so their offsets
 * are kept, null properties are ignored, names are camel-cased and output is indented.
 * DynamicSettings depends on Serialize and Deserialize using these same settings, so its copy
 * round trips keep the same format.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Settings
{
    public static class DynamicSettingsSerializer
    {
        private static readonly JsonSerializerSettings SerializerSettings = new()
        {
            DateParseHandling = DateParseHandling.DateTimeOffset,
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Formatting = Formatting.Indented
        };

        public static T? Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value, SerializerSettings);
        }

        public static string Serialize(object? value)
        {
            return JsonConvert.SerializeObject(value, SerializerSettings);
        }
    }
}
