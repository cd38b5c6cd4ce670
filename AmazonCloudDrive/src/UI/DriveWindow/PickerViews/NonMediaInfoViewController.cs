/*
 * Builds the content shown in the non-media filter info popover: one read-only, wrapping text
 * label inside a padded container. The view is built in the constructor, so it already exists when
 * the picker lays it out and shows the popover.
 */
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews
{
    public class NonMediaInfoViewController: NSViewController
    {
        public NonMediaInfoViewController() 
        {
            CreateView();
        }
        
        /// <summary>
        /// Create the overall view of the info popover
        /// </summary>
        private void CreateView()
        {
            View = new NSView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "NonMediaInfoViewController"
            };

            var container = new NSView() { TranslatesAutoresizingMaskIntoConstraints = false };
            var label = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Highlighted = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(14),
                TextColor = UIExtensions.BackgroundColor,
                Identifier = "FolderPickerView_NonMediaFilterInfo_Text",
                LineBreakMode = NSLineBreakMode.ByWordWrapping,
                MaximumNumberOfLines = 0,
                StringValue = Strings.clouddrive_desktop_clouddrivepicker_onlynonmedia_info,
            };

            View.AddSubview(container);
            container.AddSubview(label);
            // A fixed 318 pt width with no line limit makes the text wrap, so the label's height
            // follows the text.
            container.AddConstraints(new NSLayoutConstraint[]
            {
                label.WithWidth(318),
            });
            container.AddConstraints(label.FillingView(container));
            
            // The container has 10 pt of padding above and below and 12 pt at the sides, so the
            // popover's size is the label's size plus these margins.
            View.AddConstraints(new NSLayoutConstraint[]
            {
                container.SameTopAs(View).Plus(10),
                container.SameBottomAs(View).Plus(-10),
                container.SameRightAs(View).Plus(-12),
                container.SameLeftAs(View).Plus(12)
            });
        }
    }
}
