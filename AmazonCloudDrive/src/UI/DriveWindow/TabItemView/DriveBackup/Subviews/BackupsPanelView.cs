/*
 * Builds an AppKit panel with three stacked parts: a titled header strip at the top, a scrollable
 * table of scheduled backup items driven by a view model, and a dashed, rounded drop zone at the
 * bottom holding an icon, a hint and an add button. Initialize creates every subview and pins all
 * of them except the table with Auto Layout. SetFrameSize adds the table's edge constraints on its
 * first call with a large enough size. Add-button clicks are forwarded into a subject that is
 * exposed as an observable. ShowAddBackupItemView and RemoveAddBackupItemView put an add-item view
 * below the header and take it away again, and Dispose releases the subviews and clears the
 * fields.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Utilities;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews;

public class BackupsPanelView : NSView
{
    private NSView? _headerContainer;
    private NSTextField? _headerText;
    private NSBox? _headerDivider;

    private NSView? _dragDropContainer;
    private RoundedNSView? _dragDropRoundedCorners;
    private NSStackView? _dragDropInnerView;
    private NSImageView? _dragDropIcon;
    private NSTextField? _dragAndDropText;
    private DriveButton? _addBackupButton;

    private BackupItemsTableView? _scheduledBackupItemsTableView;
    private NSScrollView? _scheduledBackupTableScrollView;

    /// <summary>
    /// Stays null until SetFrameSize first sees a size above its minimum. A non-null value means
    /// the table is already pinned, so the four constraints are added only once.
    /// </summary>
    private NSLayoutConstraint[]? _tableScrollViewConstraints;

    /// <summary>
    /// These three fields are set together in ShowAddBackupItemView and cleared together in
    /// RemoveAddBackupItemView. All three are null while no add-item view is shown.
    /// </summary>
    private AddBackupItemViewController? _addBackupItemViewController;
    private NSView? _addBackupItemView;
    private NSLayoutConstraint[]? _addBackupItemViewConstraints;

    /// <summary>
    /// Created in Initialize, which the constructor calls, so OnAddBackupClick has a subject behind
    /// it once construction finishes.
    /// </summary>
    private Subject<Unit>? _onAddBackupClick;

    #region FIXED_VALUES

    /// <summary>
    /// The 2-point divider sits at the bottom of this 52-point header. The table therefore starts
    /// at 52 + 8 = 60 points from the top.
    /// </summary>
    private readonly float _headerHeight = 52f;

    private readonly float _headerTextMargin = 17f;

    private readonly float _headerDividerHeight = 2f;

    private readonly NSFont _headerFont = UIExtensions.GetEmberFontOrDefault(14f);
    private readonly NSColor _headerTextColor = UIExtensions.GetNSColor(Theme.Colors.Secondary1);
    private readonly NSColor _headerDividerColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4);

    /// <summary>
    /// Applies on all four sides of the table. It is negated for the bottom and right edges, so the
    /// table is inset 8 points from the header, the drop zone and both sides.
    /// </summary>
    private readonly float _backsupTableMargins = 8f;

    /// <summary>
    /// The 300 by 50 rounded box is centred inside this 80-point strip, which leaves (80 - 50) / 2
    /// = 15 points above and below it.
    /// </summary>
    private readonly float _dragDropContainerHeight = 80f;

    private readonly float _dragDropButtonHeight = 50f;
    private readonly float _dragDropButtonWidth = 300f;

    /// <summary>
    /// A const because the same value sizes the button's image and both dimensions of the drop
    /// icon.
    /// </summary>
    private const float DragDropIconSize = 20f;

    private readonly float _dragDropTextMaxWidth = 150f;

    private readonly NSColor _dragDropBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.BackgroundComponent);
    private readonly NSColor _dragDropLineColor = UIExtensions.GetNSColor(Theme.Colors.Secondary3);

    private readonly float _dragDropCornerRad = 26f;
    private readonly float _dragDropLineWidth = 1f;

    private readonly NSFont _dragDropFont = UIExtensions.GetEmberFontOrDefault(12f);
    private readonly NSColor _dragDropTextColor = UIExtensions.GetNSColor(Theme.Colors.Primary, 180);

    private readonly NSColor _dragDropBackupButtonTextColor = UIExtensions.GetNSColor(Theme.Colors.Accent3);
    private readonly NSColor _dragDropBackupButtonTextColorHover = UIExtensions.GetNSColor(Theme.Colors.Accent2);

    private readonly float _dragDropBackupButtonFontSize = 13f;

    #endregion

    public BackupsPanelView(BackupItemsViewModel backupItemsViewModel)
    {
        Initialize(backupItemsViewModel);
    }

    /// <summary>
    /// Emits one Unit for each add-button click, relayed through the subject.
    /// </summary>
    public IObservable<Unit> OnAddBackupClick => _onAddBackupClick;

    private void Initialize(BackupItemsViewModel backupItemsViewModel)
    {
        // Lets this panel follow its superview when placed by frame. Its children instead opt out
        // of autoresizing and are placed only by the explicit constraints below.
        AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

        _headerContainer = new NSView()
        {
            TranslatesAutoresizingMaskIntoConstraints = false,
            Identifier = nameof(_headerContainer)
        };
        _headerText = new NSTextField()
        {
            StringValue = Strings.clouddrive_desktop_cloud_backups_title,
            ToolTip = Strings.clouddrive_desktop_cloud_backups_title,
            TextColor = _headerTextColor,
            Font = _headerFont,
            Editable = false,
            Bordered = false,
            Selectable = false,
            DrawsBackground = false,
            TranslatesAutoresizingMaskIntoConstraints = false,
            LineBreakMode = NSLineBreakMode.TruncatingMiddle,
            Alignment = NSTextAlignment.Left,
            Identifier = "BackupView_CloudBackups_Title"
        };
        _headerDivider = new NSBox()
        {
            BoxType = NSBoxType.NSBoxCustom,
            TitlePosition = NSTitlePosition.NoTitle,
            BorderType = NSBorderType.LineBorder,
            FillColor = _headerDividerColor,
            BorderColor = _headerDividerColor,
            TranslatesAutoresizingMaskIntoConstraints = false,
        };
        // Subviews must be in the hierarchy before AddConstraints at the end of this method links
        // them, because a constraint needs a common ancestor for both of its views.
        AddSubview(_headerContainer);
        _headerContainer.AddSubview(_headerText);
        _headerContainer.AddSubview(_headerDivider);

        _dragDropContainer = new NSView()
        {
            TranslatesAutoresizingMaskIntoConstraints = false,
            Identifier = nameof(_dragDropContainer)
        };
        _dragDropContainer.SetBackgroundColor(NSColor.Clear);
        // Draws the drop zone's dashed outline: stroke width 1, dash length 5, radius 26 on every
        // corner, filled with the component background colour.
        _dragDropRoundedCorners = new RoundedNSView
        {
            BackgroundColor = _dragDropBackgroundColor,
            CornerRadius = LayoutParams.FromLTRB(_dragDropCornerRad),
            DrawBaseRect = false,
            StrokeWidth = _dragDropLineWidth,
            StrokeColor = _dragDropLineColor,
            StrokeDash = 5f
        };

        _dragDropInnerView = new NSStackView()
        {
            TranslatesAutoresizingMaskIntoConstraints = false,
            Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
            Spacing = 0f
        };
        _dragDropIcon = new NSImageView()
        {
            Image = Images.Assets[ImageType.DragDrop],
            ImageAlignment = NSImageAlignment.AlignCenter,
            TranslatesAutoresizingMaskIntoConstraints = false,
            AlphaValue = 0.7f,
            Identifier = "BackupView_DragAndDropIcon",
            ImageScaling = NSImageScale.ProportionallyUpOrDown
        };
        _dragAndDropText = new NSTextField
        {
            StringValue = Strings.clouddrive_desktop_drag_and_drop_add_back_up_button_title,
            TranslatesAutoresizingMaskIntoConstraints = false,
            Editable = false,
            Selectable = false,
            DrawsBackground = false,
            Highlighted = false,
            Bezeled = false,
            Font = _dragDropFont,
            TextColor = _dragDropTextColor,
            Alignment = NSTextAlignment.Center,
            LineBreakMode = NSLineBreakMode.TruncatingTail,
            Identifier = "BackupView_DragAndDropText"
        };

        // The add-inline image is drawn at DragDropIconSize, and the text offset and zero padding
        // below tune where the label sits inside the button.
        _addBackupButton = DriveButton.ImageTextButton(Images.Assets[ImageType.AddInline],
            Strings.clouddrive_desktop_drag_and_drop_text, DragDropIconSize);
        _addBackupButton.FontSize = _dragDropBackupButtonFontSize;
        _addBackupButton.NormalTextColor = _dragDropBackupButtonTextColor;
        _addBackupButton.HoverTextColor = _dragDropBackupButtonTextColorHover;
        _addBackupButton.ActiveTextColor = _dragDropBackupButtonTextColorHover;
        _addBackupButton.TextVerticalOffset = -3f;
        _addBackupButton.HorizontalPadding = 0f;
        _addBackupButton.Identifier = "BackupView_DragAndDropAddBackupButton";
        _onAddBackupClick = new Subject<Unit>();
        // Every value the button's observable yields is pushed on to subscribers of
        // OnAddBackupClick.
        _addBackupButton.AsObservable().Subscribe(unit => _onAddBackupClick.OnNext(unit));

        AddSubview(_dragDropContainer);
        _dragDropContainer.AddSubview(_dragDropRoundedCorners);
        _dragDropRoundedCorners.AddSubview(_dragDropInnerView);
        // Centre gravity with zero spacing packs icon, text and button tightly in the middle. The
        // 8-point gap before the button comes from the ToTheRightOf constraint below, not from the
        // stack.
        _dragDropInnerView.SetViews(new NSView[] { _dragDropIcon, _dragAndDropText, _addBackupButton },
            NSStackViewGravity.Center);

        // The table receives the view model directly, and the scroll view wraps it as its document
        // view.
        _scheduledBackupItemsTableView = new BackupItemsTableView(backupItemsViewModel);
        _scheduledBackupTableScrollView = new NSScrollView()
        {
            DocumentView = _scheduledBackupItemsTableView,
            TranslatesAutoresizingMaskIntoConstraints = false,
            HasHorizontalScroller = true,
            HasVerticalScroller = true,
            HorizontalScrollElasticity = NSScrollElasticity.None,
            ScrollerStyle = NSScrollerStyle.Overlay,
            AutohidesScrollers = true,
            Identifier = nameof(_scheduledBackupTableScrollView)
        };
        // With copying turned off, the clip view redraws its content on scroll instead of reusing
        // copied pixels.
        _scheduledBackupTableScrollView.ContentView.CopiesOnScroll = false;
        AddSubview(_scheduledBackupTableScrollView);

        // The table scroll view gets no constraints here; SetFrameSize adds them. The header fills
        // the top 52 points, the drop container fills the bottom 80, and the rounded box is a
        // fixed 300 by 50 centred within it. The text is capped at 150 points, and the button sits
        // 8 points right of it and 2 points below vertical centre.
        AddConstraints(
            _headerContainer.WithHeight(_headerHeight),
            _headerContainer.SameTopAs(this),
            _headerContainer.SameLeadingAs(this),
            _headerContainer.SameTrailingAs(this),

            _headerText.CenteredVertically(_headerContainer),
            _headerText.SameLeftAs(_headerContainer).Plus(_headerTextMargin),

            _headerDivider.WithHeight(_headerDividerHeight),
            _headerDivider.SameBottomAs(_headerContainer),
            _headerDivider.SameLeadingAs(_headerContainer),
            _headerDivider.SameTrailingAs(_headerContainer),

            _dragDropContainer.WithHeight(_dragDropContainerHeight),
            _dragDropContainer.SameLeftAs(this),
            _dragDropContainer.SameRightAs(this),
            _dragDropContainer.SameBottomAs(this),

            _dragDropRoundedCorners.CenteredVertically(_dragDropContainer),
            _dragDropRoundedCorners.CenteredHorizontally(_dragDropContainer),
            _dragDropRoundedCorners.WithWidth(_dragDropButtonWidth),
            _dragDropRoundedCorners.WithHeight(_dragDropButtonHeight),

            _dragDropInnerView.SameTopAs(_dragDropRoundedCorners),
            _dragDropInnerView.SameBottomAs(_dragDropRoundedCorners),
            _dragDropInnerView.SameLeadingAs(_dragDropRoundedCorners),
            _dragDropInnerView.SameTrailingAs(_dragDropRoundedCorners),

            _dragAndDropText.WithWidth(_dragDropTextMaxWidth).OrLessThan(),
            _addBackupButton.CenteredVertically(_dragDropInnerView).Plus(2f),
            _addBackupButton.ToTheRightOf(_dragAndDropText).Plus(8f),
            _dragDropIcon.WithWidth(DragDropIconSize),
            _dragDropIcon.WithHeight(DragDropIconSize)
        );
    }

    /// <summary>
    /// Throws before touching any state. Any existing add-item view is removed first, so at most
    /// one is shown. The new view is 60 points tall, directly under the header and inset 16 points
    /// on each side. It therefore covers the top of the table area, which begins 8 points lower,
    /// rather than moving the table.
    /// </summary>
    public void ShowAddBackupItemView(BackupScreenViewModel backupScreenViewModel)
    {
        if (backupScreenViewModel is null)
            throw new ArgumentNullException(nameof(backupScreenViewModel));

        RemoveAddBackupItemView();

        _addBackupItemViewController = new AddBackupItemViewController(backupScreenViewModel);
        _addBackupItemView = _addBackupItemViewController.View;
        AddSubview(_addBackupItemView);
        // The constraints are kept in a field so that RemoveAddBackupItemView can take out exactly
        // these four.
        _addBackupItemViewConstraints = new[]
        {
            _addBackupItemView.Below(_headerContainer),
            _addBackupItemView.WithHeight(60f),
            _addBackupItemView.SameLeadingAs(this).Plus(16f),
            _addBackupItemView.SameTrailingAs(this).Plus(-16f)
        };

        AddConstraints(_addBackupItemViewConstraints);
    }

    /// <summary>
    /// Every step checks for null, so calling this with nothing shown only resets fields that are
    /// already null. The constraints come off before the view leaves the hierarchy, and the
    /// controller is disposed only after its view is detached.
    /// </summary>
    public void RemoveAddBackupItemView()
    {
        if (_addBackupItemViewConstraints != null)
        {
            RemoveConstraints(_addBackupItemViewConstraints);
        }

        _addBackupItemView?.RemoveFromSuperview();
        _addBackupItemViewController?.Dispose();
        _addBackupItemViewController = null;
        _addBackupItemView = null;
        _addBackupItemViewConstraints = null;
    }

    /// <summary>
    /// Only the null check guards the table constraints. Once added, for example on a first call at
    /// 800 by 600, they remain for every later call, including smaller sizes such as 150 by 100.
    /// The base call runs after the check, whether or not constraints were added.
    /// </summary>
    public override void SetFrameSize(CGSize newSize)
    {
        const float sizeMinWidth = 200f;
        const float sizeMinHeight = 250f;
        // The check reads newSize, so the table constraints are added as soon as the requested
        // size exceeds 200 by 250; a call at a smaller or zero
        // size leaves the table unpinned.
        if (newSize.Width > sizeMinWidth && newSize.Height > sizeMinHeight)
        {
            if (_tableScrollViewConstraints == null)
            {
                _tableScrollViewConstraints = new[]
                {
                    _scheduledBackupTableScrollView.Below(_headerContainer).Plus(_backsupTableMargins),
                    _scheduledBackupTableScrollView.Above(_dragDropContainer).Plus(-_backsupTableMargins),
                    _scheduledBackupTableScrollView.SameLeftAs(this).Plus(_backsupTableMargins),
                    _scheduledBackupTableScrollView.SameRightAs(this).Plus(-_backsupTableMargins)
                };
                AddConstraints(_tableScrollViewConstraints);
            }
        }

        base.SetFrameSize(newSize);
    }

    /// <summary>
    /// Managed subviews are disposed only when disposing is true. Removing the add-item view and
    /// nulling the fields run for both values of the flag, and the base class is called last.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The header's children are disposed after their container, and the same
            // container-first order is used for the drop zone and the table.
            _headerContainer?.Dispose();
            _headerText?.Dispose();
            _headerDivider?.Dispose();

            _dragDropContainer?.Dispose();
            _dragDropRoundedCorners?.Dispose();
            _dragDropInnerView?.Dispose();
            _dragDropIcon?.Dispose();
            _dragAndDropText?.Dispose();
            _addBackupButton?.Dispose();

            _scheduledBackupItemsTableView?.Dispose();
            _scheduledBackupTableScrollView?.Dispose();
        }
        
        // Removes the add-item view's constraints and view and disposes its controller, so none of
        // them outlives this panel.
        RemoveAddBackupItemView();

        _headerContainer = null;
        _headerText = null;
        _headerDivider = null;

        _dragDropContainer = null;
        _dragDropRoundedCorners = null;
        _dragDropInnerView = null;
        _dragDropIcon = null;
        _dragAndDropText = null;
        _addBackupButton = null;

        _scheduledBackupItemsTableView = null;
        _scheduledBackupTableScrollView = null;
        _tableScrollViewConstraints = null;

        base.Dispose(disposing);
    }
}
