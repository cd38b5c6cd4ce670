/*
 * A spinning, indeterminate progress indicator that is hidden while stopped, set up for Auto
 * Layout. It can be tinted to any color through a Core Image clamp filter applied to its drawn
 * content. SetColor can be called again at any time, and each call replaces the previous filter.
 */
namespace Amazon.CloudDrive.UI.Controls
{
    using System;

    using AppKit;

    using CoreImage;

    using Foundation;

    public class ColoredProgressIndicator : ClippedProgressIndicator
    {
        public ColoredProgressIndicator()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            Indeterminate = true;
            IsDisplayedWhenStopped = false;
            Style = NSProgressIndicatorStyle.Spinning;
        }

        /// <summary>
        /// The color is converted to device RGB first, so that its red, green and blue components
        /// can be read.
        /// </summary>
        public void SetColor(NSColor color)
        {
            if (color is null) throw new ArgumentNullException(nameof(color));

            var colorSpace = NSColorSpace.DeviceRGBColorSpace;
            var targetColor = color.UsingColorSpace(colorSpace);

            var red = targetColor.RedComponent;
            var blue = targetColor.BlueComponent;
            var green = targetColor.GreenComponent;

            // Min and max use the same RGB values, so every pixel's color is clamped to exactly
            // the chosen color. For example, orange (1, 0.5, 0) turns every pixel into (1, 0.5,
            // 0). Alpha ranges from 0 to 1, so each pixel keeps its own transparency and the
            // spinner's shape stays visible.
            var minComponents = new CIVector(red, green, blue, 0);
            var maxComponents = new CIVector(red, green, blue, 1);

            var colorClamp = CIFilter.FromName("CIColorClamp");
            colorClamp.SetDefaults();
            colorClamp.SetValueForKey(minComponents, new NSString("inputMinComponents"));
            colorClamp.SetValueForKey(maxComponents, new NSString("inputMaxComponents"));

            // This assignment replaces any earlier filter, and the view is then marked for redraw
            // so the new tint shows at once.
            ContentFilters = new[] { colorClamp };
            NeedsDisplay = true;
        }
    }
}
