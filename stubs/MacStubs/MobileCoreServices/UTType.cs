// Stands in for Xamarin.Mac MobileCoreServices.UTType, MobileCoreServices (Apple type identifiers): maps file name extensions to type identifiers from a small table.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace MobileCoreServices
{
    public static class UTType
    {
        public static readonly NSString TagClassFilenameExtension = new NSString("public.filename-extension");
        public static readonly NSString TagClassMIMEType = new NSString("public.mime-type");
        public static readonly NSString Image = new NSString("public.image");
        public static readonly NSString Movie = new NSString("public.movie");
        public static readonly NSString Item = new NSString("public.item");
        static readonly Dictionary<string, string> ByExtension = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["jpg"] = "public.jpeg", ["jpeg"] = "public.jpeg", ["png"] = "public.png", ["gif"] = "com.compuserve.gif", ["tif"] = "public.tiff", ["tiff"] = "public.tiff",
            ["bmp"] = "com.microsoft.bmp", ["heic"] = "public.heic", ["heif"] = "public.heif", ["webp"] = "org.webmproject.webp", ["cr2"] = "com.canon.cr2-raw-image", ["nef"] = "com.nikon.raw-image",
            ["dng"] = "com.adobe.raw-image", ["arw"] = "com.sony.arw-raw-image", ["psd"] = "com.adobe.photoshop-image", ["ico"] = "com.microsoft.ico",
            ["mov"] = "com.apple.quicktime-movie", ["mp4"] = "public.mpeg-4", ["m4v"] = "com.apple.m4v-video", ["avi"] = "public.avi", ["3gp"] = "public.3gpp", ["mpg"] = "public.mpeg", ["mkv"] = "org.matroska.mkv",
            ["txt"] = "public.plain-text", ["pdf"] = "com.adobe.pdf", ["zip"] = "public.zip-archive",
        };
        static readonly HashSet<string> Images = new HashSet<string> { "public.jpeg", "public.png", "com.compuserve.gif", "public.tiff", "com.microsoft.bmp", "public.heic", "public.heif", "org.webmproject.webp", "com.canon.cr2-raw-image", "com.nikon.raw-image", "com.adobe.raw-image", "com.sony.arw-raw-image", "com.adobe.photoshop-image", "com.microsoft.ico", "public.image" };
        static readonly HashSet<string> Movies = new HashSet<string> { "com.apple.quicktime-movie", "public.mpeg-4", "com.apple.m4v-video", "public.avi", "public.3gpp", "public.mpeg", "org.matroska.mkv", "public.movie" };
        public static string CreatePreferredIdentifier(string tagClass, string tag, string conformingToUti) => tag != null && ByExtension.TryGetValue(tag, out var uti) ? uti : "dyn.a" + (tag ?? "").ToLowerInvariant();
        public static bool ConformsTo(string uti, string conformsToUti) => uti == conformsToUti || (conformsToUti == Image && Images.Contains(uti)) || (conformsToUti == Movie && Movies.Contains(uti)) || conformsToUti == Item;
        public static bool Equals(NSString uti1, NSString uti2) => uti1?.ToString() == uti2?.ToString();
    }
}
