// Stands in for Xamarin.Mac Foundation.NSDictionary, Foundation (macOS base framework): a Dictionary; FromFile reads .strings and XML plist files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Foundation
{
    public class NSDictionary : NSObject, IDictionary<NSObject, NSObject>, IDictionary
    {
        protected readonly Dictionary<NSObject, NSObject> Items = new Dictionary<NSObject, NSObject>();
        public NSDictionary() { }
        public NSDictionary(NSObject key, NSObject value) { Items[key] = value; }
        public NSDictionary(object key, object value) { Items[FromObject(key)] = FromObject(value); }
        internal NSDictionary(IEnumerable<KeyValuePair<NSObject, NSObject>> items) { foreach (var item in items) Items[item.Key] = item.Value; }
        public static NSDictionary FromFile(string path) => File.Exists(path) ? new NSDictionary(PropertyListReader.Read(path)) : null;
        public static NSDictionary FromObjectAndKey(NSObject obj, NSObject key) => new NSDictionary(key, obj);
        public static NSDictionary FromObjectsAndKeys(object[] objects, object[] keys) { var d = new NSDictionary(); for (var i = 0; i < keys.Length; i++) d.Items[FromObject(keys[i])] = FromObject(objects[i]); return d; }
        public static NSDictionary FromObjectsAndKeys(NSObject[] objects, NSObject[] keys) => FromObjectsAndKeys((object[])objects, (object[])keys);
        public virtual NSObject this[NSObject key] { get => key != null && Items.TryGetValue(key, out var value) ? value : null; set => Items[key] = value; }
        public NSObject this[NSString key] { get => this[(NSObject)key]; set => this[(NSObject)key] = value; }
        public NSObject this[string key] { get => this[(NSObject)new NSString(key)]; set => this[(NSObject)new NSString(key)] = value; }
        public NSObject ObjectForKey(NSObject key) => this[key];
        public override NSObject ValueForKey(NSString key) => this[key];
        public bool ContainsKey(NSObject key) => key != null && Items.ContainsKey(key);
        public bool TryGetValue(NSObject key, out NSObject value) => Items.TryGetValue(key, out value);
        public NSObject[] Keys => Items.Keys.ToArray();
        public NSObject[] Values => Items.Values.ToArray();
        ICollection<NSObject> IDictionary<NSObject, NSObject>.Keys => Items.Keys;
        ICollection<NSObject> IDictionary<NSObject, NSObject>.Values => Items.Values;
        public nuint Count => (nuint)Items.Count;
        int ICollection<KeyValuePair<NSObject, NSObject>>.Count => Items.Count;
        public bool IsReadOnly => false;
        public void Add(NSObject key, NSObject value) => Items.Add(key, value);
        public bool Remove(NSObject key) => Items.Remove(key);
        public void Add(KeyValuePair<NSObject, NSObject> item) => Items.Add(item.Key, item.Value);
        public void Clear() => Items.Clear();
        public bool Contains(KeyValuePair<NSObject, NSObject> item) => ((ICollection<KeyValuePair<NSObject, NSObject>>)Items).Contains(item);
        public void CopyTo(KeyValuePair<NSObject, NSObject>[] array, int arrayIndex) => ((ICollection<KeyValuePair<NSObject, NSObject>>)Items).CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<NSObject, NSObject> item) => Items.Remove(item.Key);
        public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
        public override string ToString() => "{" + string.Join("; ", Items.Select(i => $"{i.Key} = {i.Value}")) + "}";
        public NSDictionary(NSDictionary other) : this((IEnumerable<KeyValuePair<NSObject, NSObject>>)other ?? new KeyValuePair<NSObject, NSObject>[0]) { }
        bool IDictionary.IsFixedSize => false;
        bool IDictionary.IsReadOnly => false;
        ICollection IDictionary.Keys => Items.Keys;
        ICollection IDictionary.Values => Items.Values;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => Items;
        object IDictionary.this[object key] { get => key is NSObject k ? this[k] : null; set => Items[FromObject(key)] = FromObject(value); }
        void IDictionary.Add(object key, object value) => Items.Add(FromObject(key), FromObject(value));
        bool IDictionary.Contains(object key) => key is NSObject k && Items.ContainsKey(k);
        IDictionaryEnumerator IDictionary.GetEnumerator() => ((IDictionary)Items).GetEnumerator();
        void IDictionary.Remove(object key) { if (key is NSObject k) Items.Remove(k); }
        void ICollection.CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
        int ICollection.Count => Items.Count;
    }
}
