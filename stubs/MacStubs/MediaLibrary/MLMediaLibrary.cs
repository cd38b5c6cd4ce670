// Stands in for Xamarin.Mac MediaLibrary.MLMediaLibrary, MediaLibrary (macOS Photos library): there is no Photos library on this machine: it has no media sources.
using System;
using Foundation;

namespace MediaLibrary
{
    public class MLMediaLibrary : NSObject
    {
        public static readonly NSString MediaLoadSourceTypesKey = new NSString("MLMediaLoadSourceTypesKey");
        public static readonly NSString MediaLoadIncludeSourcesKey = new NSString("MLMediaLoadIncludeSourcesKey");
        public static readonly NSString MediaLoadExcludeSourcesKey = new NSString("MLMediaLoadExcludeSourcesKey");
        public MLMediaLibrary(NSDictionary options) { Options = options; }
        internal NSDictionary Options { get; }
        public virtual NSDictionary<NSString, MLMediaSource> MediaSources { get; } = new NSDictionary<NSString, MLMediaSource>();
    }
}
