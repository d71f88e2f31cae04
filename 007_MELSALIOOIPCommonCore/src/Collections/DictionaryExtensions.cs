/*
 * Reads a typed value from a string-keyed object dictionary.
 */
using System;
using System.Collections.Generic;

namespace MELSALIO.OIP.Common.Core.Collections
{
    public static class DictionaryExtensions
    {
        public static T GetValue<T>(this IDictionary<string, object> dictionary, string key)
        {
            if (dictionary.TryGetValue(key, out object value))
            {
                // Convert.ChangeType converts rather than only casting, so a stored int 5 read as
                // string gives "5"; a missing key throws ArgumentException.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            throw new ArgumentException($"Invalid key {key}");
        }
    }
}
