// Stands in for Xamarin.Mac AppKit.NSPasteboard, AppKit (macOS UI framework): an in-process pasteboard: types and property lists a caller put there.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
    public class NSPasteboard : NSObject
    {
        public static readonly NSString NSFilenamesType = new NSString("NSFilenamesPboardType");
        readonly Dictionary<string, NSObject> _items = new Dictionary<string, NSObject>();
        public NSPasteboard() { }
        public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard();
        /// <summary>
        /// Each call gives a new, empty pasteboard, whereas AppKit returns the same shared
        /// pasteboard for a given name.
        /// </summary>
        public static NSPasteboard FromName(string name) => new NSPasteboard();
        public virtual string[] Types { get { lock (_items) return _items.Keys.ToArray(); } }
        nint _changeCount;
        public virtual nint DeclareTypes(string[] newTypes, NSObject newOwner) { lock (_items) { _items.Clear(); foreach (var t in newTypes) _items[t] = null; } return ++_changeCount; }
        public virtual bool SetStringForType(string str, string dataType) { lock (_items) _items[dataType] = new NSString(str); return true; }
        public virtual string GetStringForType(string dataType) { lock (_items) return _items.TryGetValue(dataType, out var v) ? v?.ToString() : null; }
        public virtual NSObject GetPropertyListForType(string dataType) { lock (_items) return _items.TryGetValue(dataType, out var v) ? v : null; }
        public virtual bool SetPropertyListForType(NSObject plist, string dataType) { lock (_items) _items[dataType] = plist; return true; }
        /// <summary>
        /// This is always empty here, even after types are set, whereas AppKit lists the
        /// pasteboard's items.
        /// </summary>
        public virtual NSPasteboardItem[] PasteboardItems => new NSPasteboardItem[0];
        public virtual string Name => "Apple CFPasteboard general";
    }
}
