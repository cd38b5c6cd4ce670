/*
 * Keeps application settings in a JSON file, held in memory as a JObject with a per-name cache of
 * converted values in front of it. Get reads the cache first, then the JSON, and caches what it
 * converts. Set changes the JSON and writes the whole file through Flush, which empties the cache.
 * Load reads the file, tracks its MD5 hash to report whether it changed, and runs lazily on first
 * use of SettingsJson. One static lock guards the JSON object and the file across all instances.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace Amazon.CloudDrive.Database.Settings;

public class SettingsDatabase : ISettingsDatabase
{
    /// <summary>
    /// Static, so every instance shares one lock. Monitor locks are reentrant, which lets Set hold
    /// the lock while SettingsJson and Flush take it again.
    /// </summary>
    private static readonly object SettingsWriteLock = new();
    private readonly string _settingsPath;

    private JObject _settings;
    /// <summary>
    /// Holds converted values keyed by exact name. Every Flush and every successful Load clears it,
    /// so stale conversions are not served.
    /// </summary>
    private readonly ConcurrentDictionary<string, object> _values;

    public SettingsDatabase(string path)
    {
        if (path == null)
        {
            throw new ArgumentNullException(nameof(path), "[NullGuard] path is null.");
        }
        _settingsPath = path;
        _values = new ConcurrentDictionary<string, object>();
    }

    public string SettingsHash { get; private set; }

    public string SettingsPath => _settingsPath;

    private JObject SettingsJson
    {
        get
        {
            if (_settings == null)
            {
                lock (SettingsWriteLock)
                {
                    // Checked again under the lock so that only one thread loads the file.
                    if (_settings == null)
                    {
                        // A failed load is retried on the next access; until then an empty object is returned.
                        // A file that reads but does not parse starts from an empty object in Load.
                        if (!Load(out _) && _settings == null)
                        {
                            return new JObject();
                        }
                    }
                }
            }

            return _settings;
        }
    }

    [CanBeNull]
    public T Get<T>(string name,
        [CanBeNull]
        T defaultValue = default)
    {
        if (name == null)
        {
            throw new ArgumentNullException(nameof(name), "[NullGuard] name is null.");
        }
        var success = false;
        object value = defaultValue;
        try
        {
            // The cache is checked with the exact name, while the JSON lookup below ignores case.
            if (!_values.TryGetValue(name, out value))
            {
                JToken jToken;
                lock (SettingsWriteLock)
                {
                    success = SettingsJson.TryGetValue(name, StringComparison.InvariantCultureIgnoreCase, out jToken);
                }

                if (success)
                {
                    // The converted object is cached as the requested type. A later Get of the
                    // same name with another type fails the cast below, is logged, and returns the
                    // default. For example, after Get<int> caches 5, Get<long> of that name
                    // returns its default until the next Flush or Load.
                    value = jToken.ToObject<T>();
                    _values.TryAdd(name, value);
                }
                else
                {
                    // Missing names are not cached, so each later Get searches the JSON again.
                    value = defaultValue;
                }
            }

            return (T)value;
        }
        catch (Exception ex)
        {
            // Conversion and cast failures are logged and answered with the default instead of
            // being thrown.
            App.Logger.Error(ex, "Failed to deserialize {0} into an object of {1}", name, typeof(T).Name);
            return defaultValue;
        }
    }

    [CanBeNull]
    public bool Set<T>(string name, [CanBeNull] T value)
    {
        if (name == null)
        {
            throw new ArgumentNullException(nameof(name), "[NullGuard] name is null.");
        }
        bool result;
        lock (SettingsWriteLock)
        {
            // A null value is stored as an explicit JSON null; the name is not removed.
            SettingsJson[name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            // Every Set rewrites the whole file, under the lock: a watcher's Load between the change
            // and the write would put the old file back in memory and the write would lose the change.
            result = Flush();
        }

        if (!result)
        {
            App.Logger.Error("Failed to write '{0}' setting.", name);
        }

        return result;
    }

    public bool Flush(JObject? settings = null)
    {
        // With no argument the in-memory settings are written. An explicit object is written to
        // the file without replacing the in-memory settings.
        if (settings == null)
        {
            settings = SettingsJson;
            // While the file could not be read, nothing is written, so stored settings are kept.
            if (!ReferenceEquals(settings, _settings))
            {
                return false;
            }
        }
        // Cleared before the write, so even a failed write sends later Gets back to the JSON.
        _values.Clear();
        try
        {
            lock (SettingsWriteLock)
            {
                // FileMode.Create truncates an existing file, and FileShare.None keeps other
                // readers out while it is rewritten.
                using var stream = new FileStream(_settingsPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                using var textWriter = new StreamWriter(stream, Encoding.UTF8);
                using var jsonTextWriter = new JsonTextWriter(textWriter);
                jsonTextWriter.Formatting = Formatting.Indented;
                settings.WriteTo(jsonTextWriter);
            }
        }
        catch (Exception ex)
        {
            App.Logger.Error(ex, "Failed to write settings.");
            return false;
        }

        return true;
    }

    public bool Load(out bool changed)
    {
        changed = false;

        try
        {
            // A missing file is replaced by an empty one and counts as a change. The result of
            // that Flush is not checked, and SettingsHash is left as it was.
            if (!File.Exists(_settingsPath))
            {
                _settings = new JObject();
                Flush();
                changed = true;
                return true;
            }

            lock (SettingsWriteLock)
            {
                using var stream = new FileStream(_settingsPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                // The hash covers the bytes read through this stream.
                using var hashStream = new HashStream(stream, hashRead: true);
                using var textReader = new StreamReader(hashStream, Encoding.UTF8);
                using var jsonTextReader = new JsonTextReader(textReader);
                _settings = JObject.Load(jsonTextReader);
                // Comparing hex digests reports a change only when the bytes differ. The first
                // load always reports one, since SettingsHash starts null.
                if (SettingsHash != hashStream.Md5Hash.ToHexString())
                {
                    changed = true;
                    SettingsHash = hashStream.Md5Hash.ToHexString();
                }
            }

            _values.Clear();
        }
        catch (Exception ex)
        {
            App.Logger.Error(ex, "Failed to open settings file.");
            // JObject.Load throws before assigning, so a parse error keeps the last good settings
            // and starts empty only if none were loaded. Other failures leave _settings as it was.
            if (ex is JsonReaderException)
            {
                _settings ??= new JObject();
            }
            return false;
        }

        return true;
    }
}
