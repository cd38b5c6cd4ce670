/*
 * Builds a fixed-height tooltip for a scheduled backup item that stacks three rows: an
 * uploaded-items count, a "backup to" label above the cloud destination path, and an auto-upload
 * on/off line, with a divider between the last two. All layout is built once in the constructor;
 * the public setters only change text and then call ConstraintsToContent, which resizes the
 * tooltip to fit its widest row. SetCloudPath fetches the path in the background and writes it
 * back on the main thread, so it can finish after the other setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Utilities;
using Foundation;
using Splat;
using static Amazon.CloudDrive.Helpers.UIExtensions;
using static Amazon.CloudDrive.UI.Utilities.ConstraintExtensions;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews
{
    public class ScheduledBackupTooltipView : BaseTooltipView
    {
        /// <summary>
        /// Spacing, in points, for the vertical stack. From the top: 4 margin, 24 uploaded row, 2
        /// gap, 28 backup-to row, 2 divider, 2 gap, 28 auto-upload row, for 90 in all, which fits
        /// inside the fixed height of 92.
        /// </summary>
        private readonly float _topMargin = 4f;
        private readonly float _margin = 8f;
        private readonly float _verticalSpaceBetweenComponents = 2f;
        /// <summary>
        /// Width cap for every text field. After the two side margins are taken off, each field can
        /// be at most 350 - 2 * 8 = 334 wide, and longer text is truncated in the middle.
        /// </summary>
        private readonly float _maxWidth = 350;
        private readonly float _maxHeight = 92;
        private readonly NSFont _fontSize12 = GetEmberFontOrDefault(12, FontWeight.Regular);
        private readonly NSFont _fontSize10 = GetEmberFontOrDefault(10, FontWeight.Regular);
        private readonly NSFont _fontSize8 = GetEmberFontOrDefault(8, FontWeight.Regular);

        private readonly NSColor _textColorPrimary = Theme.Colors.Primary.GetNSColor();
        private readonly NSColor _textColorSecondary1 = Theme.Colors.Secondary1.GetNSColor();
        private readonly NSColor _textColorSecondary2 = Theme.Colors.Secondary2.GetNSColor();
        private readonly float _uploadedItemsHeight = 24f;
        private readonly float _backupToHeight = 28f;
        private readonly float _autoUploadHeight = 28f;
        private readonly float _autoUploadIconSize = 16f;
        private readonly float _spaceBetweenTextAndHelpIcon = 8f;

        /// <summary>
        /// Resolved from the Splat locator on the first SetCloudPath call and then reused by later
        /// calls.
        /// </summary>
        private IBackupPathMapper _backupPathMapper;
        private NSView _uploadedItemsView;
        private NSTextField _uploadedItemsText;

        private NSView _backupToView;
        private NSTextField _backupToTextField;
        /// <summary>
        /// Built once in Initialize and applied on every path update. The cloud path is set as
        /// attributed text, so its colour, underline, font and middle truncation come from here
        /// rather than from the field's own properties.
        /// </summary>
        private NSStringAttributes _cloudPathStringAttributes;
        private NSTextField _cloudPathTextField;

        private NSBox _divider;

        private NSView _autoUploadView;
        private NSTextField _autoUploadIsOnOffTextField;

        /// <summary>
        /// The size constraints currently applied to this view. ConstraintsToContent keeps them
        /// here so it can remove them before adding a new pair.
        /// </summary>
        private NSLayoutConstraint[] _contentConstraints;
        public string DestinationNodeId { get; set; }

        public ScheduledBackupTooltipView()
        {
            Identifier = "BackupItem_Tooltip";
            AccessibilityIdentifier = "BackupItem_Tooltip";

            Initialize();
        }

        /// <summary>
        /// The localized format string receives the counts as its arguments 0 and 1. The tooltip is
        /// then resized, because the new text may be wider or narrower.
        /// </summary>
        public void SetItemsUploaded(int uploadedCount, int totalCount)
        {
            _uploadedItemsText.StringValue = string.Format(Strings.clouddrive_desktop_schedules_item_tooltip_items_uploaded, uploadedCount, totalCount);
            ConstraintsToContent();
        }

        /// <summary>
        /// Throws right away on null. Otherwise it returns at once, and the path text appears
        /// later, once the background lookup completes.
        /// </summary>
        public void SetCloudPath(string destinationNodeId)
        {
            if (destinationNodeId == null) throw new ArgumentNullException(nameof(destinationNodeId));
            Task.Run(async () =>
            {
                try
                {
                    // Runs on a thread-pool thread, so the first call here is what resolves and
                    // caches the mapper.
                    _backupPathMapper = _backupPathMapper ?? Locator.Current.GetService<IBackupPathMapper>();

                    IEnumerable<string> cloudPathSegments = await _backupPathMapper.GetCloudPathSegmentsFromNodeId(destinationNodeId).ConfigureAwait(false);
                    {
                        // The fixed root segment is put in front of the node's segments and the
                        // parts are joined with " > ". For example, segments Backups and Mac give
                        // "<root> > Backups > Mac".
                        string cloudPath = string.Join(" > ", RootPathSegment.Concat(cloudPathSegments));
                        
                        // The text field and its constraints are AppKit objects, so they are
                        // updated on the main thread; the await before this point used
                        // ConfigureAwait(false), so the code may still be on a background thread.
                        BeginInvokeOnMainThread(() =>
                        {
                            _cloudPathTextField.AttributedStringValue = new NSAttributedString(cloudPath, _cloudPathStringAttributes);
                            ConstraintsToContent();
                        });
                    }
                }
                catch
                {
                    // no-op
                }
            });
        }

        private static readonly IEnumerable<string> RootPathSegment = new List<string> { "Amazon Photos" };

        public void SetIsAutoUpload(bool isAutoUpload)
        {
            _autoUploadIsOnOffTextField.StringValue = isAutoUpload ? Strings.clouddrive_desktop_schedules_item_tooltip_autoupload_on
                : Strings.clouddrive_desktop_schedules_item_tooltip_autoupload_off;
            ConstraintsToContent();
        }

        /// <summary>
        /// Each row is its own container view that takes its width from its text field. This view
        /// then pins those containers under one another at the left margin, so each row's width
        /// follows its content.
        /// </summary>
        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            WantsLayer = true;

            _uploadedItemsView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true
            };

            _uploadedItemsText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
                Editable = false,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = _textColorPrimary,
                Font = _fontSize10,
                Bordered = false,
                Identifier = "BackupItem_Tooltip_ItemsUploaded"
            };
            _uploadedItemsView.AddSubview(_uploadedItemsText);
            // The text is centered vertically in a 24-high row. The row is exactly as wide as the
            // text, which lets ConstraintsToContent read the text width through the row's fitting
            // size.
            _uploadedItemsView.AddConstraints(new[]
            {
                _uploadedItemsText.CenteredVertically(_uploadedItemsView),
                _uploadedItemsText.SameLeftAs(_uploadedItemsView),
                _uploadedItemsText.WithWidth(_maxWidth).Plus(-2 * _margin).OrLessThan(),
                _uploadedItemsText.WithHeight(18),

                _uploadedItemsView.SameWidthAs(_uploadedItemsText),
                _uploadedItemsView.WithHeight(_uploadedItemsHeight),
            });

            AddSubview(_uploadedItemsView);

            ///////////////////// BACKUP TO /////////////////////

            _backupToView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true
            };
            _backupToTextField = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
                Editable = false,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = _textColorSecondary2,
                Font = _fontSize8,
                Bordered = false,
                StringValue = Strings.clouddrive_desktop_schedules_item_tooltip_backupto,
                Identifier = "BackupItem_Tooltip_BackupTo"
            };

            _cloudPathStringAttributes = new NSStringAttributes
            {
                ForegroundColor = _textColorSecondary1,
                ParagraphStyle = new NSMutableParagraphStyle
                {
                    Alignment = NSTextAlignment.Left,
                    LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                },
                UnderlineColor = _textColorSecondary1,
                UnderlineStyle = (int)NSUnderlineStyle.Single,
                Font = _fontSize10,
            };
            _cloudPathTextField = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
                Editable = false,
                Bordered = false,
                Identifier = "BackupItem_Tooltip_PathInTheCloud"
            };

            _backupToView.AddSubview(_backupToTextField);
            _backupToView.AddSubview(_cloudPathTextField);
            // The 12-high label sits at the top and the 15-high path sits directly below it, for
            // 27 of the row's 28 points. The row width follows the path field, since that field is
            // the one that grows.
            _backupToView.AddConstraints(new[]
            {
                _backupToTextField.SameLeftAs(_backupToView),
                _backupToTextField.SameTopAs(_backupToView),
                _backupToTextField.WithHeight(12f),

                _cloudPathTextField.Below(_backupToTextField),
                _cloudPathTextField.SameLeftAs(_backupToView),
                _cloudPathTextField.WithHeight(15f),
                _cloudPathTextField.WithWidth(_maxWidth).Plus(-2 * _margin).OrLessThan(),

                _backupToView.SameWidthAs(_cloudPathTextField),
                _backupToView.WithHeight(_backupToHeight)
            });
            AddSubview(_backupToView);

            ///////////////////// DIVIDER /////////////////////

            _divider = new NSBox
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BoxType = NSBoxType.NSBoxCustom,
                BorderType = NSBorderType.LineBorder,
                BorderColor = Theme.Colors.Secondary5.GetNSColor(),
                FillColor = Theme.Colors.Secondary5.GetNSColor()
            };
            AddSubview(_divider);

            ///////////////////// IS AUTO UPLOAD ON OR OFF /////////////////////

            _autoUploadView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true
            };
            _autoUploadIsOnOffTextField = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
                Editable = false,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = _textColorSecondary1,
                Font = _fontSize12,
                Bordered = false,
                Identifier = "BackupItem_Tooltip_AutoUploadId"
            };

            _autoUploadView.AddSubview(_autoUploadIsOnOffTextField);
            // The row is wider than its text by 8 + 16 points, which reserves room to the right of
            // the text for an icon.
            _autoUploadView.AddConstraints(new[]
            {
                _autoUploadIsOnOffTextField.CenteredVertically(_autoUploadView).Plus(0),
                _autoUploadIsOnOffTextField.SameLeftAs(_autoUploadView),
                _autoUploadIsOnOffTextField.WithWidth(_maxWidth).Plus(-2 * _margin).OrLessThan(),
                _autoUploadIsOnOffTextField.WithHeight(20f),

                _autoUploadView.WithHeight(_autoUploadHeight),
                _autoUploadView.SameWidthAs(_autoUploadIsOnOffTextField).Plus(_spaceBetweenTextAndHelpIcon).Plus(_autoUploadIconSize)
            });
            AddSubview(_autoUploadView);

            ///////////////////// BASE VIEW /////////////////////

            AddConstraints(new[]
            {
                _uploadedItemsView.SameTopAs(this).Plus(_topMargin),
                _uploadedItemsView.SameLeftAs(this).Plus(_margin),

                _backupToView.Below(_uploadedItemsView).Plus(_verticalSpaceBetweenComponents),
                _backupToView.SameLeftAs(this).Plus(_margin),

                _divider.Below(_backupToView),
                _divider.SameLeftAs(this).Plus(_margin),
                _divider.SameRightAs(this).Plus(-_margin),
                _divider.WithHeight(2),

                _autoUploadView.Below(_divider).Plus(_verticalSpaceBetweenComponents),
                _autoUploadView.SameLeftAs(this).Plus(_margin),
            });

            // Gives the view a size right away, before any setter has been called.
            ConstraintsToContent();
        }

        /// <summary>
        /// Takes the largest fitting width among the listed rows and adds both side margins. For
        /// example, if the widest row fits in 200, the tooltip becomes 92 high and 216 wide.
        /// </summary>
        private void ConstraintsToContent()
        {
            float width = default;

            Array.ForEach(new[] { _uploadedItemsView, _backupToView, _uploadedItemsView, _autoUploadView }, view =>
            {
                width = (float)Math.Max(width, view.FittingSize.Width);
            });

            // The previous pair has to be removed first; if it stayed, the old and new width
            // constraints would both apply to the view at once.
            if (_contentConstraints != null)
            {
                RemoveConstraints(_contentConstraints);
            }

            _contentConstraints = new[]
            {
                this.WithHeight(_maxHeight),
                this.WithWidth(width).Plus((2 * _margin)),
            };

            AddConstraints(_contentConstraints);
        }

        /// <summary>
        /// Child views are disposed only when disposing is true. The references are set to null on
        /// either path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _uploadedItemsView?.Dispose();
                _uploadedItemsText?.Dispose();
                _backupToView?.Dispose();
                _backupToTextField?.Dispose();
                _cloudPathTextField?.Dispose();
                _divider?.Dispose();
                _autoUploadView?.Dispose();
                _autoUploadIsOnOffTextField?.Dispose();
            }
            _uploadedItemsView = null;
            _uploadedItemsText = null;
            _backupToView = null;
            _backupToTextField = null;
            _cloudPathStringAttributes = null;
            _cloudPathTextField = null;
            _divider = null;
            _autoUploadView = null;
            _autoUploadIsOnOffTextField = null;
            _contentConstraints = null;
            base.Dispose(disposing);
        }
    }
}
