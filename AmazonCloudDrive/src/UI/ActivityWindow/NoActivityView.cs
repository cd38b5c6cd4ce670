/*
 * Builds the empty-state pane: a header, an explanatory line and a primary button, stacked
 * vertically and centred. Pressing the button publishes a LaunchCloudDriveLinkIntent for
 * CloudDriveLink.PrimePhotos rather than acting directly, which leaves the handling to whatever
 * receives published intents. The constructor creates the views before calling WireEvents, because
 * WireEvents needs the button to exist. The button subscription is held in _scope and ended in
 * Dispose.
 */
using AppKit;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.Controls;

namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public class NoActivityView : NSView
    {
        private CompositeDisposable _scope;

        private NSStackView _containerView;
        private NSTextField _noActivityHeaderText;
        private NSTextField _noActivityInfoText;
        private NSButton _openPhotosOnWebButton;

        public NoActivityView()
        {
            // The parent places this view with explicit constraints, and autoresizing-generated
            // constraints would conflict with them.
            TranslatesAutoresizingMaskIntoConstraints = false;
            CreateAndAddViews();
            WireEvents();
        }

        private void CreateAndAddViews()
        {
            // Set up as a static label: not editable, bordered or selectable, with a clear
            // background so that whatever is behind it shows through.
            _noActivityHeaderText = new NSTextField { BackgroundColor = NSColor.Clear };
            _noActivityHeaderText.TranslatesAutoresizingMaskIntoConstraints = false;
            _noActivityHeaderText.StringValue = Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_activitywindow_noactivity_header;
            _noActivityHeaderText.Editable = false;
            _noActivityHeaderText.Bordered = false;
            _noActivityHeaderText.Selectable = false;
            _noActivityHeaderText.Alignment = NSTextAlignment.Center;
            _noActivityHeaderText.TextColor = UIExtensions.LightFontColor;
            _noActivityHeaderText.Font = NSFont.SystemFontOfSize(18f);
            _noActivityHeaderText.Identifier = "_noActivityHeaderText";
            // Multi-line mode with word wrapping lets long localized text wrap inside the
            // 396-point width limit on the stack instead of running on one line.
            _noActivityHeaderText.Cell.UsesSingleLineMode = false;
            _noActivityHeaderText.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;

            // Configured the same way as the header, differing only in its string and identifier.
            _noActivityInfoText = new NSTextField { BackgroundColor = NSColor.Clear };
            _noActivityInfoText.TranslatesAutoresizingMaskIntoConstraints = false;
            _noActivityInfoText.StringValue = Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_activitywindow_noactivity_info;
            _noActivityInfoText.Editable = false;
            _noActivityInfoText.Bordered = false;
            _noActivityInfoText.Selectable = false;
            _noActivityInfoText.Alignment = NSTextAlignment.Center;
            _noActivityInfoText.TextColor = UIExtensions.LightFontColor;
            _noActivityInfoText.Font = NSFont.SystemFontOfSize(18f);
            _noActivityInfoText.Identifier = "_noActivityInfoText";
            _noActivityInfoText.Cell.UsesSingleLineMode = false;
            _noActivityInfoText.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;

            _openPhotosOnWebButton = DriveButton.PrimaryButton(Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_activitywindow_noactivity_viewuploadsbuttontitle);

            _containerView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Identifier = "_containerView",
                Spacing = 36f
            };

            // Centre gravity keeps the three arranged views grouped in the middle of the stack, 36
            // points apart.
            _containerView.SetViews(new NSView[] { _noActivityHeaderText, _noActivityInfoText, _openPhotosOnWebButton },
                                    NSStackViewGravity.Center);
            AddSubview(_containerView);
            // The stack is centred in both directions, and its width has only an upper bound of
            // 396 points.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_containerView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_containerView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_containerView, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1, 396)
            });
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();

            // The lambda creates the intent to publish for a button press.
            _openPhotosOnWebButton.AsObservable().PublishIntent(() =>
            {
                return new LaunchCloudDriveLinkIntent(CloudDriveLink.PrimePhotos);
            })
            .WithScope(_scope);
        }

        /// <summary>
        /// The subscription is disposed first, so no intent is published while the button is torn
        /// down. The stack's subviews are removed before the views are disposed, and the fields are
        /// cleared whatever the value of disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                _scope?.Dispose();
                _containerView?.RemoveAllSubviews();
                _containerView?.Dispose();
                _noActivityHeaderText?.Dispose();
                _noActivityInfoText?.Dispose();
                _openPhotosOnWebButton?.Dispose();
            }

            _scope = null;
            _containerView = null;
            _noActivityHeaderText = null;
            _noActivityInfoText = null;
            _openPhotosOnWebButton = null;

            base.Dispose(disposing);
        }
    }
}
