// Stands in for Xamarin.Mac Foundation.NSBundle, Foundation (macOS base framework): the app's folder, reached as NAME.app (its CFBundleName); resources and Localizable.strings come from the Resources folder beside the app's assembly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Foundation
{
    public class NSBundle : NSObject
    {
        readonly Dictionary<string, NSDictionary> _tables = new Dictionary<string, NSDictionary>();
        NSBundle(string path) { BundlePath = path; }
        public static NSBundle MainBundle { get; } = new NSBundle(AppBundle(AppContext.BaseDirectory.TrimEnd('/')));
        /// <summary>
        /// As a .app is named after the app: the app's folder through a link beside it named after
        /// CFBundleName of Resources/Info.plist (the folder itself when it has no such name or no link can be made).
        /// </summary>
        static string AppBundle(string folder)
        {
            var name = NSDictionary.FromFile(System.IO.Path.Combine(folder, "Resources", "Info.plist"))?["CFBundleName"]?.ToString();
            if (string.IsNullOrEmpty(name) || folder.EndsWith(".app", StringComparison.Ordinal)) return folder;
            var bundle = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(folder), name + ".app");
            try { if (!Directory.Exists(bundle)) Directory.CreateSymbolicLink(bundle, System.IO.Path.GetFileName(folder)); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
            var target = new DirectoryInfo(bundle).ResolveLinkTarget(true)?.FullName.TrimEnd('/');
            return target == folder ? bundle : folder;
        }
        public string BundlePath { get; }
        public string ResourcePath => System.IO.Path.Combine(BundlePath, "Resources");
        public string BuiltinPluginsPath => System.IO.Path.Combine(BundlePath, "PlugIns");
        public NSUrl BundleUrl => NSUrl.FromFilename(BundlePath);
        /// <summary>Info.plist in the resources folder when there is one, else the entry assembly's name and version.</summary>
        public NSDictionary InfoDictionary => _info ??= NSDictionary.FromFile(System.IO.Path.Combine(ResourcePath, "Info.plist")) ?? DefaultInfo();
        NSDictionary _info;
        static NSDictionary DefaultInfo()
        {
            var name = System.Reflection.Assembly.GetEntryAssembly()?.GetName();
            var info = new NSMutableDictionary();
            info["CFBundleIdentifier"] = new NSString("com.example." + (name?.Name ?? "app"));
            info["CFBundleName"] = info["CFBundleDisplayName"] = info["CFBundleExecutable"] = new NSString(name?.Name ?? "app");
            info["CFBundleShortVersionString"] = new NSString(name?.Version?.ToString(3) ?? "1.0.0");
            info["CFBundleVersion"] = new NSString(name?.Version?.ToString() ?? "1.0.0.0");
            return info;
        }
        public string BundleIdentifier => InfoDictionary["CFBundleIdentifier"]?.ToString();
        public NSObject ObjectForInfoDictionary(string key) => InfoDictionary[key];
        public string PathForResource(string name, string ofType) => Existing(System.IO.Path.Combine(ResourcePath, string.IsNullOrEmpty(ofType) ? name : name + "." + ofType));
        public string PathForResource(string name, string ofType, string subpath) => Existing(System.IO.Path.Combine(ResourcePath, subpath ?? "", string.IsNullOrEmpty(ofType) ? name : name + "." + ofType));
        public string PathForImageResource(string name) => new[] { "", ".png", ".pdf", ".icns", ".jpg", ".tiff" }.Select(e => Existing(System.IO.Path.Combine(ResourcePath, name + e))).FirstOrDefault(p => p != null);
        static string Existing(string path) => File.Exists(path) || Directory.Exists(path) ? path : null;
        /// <summary>The string of key in the table (Localizable by default) of the first language folder that has the table; else value, or key when value is empty.</summary>
        public string GetLocalizedString(string key, string value, string table)
        {
            var strings = Table(string.IsNullOrEmpty(table) ? "Localizable" : table);
            var found = key == null ? null : strings?[key]?.ToString();
            return found ?? (string.IsNullOrEmpty(value) ? key : value);
        }
        public NSString GetLocalizedString(NSString key, NSString value, NSString table) => new NSString(GetLocalizedString(key?.ToString(), value?.ToString(), table?.ToString()));
        public string LocalizedString(string key, string value, string table) => GetLocalizedString(key, value, table);
        public string LocalizedString(string key, string comment) => GetLocalizedString(key, null, null);
        NSDictionary Table(string table)
        {
            lock (_tables)
            {
                if (_tables.TryGetValue(table, out var found)) return found;
                var languages = new[] { System.Globalization.CultureInfo.CurrentUICulture.Name.Replace('-', '_'), System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, "en", "Base" };
                var file = languages.Select(l => System.IO.Path.Combine(ResourcePath, l + ".lproj", table + ".strings")).Append(System.IO.Path.Combine(ResourcePath, table + ".strings")).FirstOrDefault(File.Exists);
                return _tables[table] = file == null ? null : NSDictionary.FromFile(file);
            }
        }
        public bool Load() => true;

    }
}
