/*
 * Returns the value stored for a key, or the default of TValue when the key is missing. For
 * example, ApplicationLog reads a missing named debug log as false.
 */
using System.Collections.Generic;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Logging
{
    public static class DictionaryExtensions
    {
        public static TValue? GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            dictionary.TryGetValue(key, out TValue? value);
            return value;
        }
    }
}
