// Stands in for Xamarin.Mac AppKit.NSImage, AppKit (macOS UI framework): keeps the name, file and size it was made from; pixels are never read.
using System;
using System.Linq;
using System.IO;
using Foundation;
using CoreGraphics;
using ImageIO;

namespace AppKit
{
    public class NSImage : NSObject
    {
        public NSImage() { }
        public NSImage(CGSize aSize) { Size = aSize; }
        public NSImage(string fileName) { FileName = fileName; Size = DefaultSize; }
        public NSImage(NSUrl url) : this(url?.Path) { }
        /// <summary>
        /// The data is ignored in this stub, which always gives a 32-by-32 image; AppKit reads the
        /// image from the data.
        /// </summary>
        public NSImage(NSData data) { Size = DefaultSize; }
        public NSImage(CGImage cgImage, CGSize size) { Size = size.IsEmpty ? new CGSize(cgImage?.Width ?? 0, cgImage?.Height ?? 0) : size; CGImageSource = cgImage; }
        public NSImage(string fileName, bool lazy) : this(fileName) { }
        static CGSize DefaultSize => new CGSize(32, 32);
        /// <summary>A named image of the app's resources; a blank placeholder when the file is not there.</summary>
        public static NSImage ImageNamed(string name) => name == null ? null : new NSImage(NSBundle.MainBundle.PathForImageResource(name) ?? name) { Name = name };
        public static NSImage ImageNamed(NSString name) => ImageNamed(name?.ToString());
        public static NSImage ByReferencingFile(string fileName) => new NSImage(fileName);
        public static NSImage FromStream(Stream stream) => new NSImage(DefaultSize);
        public static NSImage ImageWithSize(CGSize size, bool flipped, Func<CGRect, bool> drawingHandler) { var image = new NSImage(size); drawingHandler?.Invoke(new CGRect(CGPoint.Empty, size)); return image; }
        public static NSImage CreateWithRepresentations(NSImageRep[] reps) => new NSImage(reps?.FirstOrDefault()?.Size ?? DefaultSize);
        internal CGImage CGImageSource { get; }
        public virtual string Name { get; set; }
        public virtual string FileName { get; }
        public virtual CGSize Size { get; set; }
        public virtual bool Template { get; set; }
        /// <summary>
        /// Always true in this stub, even for a missing file; AppKit gives false for an image it
        /// cannot draw.
        /// </summary>
        public virtual bool IsValid => true;
        public virtual NSImageRep[] Representations() => new NSImageRep[0];
        /// <summary>
        /// The representation is dropped in this stub, so Representations stays empty; AppKit adds
        /// it to the image.
        /// </summary>
        public virtual void AddRepresentation(NSImageRep imageRep) { }
        NSGraphicsContext _previousContext;
        /// <summary>Drawing goes into the image until UnlockFocus: the current context is the image's.</summary>
        public virtual void LockFocus() { _previousContext = NSGraphicsContext.CurrentContext; NSGraphicsContext.CurrentContext = new NSGraphicsContext(); }
        public virtual void UnlockFocus() { NSGraphicsContext.CurrentContext = _previousContext; _previousContext = null; }
        public virtual void Draw(CGRect rect) { }
        public virtual void Draw(CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat requestedAlpha) { }
        public virtual void Draw(CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat requestedAlpha, bool respectContextIsFlipped, NSDictionary hints) { }
        public virtual void DrawInRect(CGRect dstRect, CGRect srcRect, NSCompositingOperation operation, nfloat delta) { }
        public virtual CGImage CGImage => new CGImage((int)Size.Width, (int)Size.Height);
        public virtual NSData AsTiff() => new NSData();
        public virtual NSObject Copy() => new NSImage(Size) { Name = Name, Template = Template };
        public virtual NSImageRep BestRepresentation(CGRect rect, NSGraphicsContext context, NSDictionary hints) => new NSImageRep { Size = Size };
        public virtual void LockFocusFlipped(bool flipped) => LockFocus();
    }
}
