// Stands in for Xamarin.Mac Foundation.NSIndexPath, Foundation (macOS base framework).
using System;
using System.Linq;

namespace Foundation
{
    public class NSIndexPath : NSObject
    {
        readonly nuint[] _indexes;
        public NSIndexPath(params nuint[] indexes) { _indexes = indexes; }
        public static NSIndexPath FromItemSection(nint item, nint section) => new NSIndexPath((nuint)section, (nuint)item);
        public static NSIndexPath Create(params nint[] indexes) => new NSIndexPath(indexes.Select(i => (nuint)i).ToArray());
        public nint Section => (nint)_indexes[0];
        public nint Item => (nint)_indexes[1];
        public nint Length => _indexes.Length;
        public override bool Equals(NSObject obj) => obj is NSIndexPath other && other._indexes.SequenceEqual(_indexes);
        public override int GetHashCode() => _indexes.Aggregate(17, (h, i) => h * 31 + i.GetHashCode());
    }
}
