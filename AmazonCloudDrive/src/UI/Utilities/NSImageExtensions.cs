/*
 * Produces new images from an existing NSImage: a centered crop, a redraw at a new size, and a
 * Gaussian blur rendered through Core Image.
 */
using System;
using AppKit;
using CoreGraphics;
using CoreImage;

namespace Amazon.CloudDrive.UI.Utilities
{
	public static class NSImageExtensions
	{
		public static NSImage CenterCrop (this NSImage originalImage, CGSize newSize)
		{
			// This is the largest whole multiple of newSize that fits. For 300x200 into 100x100,
			// min(3,2) gives 2, so a centered 200x200 crop starts at (50,0). An image smaller than
			// newSize in either dimension gives 0 and is returned unchanged.
			var scale = Math.Floor(Math.Min((double)(originalImage.Size.Width / newSize.Width), (double)(originalImage.Size.Height / newSize.Height)));
			if (scale <= 0)
			{
				return originalImage;
			}
			var cropWidth = (double)newSize.Width * scale;
			var cropHeight = (double)newSize.Height * scale;
			var cropRect = new CGRect(((double)originalImage.Size.Width - cropWidth) / 2, ((double)originalImage.Size.Height - cropHeight) / 2, cropWidth, cropHeight);
			var croppedImage = originalImage.CGImage.WithImageInRect(cropRect);
			return new NSImage(croppedImage, new CGSize(newSize.Width, newSize.Height));
		}

		public static NSImage Resize (this NSImage originalImage, CGSize newSize)
		{
			var resizedRect = new CGRect(0, 0, newSize.Width, newSize.Height);
			var representation = originalImage.BestRepresentation(resizedRect, NSGraphicsContext.CurrentContext, null);
			return NSImage.ImageWithSize(newSize, false, _ => representation.DrawInRect(resizedRect));
		}

		public static NSImage Blurrify (this NSImage originalImage, float blurRadius = 0)
		{
			using (var context = CIContext.Create())
			using (var data = originalImage.AsTiff())
			using (var inputImage = CIImage.FromData(data))
			using (var blur = new CIGaussianBlur { InputImage = inputImage, Radius = blurRadius })
			using (var blurredImage = context.CreateCGImage(blur.OutputImage, inputImage.Extent))
			{
				// Rendering over the input extent keeps the output at the original size.
				return new NSImage(blurredImage, inputImage.Extent.Size);
			}
		}
	}
}
