// Stands in for Xamarin.Mac Foundation.NSRunLoopMode, Foundation (macOS base framework).
namespace Foundation
{
    public enum NSRunLoopMode
    {
        Default,
    }
}
