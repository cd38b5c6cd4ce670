// Stands in for Xamarin.Mac Security.SecKeyChain, Security (macOS keychain): a keychain file under ~/.local/share/macstubs/ (mode 600), one JSON entry per kind, service and account.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Foundation;

namespace Security
{
    public static class SecKeyChain
    {
        static readonly object Lock = new object();
        static string File2 => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "macstubs", "keychain.json");
        static Dictionary<string, string> Load() { try { return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(File2)) ?? new Dictionary<string, string>(); } catch (Exception) { return new Dictionary<string, string>(); } }
        static void Save(Dictionary<string, string> items)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(File2));
            File.WriteAllText(File2, System.Text.Json.JsonSerializer.Serialize(items));
            if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(File2, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
        static string Key(SecRecord r) => $"{r.Kind}/{r.Service}/{r.Account}";
        public static SecStatusCode Add(SecRecord record)
        {
            lock (Lock)
            {
                var items = Load();
                if (items.ContainsKey(Key(record))) return SecStatusCode.DuplicateItem;
                items[Key(record)] = Convert.ToBase64String(record.ValueData?.ToArray() ?? new byte[0]);
                Save(items);
                return SecStatusCode.Success;
            }
        }
        public static SecStatusCode Remove(SecRecord record) { lock (Lock) { var items = Load(); if (!items.Remove(Key(record))) return SecStatusCode.ItemNotFound; Save(items); return SecStatusCode.Success; } }
        public static SecStatusCode Update(SecRecord query, SecRecord attributesToUpdate) { lock (Lock) { var items = Load(); if (!items.ContainsKey(Key(query))) return SecStatusCode.ItemNotFound; items[Key(query)] = Convert.ToBase64String(attributesToUpdate.ValueData?.ToArray() ?? new byte[0]); Save(items); return SecStatusCode.Success; } }
        public static NSData QueryAsData(SecRecord query) => QueryAsData(query, out _);
        public static NSData QueryAsData(SecRecord query, out SecStatusCode result) { lock (Lock) { var found = Load().TryGetValue(Key(query), out var v); result = found ? SecStatusCode.Success : SecStatusCode.ItemNotFound; return found ? NSData.FromArray(Convert.FromBase64String(v)) : null; } }
        public static SecRecord QueryAsRecord(SecRecord query, out SecStatusCode result) { var data = QueryAsData(query, out result); return data == null ? null : new SecRecord(query.Kind) { Service = query.Service, Account = query.Account, ValueData = data }; }

    }
}
