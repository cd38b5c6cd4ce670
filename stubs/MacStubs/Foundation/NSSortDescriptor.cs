// Stands in for Xamarin.Mac Foundation.NSSortDescriptor, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class NSSortDescriptor : NSObject
    {
        public NSSortDescriptor(string key, bool ascending) { Key = key; Ascending = ascending; }
        public string Key { get; }
        public bool Ascending { get; }
    }
}
