// Stands in for Xamarin.Mac Foundation.NSOperatingSystemVersion, Foundation (macOS base framework): a macOS version (major, minor, patch).
namespace Foundation
{
    public struct NSOperatingSystemVersion
    {
        public nint Major;
        public nint Minor;
        public nint PatchVersion;

        public NSOperatingSystemVersion(nint major, nint minor, nint patchVersion)
        {
            Major = major;
            Minor = minor;
            PatchVersion = patchVersion;
        }
    }
}
