// Stands in for Xamarin.Mac Foundation.NSPredicate, Foundation (macOS base framework): keeps the format; no object store evaluates it here.
using System;

namespace Foundation
{
    public class NSPredicate : NSObject
    {
        NSPredicate(string format, object[] args) { PredicateFormat = format; Arguments = args; }
        public static NSPredicate FromFormat(string format, params NSObject[] args) => new NSPredicate(format, args);
        public static NSPredicate FromFormat(string format) => new NSPredicate(format, new object[0]);
        public string PredicateFormat { get; }
        internal object[] Arguments { get; }

    }
}
