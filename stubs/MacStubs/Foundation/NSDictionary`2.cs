// Stands in for Xamarin.Mac Foundation.NSDictionary`2, Foundation (macOS base framework).
using System;
using System.Linq;

namespace Foundation
{
    public class NSDictionary<TKey, TValue> : NSDictionary where TKey : NSObject where TValue : NSObject
    {
        public NSDictionary() { }
        public NSDictionary(TKey key, TValue value) : base(key, value) { }
        public TValue this[TKey key] { get => (TValue)base[key]; set => base[key] = value; }
        /// <summary>
        /// Objects past the key count are ignored here; Xamarin.Mac throws when the two arrays
        /// differ in length.
        /// </summary>
        public static new NSDictionary<TKey, TValue> FromObjectsAndKeys(object[] objects, object[] keys) { var d = new NSDictionary<TKey, TValue>(); for (var i = 0; i < keys.Length; i++) d.Items[FromObject(keys[i])] = FromObject(objects[i]); return d; }
        public static NSDictionary<TKey, TValue> FromObjectsAndKeys(TValue[] objects, TKey[] keys) { var d = new NSDictionary<TKey, TValue>(); for (var i = 0; i < keys.Length; i++) d.Items[keys[i]] = objects[i]; return d; }
        public bool TryGetValue(TKey key, out TValue value) { var found = Items.TryGetValue(key, out var v); value = v as TValue; return found && value != null; }
        public new TKey[] Keys => Items.Keys.OfType<TKey>().ToArray();
        public new TValue[] Values => Items.Values.OfType<TValue>().ToArray();
    }
}
