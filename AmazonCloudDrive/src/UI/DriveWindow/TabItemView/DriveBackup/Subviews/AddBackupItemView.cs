/*
 * Draws a clickable row with a teal plus icon and a label for adding a scheduled backup, and
 * reports clicks through an observable. The constructor creates the click subject, then builds an
 * icon-and-text stack pinned to all four edges. A tracking area, rebuilt each time AppKit
 * refreshes tracking areas, delivers mouse enter and exit events that recolor the label. Each
 * mouse-up pushes one Unit into OnClicked, and a cursor rect shows a pointing hand over the whole
 * bounds.
 */
using System;
using System.Reactive;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Utilities;
using Foundation;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews;

public class AddBackupItemView : NSView
{
    /// <summary>
    /// Typed as IObservable but backed by the SubjectLite made in Initialize; MouseUp casts it back
    /// to push values, so assigning any other type here would stop clicks being reported.
    /// </summary>
    public IObservable<Unit> OnClicked { get; private set; }
    
    private NSStackView _containerView;
    private NSImageView _iconView;
    private NSTextField _textView;
    private NSTrackingArea _trackingArea;

    public AddBackupItemView()
    {
        Initialize();
    }

    private void Initialize()
    {
        // Created before the subviews so that OnClicked is never null once construction returns.
        OnClicked = new SubjectLite<Unit>();

        TranslatesAutoresizingMaskIntoConstraints = false;

        Identifier = "AddBackupItemView";

        AddSubviews();
    }

    private void AddSubviews()
    {
        _iconView = new NSImageView
        {
            TranslatesAutoresizingMaskIntoConstraints = false,
            Image = Images.Assets[ImageType.CirclePlusTeal],
            ImageScaling = NSImageScale.ProportionallyDown,
            Identifier = "BackupView_AddFolder_Image"
        };

        _textView = new NSTextField
        {
            TranslatesAutoresizingMaskIntoConstraints = false,
            BackgroundColor = NSColor.Clear,
            Alignment = NSTextAlignment.Left,
            StringValue = Strings.clouddrive_desktop_backup_addscheduledbackup,
            ToolTip = Strings.clouddrive_desktop_backup_addscheduledbackup,
            LineBreakMode = NSLineBreakMode.ByWordWrapping,
            TextColor = UIExtensions.GetNSColor(Theme.Colors.Accent2),
            Font = NSFont.SystemFontOfSize(15f),
            Identifier = "BackupView_AddFolder_Text"
        }.WithLabelDefaults();

        // A priority of 1 is very low, so in a narrow row the label is the view that gives up
        // width and wraps by word, while the icon keeps its size.
        _textView.SetContentCompressionResistancePriority(1.0f, NSLayoutConstraintOrientation.Horizontal);

        _containerView = new NSStackView
        {
            TranslatesAutoresizingMaskIntoConstraints = false,
            Identifier = "_containerView",
            Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
            Spacing = 7
        };
        _containerView.SetViews([_iconView, _textView], NSStackViewGravity.Center);
        AddSubview(_containerView);

        AddConstraints(
            _containerView.SameTopAs(this),
            _containerView.SameBottomAs(this),
            _containerView.SameLeadingAs(this),
            _containerView.SameTrailingAs(this));
    }

    /// <summary>
    /// Hovering sets Accent1 and leaving sets Accent3, so the Accent2 colour set at construction
    /// only shows until the first exit.
    /// </summary>
    private void OnMouseEvent(bool hovering)
    {
        if (hovering)
        {
            _textView.TextColor = UIExtensions.GetNSColor(Theme.Colors.Accent1);
        }
        else
        {
            _textView.TextColor = UIExtensions.GetNSColor(Theme.Colors.Accent3);
        }
    }

    #region NSView Overrides

    public override void MouseEntered(NSEvent theEvent)
    {
        _ = Guard.NotNull(theEvent, nameof(theEvent));

        OnMouseEvent(true);
        base.MouseEntered(theEvent);
    }

    public override void MouseExited(NSEvent theEvent)
    {
        _ = Guard.NotNull(theEvent, nameof(theEvent));

        OnMouseEvent(false);
        base.MouseExited(theEvent);
    }

    /// <summary>
    /// Each mouse-up delivered to this view emits one Unit on OnClicked before the base class
    /// handles the event.
    /// </summary>
    public override void MouseUp(NSEvent theEvent)
    {
        _ = Guard.NotNull(theEvent, nameof(theEvent));

        (OnClicked as SubjectLite<Unit>)?.OnNext(Unit.Default);

        base.MouseUp(theEvent);
    }

    /// <summary>
    /// The rect covers the full Bounds, so the pointing hand appears anywhere over the row.
    /// </summary>
    public override void ResetCursorRects()
    {
        AddCursorRect(Bounds, NSCursor.PointingHandCursor);
        base.ResetCursorRects();
    }

    /// <summary>
    /// AppKit calls this when the geometry changes; the old area is removed first so only one area
    /// matches the current Bounds. ActiveAlways keeps hover working even when the window is not
    /// key.
    /// </summary>
    public override void UpdateTrackingAreas()
    {
        base.UpdateTrackingAreas();

        if (_trackingArea is not null)
        {
            RemoveTrackingArea(_trackingArea);
        }

        // The owner is this view, so enter and exit events arrive at the MouseEntered and
        // MouseExited overrides above.
        _trackingArea = new NSTrackingArea(Bounds,
            NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways,
            this, null);

        AddTrackingArea(_trackingArea);
    }

    #endregion

    #region Dispose


    /// <summary>
    /// Subviews are detached from the stack before being disposed, and the fields are cleared
    /// whether or not disposing is true.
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
