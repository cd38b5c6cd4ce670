// Stands in for Xamarin.Mac WebKit.WebScriptObject, WebKit (macOS web view): the page's window object: keeps what the app hands it (no script runs here).
using System;
using System.Collections.Generic;
using Foundation;

namespace WebKit
{
    public class WebScriptObject : NSObject
    {
        readonly Dictionary<string, NSObject> _values = new Dictionary<string, NSObject>();
        public override void SetValueForKey(NSObject value, NSString key) => _values[key] = value;
        public override NSObject ValueForKey(NSString key) => _values.TryGetValue(key, out var v) ? v : null;
        public virtual NSObject EvaluateWebScript(string script) => null;
    }
}
