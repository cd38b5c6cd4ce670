// Stands in for Xamarin.Mac MediaLibrary.MLMediaGroup, MediaLibrary (macOS Photos library).
using System;
using Foundation;

namespace MediaLibrary
{
    public class MLMediaGroup : NSObject
    {
        public virtual string Name { get; internal set; }
        public virtual string Identifier { get; internal set; }
        public virtual MLMediaGroup[] ChildGroups { get; internal set; } = new MLMediaGroup[0];
        public virtual MLMediaObject[] MediaObjects { get; internal set; } = new MLMediaObject[0];
        public virtual NSDictionary Attributes { get; } = new NSDictionary();
    }
}
