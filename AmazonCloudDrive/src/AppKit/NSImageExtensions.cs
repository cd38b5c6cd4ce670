/*
 * Extension helpers for NSImage: loading template images, creating an image off the main thread,
 * colour inversion, 32×32 thumbnails and a content check.
 */
using System;
using System.Runtime.InteropServices;
using AVFoundation;
using CoreGraphics;
using CoreImage;
using Foundation;
using JetBrains.Annotations;

namespace AppKit
{
    public static class NSImageExtensions
    {
        /// <summary>
        /// A new CGSize is created on every access.
        /// </summary>
        public static CGSize ThumbnailSize => new (32, 32);

        public static NSImage TemplateImageNamed(this string fileName)
        {
            _ = fileName ?? throw new ArgumentNullException(nameof(fileName));
            var image = NSImage.ImageNamed(fileName);
            // Marking the image as a template lets AppKit tint it to match its context rather than
            // drawing its own colours.
            image.Template = true;
            return image ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Returns null when the image constructor throws, because every exception is swallowed.
        /// </summary>
        [CanBeNull]
        public static NSImage CreateImageIgnoringXamarinAssertions(string filename)
        {
            _ = filename ?? throw new ArgumentNullException(nameof(filename));
            NSImage image = null;
            try
            {
                if (!NSThread.IsMain)
                {
                    // This flag is a static on NSApplication, so turning it off affects the whole
                    // process until the finally block turns it back on.
                    NSApplication.CheckForIllegalCrossThreadCalls = false;
                }

                image = new NSImage(filename);
            }
            catch
            {
            }
            finally
            {
                if (!NSThread.IsMain)
                {
                    NSApplication.CheckForIllegalCrossThreadCalls = true;
                }
            }

            return image;
        }

        public static NSImage InvertImage(this NSImage image)
        {
            _ = image ?? throw new ArgumentNullException(nameof (image));
            // The inversion runs through Core Image; the result is wrapped in an NSCIImageRep
            // inside a new NSImage with the same point size as the source.
            var filter = new CIColorInvert {InputImage = image.CGImage};
            var imageRep = NSCIImageRep.FromCIImage(filter.OutputImage);
            var invertedImage = new NSImage(image.Size);
            invertedImage.AddRepresentation (imageRep);
            return invertedImage ?? throw new InvalidOperationException();
        }

        public static NSImage GetThumbnailImage(this NSImage image)
        {
            _ = image ?? throw new ArgumentNullException(nameof(image));
            var rect = new CGRect(CGPoint.Empty, image.Size);
            var thumbnail = new NSImage(ThumbnailSize);
            // Drawing between LockFocus and UnlockFocus goes into the thumbnail's own context.
            thumbnail.LockFocus();
            var aspectFitRect = new CGRect(CGPoint.Empty, thumbnail.Size).WithAspectRatio(image.Size);
            // The whole source rect is copied at full opacity into a target rect that
            // WithAspectRatio derives from the 32×32 canvas and the source size.
            image.Draw(aspectFitRect, rect, NSCompositingOperation.Copy, 1.0f);
            thumbnail.UnlockFocus();
            return thumbnail ?? throw new InvalidOperationException();
        }

        public static bool HasContent(this NSImage image)
        {
            _ = image ?? throw new ArgumentNullException(nameof (image));
            // True only when both dimensions are positive and there is at least one
            // representation.
            return image != null &&
                   image.Size.Width > 0 &&
                   image.Size.Height > 0 &&
                    image.Representations() != null &&
                    image.Representations() is { } representations &&
                    representations.Length > 0;
        }
    }
}
