/*
 * Builds a horizontal status row for one backup item: a backed-up icon, an upload-progress label,
 * an error icon with a failure count, and a last-updated time. The public update methods add or
 * remove each part as the state changes. Each of them runs under one lock and then calls
 * SortSubViews, which uses the ranks stored in _priority to put the row back in a fixed
 * left-to-right order, whatever position a view was inserted at. _lastPercentageCompleted and
 * _lastErrorCount remember the last values shown, so repeated values only refresh the text and
 * skip the layout work.
 */
using System.Linq;
using System.Collections.Generic;
using AppKit;
using DynamicData;
using Foundation;
using Amazon.CloudDrive.UI.Utilities;

using static Amazon.CloudDrive.Helpers.UIExtensions;
using static Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews
{
    public class ProgressInformationView : NSStackView
    {
        private NSImageView? _backedUpIcon;
        private NSTextField? _itemUploadProgress, _lastUpdateTime, _error;
        private NSView? _itemUploadProgressContainer, _lastUpdateTimeContainer;
        private NSImageView? _errorIcon;
        private NSView? _errorIconContainer;
        private NSView? _errorTextContainer;
        private NSLayoutConstraint[]? _errorIconConstraints;
        private NSLayoutConstraint[]? _errorTextConstraints;
        private NSLayoutConstraint[]? _lastUpdateTimeConstraints;
        /// <summary>
        /// Rank of each optional subview, from 0 (backed-up icon) to 4 (last-update time);
        /// SortSubViews arranges the row by these values.
        /// </summary>
        private Dictionary<NSView, int> _priority;
        private int _lastErrorCount;
        /// <summary>
        /// Starts at -1 so the first percentage update, even for 0, is never treated as a repeat
        /// and always inserts the progress label.
        /// </summary>
        private int _lastPercentageCompleted;
        /// <summary>
        /// Serializes the three update methods so their checks of Subviews and their add/remove
        /// steps don't interleave.
        /// </summary>
        private readonly object _lock = new();

        public ProgressInformationView()
        {
            _priority = [];
            _lastErrorCount = 0;
            _lastPercentageCompleted = -1;
            Initialize();
        }

        /// <summary>
        /// Reads and writes the label directly without taking _lock; the value still shows only
        /// while the container is in the row.
        /// </summary>
        public string LastUpdateTimeText
        {
            get
            {
                return _lastUpdateTime.StringValue;
            }

            set
            {
                _lastUpdateTime.StringValue = value;
            }
        }

        /// <summary>
        /// The Subviews.Contains checks make repeated calls with the same flag do nothing, so
        /// constraints are never added twice.
        /// </summary>
        public void ToggleLastUpdatedInformation(bool shouldShow)
        {
            lock (_lock)
            {
                if (shouldShow && !Subviews.Contains(_lastUpdateTimeContainer))
                {
                    AddView(_lastUpdateTimeContainer!, NSStackViewGravity.Leading);
                    // The label is capped at 150 points wide and sits 2 points above the
                    // container's bottom. The container takes the label's width, so the stack view
                    // sizes that slot to fit the text.
                    _lastUpdateTimeConstraints =
                    [
                    _lastUpdateTime.WithWidth(150).OrLessThan(),
                    _lastUpdateTime.SameBottomAs(_lastUpdateTimeContainer!).Plus(-2),
                    _lastUpdateTimeContainer!.SameWidthAs(_lastUpdateTime)
                    ];
                    _lastUpdateTimeContainer!.AddConstraints(_lastUpdateTimeConstraints);
                    SortSubViews();
                }
                else if (!shouldShow && Subviews.Contains(_lastUpdateTimeContainer))
                {
                    RemoveView(_lastUpdateTimeContainer!);
                    // Dropping the stored constraints on removal means showing the view again
                    // creates a fresh set instead of stacking duplicates.
                    _lastUpdateTimeContainer!.RemoveConstraints(_lastUpdateTimeConstraints!);
                    SortSubViews();
                }
            }
        }

        /// <summary>
        /// Text is chosen before the repeat check, so pausing or resuming at the same percentage
        /// still changes the label. At exactly 100 the complete text wins even when paused: for
        /// example (100, true) shows the complete text, (40, true) shows the paused format with 40,
        /// and (40, false) shows the uploaded format with 40 followed by "...".
        /// </summary>
        public void UpdatePercentageInformation(int percentageCompleted, bool paused)
        {
            lock (_lock)
            {
                string percentageFormat = string.Format(clouddrive_desktop_percentuploadedformat, percentageCompleted) + "...";
                string percentageFormatComplete = clouddrive_desktop_complete;
                string percentageFormatPaused = string.Format(clouddrive_desktop_paused_on_text, percentageCompleted);

                _itemUploadProgress.StringValue =
                    percentageCompleted == 100 ? percentageFormatComplete : paused ? percentageFormatPaused : percentageFormat;

                // Percentage unchanged, so the row layout is already correct and only the text
                // needed refreshing.
                if (_lastPercentageCompleted == percentageCompleted)
                {
                    return;
                }

                _lastPercentageCompleted = percentageCompleted;


                // This branch runs only once, because nothing here removes the progress container.
                // As a result, its constraints, including the height added on the stack view
                // itself, are created once.
                if (!Subviews.Contains(_itemUploadProgressContainer!))
                {
                    // Places the label just after the backed-up icon when the icon is showing;
                    // SortSubViews corrects the order in any case.
                    var index = Subviews.Contains(_backedUpIcon!) ? 1 : 0;
                    InsertView(_itemUploadProgressContainer!, (nuint)index, NSStackViewGravity.Leading);

                    this.AddConstraints(
                    [
                        _itemUploadProgressContainer!.WithHeight(16)
                    ]);

                    _itemUploadProgressContainer.AddConstraints(
                    [
                        _itemUploadProgress.SameLeftAs(_itemUploadProgressContainer!),
                        _itemUploadProgress.SameBottomAs(_itemUploadProgressContainer!).Plus(2),
                        _itemUploadProgress.WithHeight(16),
                        _itemUploadProgressContainer!.SameWidthAs(_itemUploadProgress)
                    ]);
                }

                // The backed-up icon is shown only at exactly 100%, so a drop from 100 to a lower
                // value hides it again.
                if (percentageCompleted < 100 && Subviews.Contains(_backedUpIcon))
                {
                    RemoveView(_backedUpIcon);
                }
                else if (percentageCompleted == 100 && !Subviews.Contains(_backedUpIcon))
                {
                    InsertView(_backedUpIcon, 0, NSStackViewGravity.Leading);
                }

                SortSubViews();
            }
        }

        /// <summary>
        /// Chooses the singular format for exactly one failure and the plural one otherwise,
        /// including zero.
        /// </summary>
        public void UpdateErrorInformation(int failedCount)
        {
            lock (_lock)
            {
                string errorFormat = failedCount == 1 ?
                    string.Format(clouddrive_desktop_statuspopup_stats_error, failedCount) :
                    string.Format(clouddrive_desktop_statuspopup_stats_errors, failedCount);

                // Parentheses are removed from the formatted resource text before it is shown.
                errorFormat = errorFormat.Replace("(", "").Replace(")", "");

                _error.StringValue = errorFormat;

                // _lastErrorCount starts at 0, so an initial call with 0 returns here and the
                // error views, which are not yet in the row, stay hidden.
                if (_lastErrorCount == failedCount)
                {
                    return;
                }

                _lastErrorCount = failedCount;

                // The icon and text containers are always added and removed together, so checking
                // for the text container alone tells whether both are shown.
                if (failedCount == 0 && Subviews.Contains(_errorTextContainer))
                {
                    RemoveView(_errorTextContainer!);
                    RemoveView(_errorIconContainer!);
                    _errorIconContainer!.RemoveConstraints(_errorIconConstraints!);
                    _errorTextContainer!.RemoveConstraints(_errorTextConstraints!);
                }
                else if (failedCount > 0 && !Subviews.Contains(_errorTextContainer))
                {
                    // Starts the icon right after the progress label and puts the text one
                    // position later. SortSubViews then moves both to their ranked places.
                    var insertionIndex = Subviews.IndexOf(_itemUploadProgressContainer!);
                    var newIndex = insertionIndex + 1;
                    InsertView(_errorIconContainer!, (nuint)newIndex, NSStackViewGravity.Leading);
                    InsertView(_errorTextContainer!, (nuint)newIndex + 1, NSStackViewGravity.Leading);
                    // The exclamation icon is fixed at 10×10 and raised 2 points from its
                    // container's bottom. The container takes the icon's width.
                    _errorIconConstraints =
                    [
                        _errorIcon.WithHeight(10),
                        _errorIcon.WithWidth(10),
                        _errorIcon.SameBottomAs(_errorIconContainer).Plus(-2),
                        _errorIconContainer.SameWidthAs(_errorIcon)

                    ];

                    _errorIconContainer!.AddConstraints(_errorIconConstraints);

                    // The count text is capped at 100 points wide. As with the other labels, the
                    // container follows the text's width so the stack view spaces it correctly.
                    _errorTextConstraints =
                    [
                        _error.WithWidth(100).OrLessThan(),
                        _error.SameBottomAs(_errorTextContainer).Plus(-2),
                        _errorTextContainer!.SameWidthAs(_error)
                    ];

                    _errorTextContainer.AddConstraints(_errorTextConstraints);
                }

                SortSubViews();
            }
        }

        /// <summary>
        /// Builds every subview once but adds none of them to the row. The public update methods
        /// decide which ones appear, so a new view starts empty.
        /// </summary>
        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            WantsLayer = true;
            Orientation = NSUserInterfaceLayoutOrientation.Horizontal;
            Spacing = 4;
            // Bottom alignment lines up the items of different heights (16-point icon,
            // 11/10/9-point fonts) along their lower edges.
            Alignment = NSLayoutAttribute.Bottom;

            _backedUpIcon = new NSImageView
            {
                Image = Images.Assets[ImageType.CloudBackedUp],
                ImageAlignment = NSImageAlignment.Center,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = @"BackupView_CloudBackedUp_Icon",
                ImageScaling = NSImageScale.ProportionallyUpOrDown
            };

            _backedUpIcon.WidthAnchor.ConstraintEqualTo(16).Active = true;
            _backedUpIcon.HeightAnchor.ConstraintEqualTo(16).Active = true;

            _itemUploadProgress = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = @"BackupView_UploadProgress_Text",
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                WantsLayer = true,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = PrimaryTextColor,
                Font = GetEmberFontOrDefault(11, FontWeight.Regular)
            };

            // The very low horizontal compression resistance lets this label shrink first when the
            // row runs out of width, and the middle-truncating line break shortens it from the
            // middle.
            _itemUploadProgress.SetContentCompressionResistancePriority(1f, NSLayoutConstraintOrientation.Horizontal);

            _itemUploadProgressContainer = new NSView { TranslatesAutoresizingMaskIntoConstraints = false };
            _itemUploadProgressContainer.AddSubview(_itemUploadProgress);

            _lastUpdateTime = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = @"BackupView_LastUpdateTime_Text",
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                WantsLayer = true,
                Alignment = NSTextAlignment.Left,
                TextColor = Theme.Colors.Primary.GetNSColor(102),
                Font = GetEmberFontOrDefault(10, FontWeight.Regular),
                StringValue = string.Empty
            };

            _lastUpdateTimeContainer = new NSView() { TranslatesAutoresizingMaskIntoConstraints = false };
            _lastUpdateTimeContainer.AddSubview(_lastUpdateTime);

            _error = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = @"BackupView_ErrorCount_Text",
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                WantsLayer = true,
                Alignment = NSTextAlignment.Left,
                TextColor = Theme.Colors.WarningSmallText.GetNSColor(255),
                Font = GetEmberFontOrDefault(9, FontWeight.Regular),
                StringValue = string.Empty
            };

            _errorTextContainer = new NSView { TranslatesAutoresizingMaskIntoConstraints = false, WantsLayer = true };
            _errorTextContainer.AddSubview(_error);

            _errorIcon = new NSImageView
            {
                Image = Images.Assets[ImageType.ErrorExclamationMark],
                ImageAlignment = NSImageAlignment.Center,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = @"BackupView_ErrorIcon_Item",
                ImageScaling = NSImageScale.ProportionallyUpOrDown,
                WantsLayer = true
            };

            _errorIconContainer = new NSView { TranslatesAutoresizingMaskIntoConstraints = false, WantsLayer = true };
            _errorIconContainer.AddSubview(_errorIcon);


            // The ranks set here decide the final order: backed-up icon, progress, error text,
            // error icon, last-update time.
            if (_backedUpIcon is not null)
            {
                _priority.Add(_backedUpIcon, 0);
            }

            if (_itemUploadProgressContainer is not null)
            {
                _priority.Add(_itemUploadProgressContainer, 1);
            }

            if (_errorTextContainer is not null)
            {
                _priority.Add(_errorTextContainer, 2);
            }

            if (_errorIconContainer is not null)
            {
                _priority.Add(_errorIconContainer, 3);
            }

            if (_lastUpdateTimeContainer is not null)
            {
                _priority.Add(_lastUpdateTimeContainer, 4);
            }
        }

        /// <summary>
        /// Scans neighbouring pairs and does a full sort only when it finds one out of rank order,
        /// so an already ordered row is left untouched. For example, [progress(1), backedUpIcon(0)]
        /// has 1 &gt; 0 at i = 1, which triggers the sort and gives [backedUpIcon, progress].
        /// </summary>
        private void SortSubViews()
        {
            for (int i = 1; i < Subviews.Length; ++i)
            {
                // Views missing from _priority are skipped by this check, but inside the
                // comparator TryGetValue leaves their rank at 0.
                bool viewAPresent = _priority.TryGetValue(Subviews[i - 1], out int viewAPriority);
                bool viewBPresent = _priority.TryGetValue(Subviews[i], out int viewBPriority);

                if (viewAPresent && viewBPresent && viewAPriority > viewBPriority)
                {
                    SortSubviews((viewA, viewB) =>
                    {
                        _priority.TryGetValue(viewA, out int priorityA);
                        _priority.TryGetValue(viewB, out int priorityB);

                        // A higher or equal rank on the left is reported as Descending, which
                        // places viewA after viewB. Equal ranks never report Same.
                        return (priorityA >= priorityB) ? NSComparisonResult.Descending : NSComparisonResult.Ascending;
                    });

                    // One full sort fixes the whole row, so the rest of the scan isn't needed.
                    break;
                }
            }
        }


        /// <summary>
        /// Child views are disposed only on an explicit dispose; the fields and stored constraint
        /// arrays are cleared in either case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _backedUpIcon?.Dispose();
                _itemUploadProgress?.Dispose();
                _itemUploadProgressContainer?.Dispose();
                _lastUpdateTime?.Dispose();
                _error?.Dispose();
                _errorIcon?.Dispose();
                _errorIconContainer?.Dispose();
                _errorTextContainer?.Dispose();
                _lastUpdateTimeContainer?.Dispose();
            }

            _backedUpIcon = null;
            _itemUploadProgress = null;
            _itemUploadProgressContainer = null;
            _lastUpdateTime = null;
            _error = null;
            _errorIcon = null;
            _errorIconContainer = null;
            _errorIconConstraints = null;
            _errorTextConstraints = null;
            _lastUpdateTimeConstraints = null;

            base.Dispose(disposing);
        }
    }
}
