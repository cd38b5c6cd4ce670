/*
 * Draws the add-more-folders row on the first-run folder list and opens the folder picker when it
 * is clicked. The constructor keeps the FtueFolderListViewModel and builds an icon-and-label stack
 * pinned to all edges. On mouse-up, unless the picker is already open, it records a business
 * metric and a health metric, then queues the view model's OpenFileExplorerCommand on the main
 * dispatch queue. No enter or exit overrides are defined here, and the tracking area is rebuilt
 * whenever AppKit refreshes tracking, so it keeps matching the bounds.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.FtueWindow;
using Amazon.CloudDrive.UI.Utilities;
using AppKit;
using CoreFoundation;
using Foundation;
using static Amazon.CloudDrive.Diagnostics.BusinessMetrics;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews;

public class AddFoldersItemView : NSView
{
    private NSStackView _containerView;
    private NSImageView _iconView;
    private NSTextField _textView;
    private NSTrackingArea _trackingArea;
    /// <summary>
    /// Source of the picker-open flag checked on each click and of the command that opens the
    /// picker.
    /// </summary>
    private FtueFolderListViewModel _ftueFolderListViewModel;
    /// <summary>
    /// Tag sent with the add-folder business metric.
    /// </summary>
    private const string EventTag = "FtueFolderListView";

    public AddFoldersItemView(FtueFolderListViewModel ftueFolderListViewModel)
    {
        _ = Guard.NotNull(ftueFolderListViewModel, nameof(ftueFolderListViewModel));

        _ftueFolderListViewModel = ftueFolderListViewModel;

        Initialize();
    }

    private void Initialize()
    {
        TranslatesAutoresizingMaskIntoConstraints = false;

        Identifier = "AddBackupItemView";

        AddSubviews();
    }

    private void AddSubviews()
    {
        _iconView = new NSImageView
        {
            TranslatesAutoresizingMaskIntoConstraints = false,
            Image = Images.Assets[ImageType.FtueAddFoldersIcon],
            ImageScaling = NSImageScale.ProportionallyDown,
            Identifier = "FTUE_AddFolder_Image"
        };

        _textView = new NSTextField
        {
            TranslatesAutoresizingMaskIntoConstraints = false,
            BackgroundColor = NSColor.Clear,
            Alignment = NSTextAlignment.Left,
            StringValue = Strings.clouddrive_desktop_ftuewindow_configureanyfolderspage_addmorefolders,
            ToolTip = Strings.clouddrive_desktop_ftuewindow_configureanyfolderspage_addmorefolders,
            LineBreakMode = NSLineBreakMode.ByWordWrapping,
            TextColor = UIExtensions.GetNSColor(Theme.Colors.Accent3),
            Font = UIExtensions.GetEmberFontOrDefault(15f, UIExtensions.FontWeight.Bold),
            Identifier = "FTUE_AddFolder_Text"
        }.WithLabelDefaults();

        // Very low horizontal priority lets the label shrink and wrap before the icon does.
        _textView.SetContentCompressionResistancePriority(1.0f, NSLayoutConstraintOrientation.Horizontal);

        _containerView = new NSStackView
        {
            TranslatesAutoresizingMaskIntoConstraints = false,
            Identifier = "_containerView",
            Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
            Spacing = 8
        };

        _containerView.SetViews([_iconView, _textView], NSStackViewGravity.Center);
        AddSubview(_containerView);

        AddConstraints(
            _containerView.SameTopAs(this),
            _containerView.SameBottomAs(this),
            _containerView.SameLeadingAs(this),
            _containerView.SameTrailingAs(this));
    }

    public override void MouseUp(NSEvent theEvent)
    {
        _ = Guard.NotNull(theEvent, nameof(theEvent));

        // While a picker dialog is already open the click is ignored entirely, so no second picker
        // opens, no metrics are recorded and the base handler is not called.
        if (_ftueFolderListViewModel.SelectFolderDialogOpen)
        {
            return;
        }

        // Metrics are recorded before the command is queued, so they count clicks that passed the
        // guard, not pickers that actually opened.
        App.AddBusinessMetric(AddFolderClicked, 1, EventTag);
        App.AddHealthMetric(HealthMetrics.Ftue.AddFolderClicked, 1);

        // The pool thread immediately dispatches back to the main queue asynchronously, so the
        // command runs after this mouse-up handler returns rather than inside it.
        Task.Run(() =>
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                _ftueFolderListViewModel.OpenFileExplorerCommand.Execute(null);
            }));

        base.MouseUp(theEvent);
    }

    public override void ResetCursorRects()
    {
        AddCursorRect(Bounds, NSCursor.PointingHandCursor);
        base.ResetCursorRects();
    }

    /// <summary>
    /// The old area is removed before a new one is made from the current Bounds, so only one area
    /// stays registered.
    /// </summary>
    public override void UpdateTrackingAreas()
    {
        base.UpdateTrackingAreas();

        if (_trackingArea is not null)
        {
            RemoveTrackingArea(_trackingArea);
        }

        _trackingArea = new NSTrackingArea(Bounds,
            NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways,
            this, null);

        AddTrackingArea(_trackingArea);
    }

    #region Dispose

    /// <summary>
    /// Subviews are detached before disposal, and the fields are cleared on both dispose paths.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _trackingArea?.Dispose();
            _containerView?.RemoveAllSubviews();
            _iconView?.Dispose();
            _textView?.Dispose();
            _containerView?.Dispose();
        }

        _trackingArea = null;
        _containerView = null;
        _iconView = null;
        _textView = null;
        _containerView = null;
        base.Dispose(disposing);
    }
    #endregion
}
