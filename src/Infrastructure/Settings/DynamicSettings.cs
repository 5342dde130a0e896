/*
 * Holds settings as a nested ExpandoObject tree addressed by dot-separated paths such as "a.b.c".
 * Update, RemoveNullValues and Merge leave the instance unchanged: each copies the tree through a
 * JSON round trip, changes the copy and returns a new instance built from its serialized form, so
 * stored values carry the types the deserializer produces. Reads walk the path through nested
 * dictionaries. Typed reads pass the raw value and the error callback to
 * DynamicSettingsValueConvert.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Collections;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Settings
{
    public class DynamicSettings
    {
        private readonly Action<string> _logError;
        private readonly ExpandoObject _settings;

        public DynamicSettings(Action<string> logError)
        {
            _logError = logError;
            _settings = new ExpandoObject();
        }

        public DynamicSettings(string jsonContent, Action<string> logError)
        {
            _logError = logError;
            // Content that deserializes to null, such as the JSON literal null, gives an empty
            // settings tree.
            _settings = DynamicSettingsSerializer.Deserialize<ExpandoObject>(jsonContent) ?? new ExpandoObject();
        }

        public DynamicSettings Update(string path, object? value)
        {
            // The copy is the one that gets edited, so this instance's tree is never touched.
            var updatedSettings = new DynamicSettings(DynamicSettingsSerializer.Serialize(_settings), _logError);
            string[] tokens = path.Split('.');
            IDictionary<string, object?> settings = updatedSettings._settings;

            for (int i = 0; i < tokens.Length; ++i)
            {
                string token = tokens[i];

                if (i == tokens.Length - 1)
                {
                    // Null removes the key; the serializer keeps null entries of an ExpandoObject.
                    if (value == null)
                        settings.Remove(token);
                    else
                        settings[token] = value;
                    break;
                }

                // A missing intermediate key, or one holding a non-object value, is replaced by an
                // empty object. For example, setting "a.b" when "a" is 5 discards the 5.
                if (!settings.ContainsKey(token) || settings[token] is not ExpandoObject)
                    settings[token] = new ExpandoObject();

                settings = (IDictionary<string, object?>)settings[token]!;
            }

            // A second round trip stores the new value as the JSON holds it, e.g. an int as a
            // long.
            return new DynamicSettings(DynamicSettingsSerializer.Serialize(updatedSettings._settings), _logError);
        }

        public DynamicSettings RemoveNullValues()
        {
            var updatedSettings = new DynamicSettings(DynamicSettingsSerializer.Serialize(_settings), _logError);
            RemoveNullValues(updatedSettings._settings);
            return new DynamicSettings(DynamicSettingsSerializer.Serialize(updatedSettings._settings), _logError);
        }

        private void RemoveNullValues(IDictionary<string, object?> settings)
        {
            // ToArray takes a snapshot of the entries, so keys can be removed while looping.
            foreach (var setting in settings.ToArray())
            {
                if (setting.Value == null)
                {
                    settings.Remove(setting.Key);
                    continue;
                }

                if (setting.Value is not IDictionary<string, object?> childSettings)
                    continue;

                RemoveNullValues(childSettings);

                // Children that are empty after cleaning are removed as well, so {"a":{"b":null}}
                // and {"a":{}} both become {}.
                if (!childSettings.Any())
                    settings.Remove(setting.Key);
            }
        }

        public DynamicSettings Merge(string mergeWithJsonContent)
        {
            var settings = JObject.Parse(DynamicSettingsSerializer.Serialize(_settings));
            var mergeWithSettings = JObject.Parse(mergeWithJsonContent);

            // Objects merge recursively, and values from mergeWithJsonContent overwrite matching
            // ones. With Replace, an incoming array replaces the existing array whole instead of
            // being combined with it.
            settings.Merge(mergeWithSettings, new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Replace
            });

            return new DynamicSettings(DynamicSettingsSerializer.Serialize(settings), _logError);
        }

        public object? Get(string path)
        {
            // A missing path and a stored null both return null. Use Contains or TryGet to tell
            // them apart.
            return TryGet(path, out object? result) ? result : null;
        }

        public object?[] GetArray(string path)
        {
            return DynamicSettingsValueConvert.ToArray(Get(path));
        }

        public T? Get<T>(string path)
        {
            return DynamicSettingsValueConvert.To<T>(Get(path), _logError);
        }

        public T?[] GetArray<T>(string path)
        {
            return DynamicSettingsValueConvert.ToArray<T>(Get(path), _logError);
        }

        public bool Contains(string path)
        {
            return TryGet(path, out object? _);
        }

        /// <summary>
        /// Returns true only when every token resolves. A null or non-object value partway along
        /// the path gives false. The last token gives true even if its value is null. For example,
        /// with {"a":null}, "a" gives true and "a.b" gives false.
        /// </summary>
        public bool TryGet(string path, out object? value)
        {
            value = null;

            string[] tokens = path.Split('.');
            IDictionary<string, object?> settings = _settings;

            for (int i = 0; i < tokens.Length; i++)
            {
                string token = tokens[i];
                if (!settings.ContainsKey(token))
                    return false;

                object? tokenValue = settings[token];

                if (tokenValue == null || i == tokens.Length - 1)
                {
                    value = tokenValue;
                    return i == tokens.Length - 1;
                }

                if (tokenValue is not IDictionary<string, object?> childSettings)
                    return false;

                settings = childSettings;
            }

            return false;
        }

        public string Serialize()
        {
            return DynamicSettingsSerializer.Serialize(_settings);
        }
    }

}
