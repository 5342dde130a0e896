using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Settings
{
    /// <summary>
    /// Converts a value as DynamicSettings holds it (long, double, bool, string, DateTimeOffset,
    /// ExpandoObject or List&lt;object&gt;) to the type the caller asks for.
    /// </summary>
    public static class DynamicSettingsValueConvert
    {
        /// <summary>
        /// Null gives default; a value that does not convert is reported through logError and
        /// gives default as well.
        /// </summary>
        public static T? To<T>(object? value, Action<string> logError)
        {
            if (value == null)
                return default;

            if (value is T typedValue)
                return typedValue;

            try
            {
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

                // Objects and arrays are read through JSON, so they can become any class or
                // collection of the same shape.
                if (value is ExpandoObject || value is List<object>)
                    return JToken.FromObject(value).ToObject<T>();

                return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                logError?.Invoke($"Setting value '{value}' of type {value.GetType().Name} can't be converted to {typeof(T).Name}: {ex.Message}");
                return default;
            }
        }

        /// <summary>
        /// Null gives an empty array and a single value an array of one.
        /// </summary>
        public static object?[] ToArray(object? value)
        {
            if (value == null)
                return Array.Empty<object?>();

            if (value is List<object> list)
                return list.ToArray();

            return new[] { value };
        }

        public static T?[] ToArray<T>(object? value, Action<string> logError)
        {
            return ToArray(value).Select(item => To<T>(item, logError)).ToArray();
        }
    }
}
