// Stands in for Xamarin.Mac CoreGraphics.CGColor, CoreGraphics (macOS 2D graphics): keeps its components; nothing is drawn.
using System;
using Foundation;

namespace CoreGraphics
{
    public class CGColor : IDisposable
    {
        public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha) { Components = new[] { red, green, blue, alpha }; }
        public CGColor(nfloat red, nfloat green, nfloat blue) : this(red, green, blue, 1) { }
        public CGColor(nfloat gray, nfloat alpha) : this(gray, gray, gray, alpha) { }
        public CGColor(CGColor source, nfloat alpha) : this(source.Components[0], source.Components[1], source.Components[2], alpha) { }
        public nfloat[] Components { get; }
        public nint NumberOfComponents => Components.Length;
        public nfloat Alpha => Components[3];
        public void Dispose() { }
        public CGColor(NSString name) : this(name == CGConstantColor.White ? 1 : 0, name == CGConstantColor.White ? 1 : 0, name == CGConstantColor.White ? 1 : 0, name == CGConstantColor.Clear ? 0 : 1) { }
    }
}
