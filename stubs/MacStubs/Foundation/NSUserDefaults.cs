// Stands in for Xamarin.Mac Foundation.NSUserDefaults, Foundation (macOS base framework): keeps the values in a JSON file under ~/.config/macstubs/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Foundation
{
    public class NSUserDefaults : NSObject
    {
        static readonly object Lock = new object();
        readonly string _file;
        readonly Dictionary<string, System.Text.Json.Nodes.JsonNode> _values;
        public NSUserDefaults() : this(NSBundle.MainBundle.BundleIdentifier ?? "app", NSUserDefaultsType.SuiteName) { }
        public NSUserDefaults(string name, NSUserDefaultsType type)
        {
            _file = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "macstubs", "defaults", (name ?? "app") + ".json");
            try { _values = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.Nodes.JsonNode>>(File.ReadAllText(_file)); }
            catch (Exception) { }
            _values ??= new Dictionary<string, System.Text.Json.Nodes.JsonNode>();
        }
        public NSUserDefaults(string suiteName) : this(suiteName, NSUserDefaultsType.SuiteName) { }
        public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults();
        public static void ResetStandardUserDefaults() { }
        System.Text.Json.Nodes.JsonNode Get(string key) { lock (Lock) return key != null && _values.TryGetValue(key, out var value) ? value : null; }
        void Set(string key, System.Text.Json.Nodes.JsonNode value) { lock (Lock) { if (value == null) _values.Remove(key); else _values[key] = value; Synchronize(); } }
        public string StringForKey(string defaultName) => Get(defaultName)?.ToString();
        public bool BoolForKey(string defaultName) => Get(defaultName) is System.Text.Json.Nodes.JsonValue v && (v.TryGetValue<bool>(out var b) ? b : v.TryGetValue<double>(out var d) && d != 0);
        public nint IntForKey(string defaultName) => Get(defaultName) is System.Text.Json.Nodes.JsonValue v && v.TryGetValue<double>(out var d) ? (nint)d : 0;
        public double DoubleForKey(string defaultName) => Get(defaultName) is System.Text.Json.Nodes.JsonValue v && v.TryGetValue<double>(out var d) ? d : 0;
        public float FloatForKey(string defaultName) => (float)DoubleForKey(defaultName);
        public string[] StringArrayForKey(string defaultName) => (Get(defaultName) as System.Text.Json.Nodes.JsonArray)?.Select(n => n?.ToString()).ToArray();
        public NSObject this[string key] { get => ValueForKey(new NSString(key)); set => SetValueForKey(value, new NSString(key)); }
        public override NSObject ValueForKey(NSString key) => Get(key) switch { null => null, System.Text.Json.Nodes.JsonValue v when v.TryGetValue<bool>(out var b) => NSNumber.FromBoolean(b), System.Text.Json.Nodes.JsonValue v when v.TryGetValue<double>(out var d) => NSNumber.FromDouble(d), var n => new NSString(n.ToString()) };
        public override void SetValueForKey(NSObject value, NSString key) => Set(key, value switch { null => null, NSNumber n => System.Text.Json.Nodes.JsonValue.Create(n.DoubleValue), var o => System.Text.Json.Nodes.JsonValue.Create(o.ToString()) });
        public void SetString(string value, string defaultName) => Set(defaultName, value == null ? null : System.Text.Json.Nodes.JsonValue.Create(value));
        public void SetBool(bool value, string defaultName) => Set(defaultName, System.Text.Json.Nodes.JsonValue.Create(value));
        public void SetInt(nint value, string defaultName) => Set(defaultName, System.Text.Json.Nodes.JsonValue.Create((long)value));
        public void SetDouble(double value, string defaultName) => Set(defaultName, System.Text.Json.Nodes.JsonValue.Create(value));
        public void SetFloat(float value, string defaultName) => SetDouble(value, defaultName);
        public void RemoveObject(string defaultName) => Set(defaultName, null);
        public NSDictionary ToDictionary() { lock (Lock) return new NSDictionary(_values.Select(p => new KeyValuePair<NSObject, NSObject>(new NSString(p.Key), ValueForKey(new NSString(p.Key))))); }
        public bool Synchronize()
        {
            lock (Lock)
            {
                try
                {
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_file));
                    File.WriteAllText(_file, System.Text.Json.JsonSerializer.Serialize(_values));
                    return true;
                }
                catch (IOException) { return false; }
                catch (UnauthorizedAccessException) { return false; }
            }
        }
    }
}
