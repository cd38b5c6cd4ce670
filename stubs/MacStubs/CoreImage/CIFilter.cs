// Stands in for Xamarin.Mac CoreImage.CIFilter, CoreImage (macOS image filters): a filter hands its input image on unchanged.
using System;
using System.Collections.Generic;
using Foundation;

namespace CoreImage
{
    public class CIFilter : NSObject
    {
        readonly Dictionary<string, NSObject> _values = new Dictionary<string, NSObject>();
        public CIFilter() { }
        protected CIFilter(string name) { Name = name; }
        /// <summary>
        /// Any name gives a filter in this stub, while Core Image gives null for an unknown filter
        /// name.
        /// </summary>
        public static CIFilter FromName(string name) => new CIFilter(name);
        public virtual string Name { get; }
        public virtual CIImage InputImage { get => _values.TryGetValue("inputImage", out var v) ? v as CIImage : null; set => _values["inputImage"] = value; }
        public virtual CIImage OutputImage => InputImage;
        public virtual void SetDefaults() { }
        public override void SetValueForKey(NSObject value, NSString key) => _values[key] = value;
        public override NSObject ValueForKey(NSString key) => _values.TryGetValue(key, out var v) ? v : null;
        public NSObject this[NSString key] { get => ValueForKey(key); set => SetValueForKey(value, key); }
    }
}
