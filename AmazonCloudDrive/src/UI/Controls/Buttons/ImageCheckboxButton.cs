using JetBrains.Annotations;
using AppKit;
using CoreGraphics;


namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    /// <summary>
    /// Button that shows an image when selected and another one when not
    /// </summary>
    [NoReorder]
    public class ImageCheckboxButton : BaseCheckboxButton
    {
        /// <summary>
        /// Image shown when checked
        /// </summary>
        public NSImage TrueImage { get; set; } = PlaceHolderTrueImage;

        /// <summary>
        /// Image shown when not checked
        /// </summary>
        public NSImage FalseImage { get; set; } = PlaceHolderFalseImage;

        /// <summary>
        /// Static initializers run before any instance is built, so these placeholders are set by
        /// the time the property initializers above read them, even though they come later.
        /// </summary>
        private static readonly NSImage PlaceHolderTrueImage = NSImage.ImageNamed(NSImageName.StatusAvailable);
        private static readonly NSImage PlaceHolderFalseImage = NSImage.ImageNamed(NSImageName.StatusUnavailable);

        /// <summary>
        /// Draws the state of this ImageCheckboxButton
        /// </summary>
        protected override void DrawSelectionState(CGRect rect)
        {
            // A null TrueImage or FalseImage throws here when that state is drawn.
            if (Selected)
                TrueImage.Draw(rect);
            else
                FalseImage.Draw(rect);
        }
    }
}
