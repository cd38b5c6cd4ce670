using System;
using System.Collections.Generic;
// [nullguard] Auto inserted

namespace Amazon.CloudDrive.Helpers
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Treats a missing key as a count of zero, so the first call stores 1. The addition is
        /// unchecked by default and wraps at long.MaxValue.
        /// </summary>
        public static void IncrementKey<K>(this IDictionary<K, long> dict, K key){
            if (dict == null) throw new ArgumentNullException("dict", "[NullGuard] dict is null.");
            if (key == null) throw new ArgumentNullException(nameof(key), "[NullGuard] key is null.");
            if (dict.TryGetValue(key, out var val)){
                dict[key] = val + 1;
            }
            else{
                dict[key] = 1;
            }
        }

        /// <summary>
        /// Attempt to retrieve a value from a dictionary given a key. Unlike TryGetValue this
        /// allows for a default to be specified.
        /// </summary>
        /// <typeparam name="K">   Type of the key.                                 </typeparam>
        /// <typeparam name="V">   Type of the values.                              </typeparam>
        /// <param name="dictionary">  The dictionary.                              </param>
        /// <param name="key">     The key.                                         </param>
        /// <param name="value">   The output value.                                </param>
        /// <param name="defaultValue">  The default value to use if the key is not present.</param>
        /// <returns>
        /// True if <paramref name="key"/> was found in the dictionary, false otherwise.
        /// </returns>
        public static bool TryGetValue<K, V>(this IDictionary<K, V> dictionary, K key, out V value, V defaultValue)
        {
            // Callers here can't use the default to mean "no value": a null default throws at
            // once, and a null stored value throws even when the key is found.
            if (dictionary == null) throw new ArgumentNullException(nameof(dictionary), "[NullGuard] dictionary is null.");
            if (key == null) throw new ArgumentNullException(nameof(key), "[NullGuard] key is null.");
            if (defaultValue == null) throw new ArgumentNullException(nameof(defaultValue), "[NullGuard] defaultValue is null.");

            if (dictionary.TryGetValue(key, out value))
            {
                if (value == null) throw new InvalidOperationException("[NullGuard] Out parameter 'value' is null.");
                return true;
            }

            // On a miss the default becomes the out value and false is returned, so callers can
            // use value in both cases.
            value = defaultValue;
            if (value == null) throw new InvalidOperationException("[NullGuard] Out parameter 'value' is null.");
            return false;
        }
    }
}
