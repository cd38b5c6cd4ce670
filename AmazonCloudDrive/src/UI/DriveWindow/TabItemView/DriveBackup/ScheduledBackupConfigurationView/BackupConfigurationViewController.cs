/*
 * Builds the AppKit form for configuring one scheduled backup and binds it both ways to a
 * BackupConfigurationViewModel and its BackupItem. The constructor creates the root view and lays
 * out the header, the configuration rows and the footer in that fixed order. It then wires
 * reactive subscriptions that push model changes into the labels, checkboxes and the Save button.
 * Checkbox and radio button events write straight into BackupItem, except the auto-upload
 * checkbox, which is copied into Interval.Option only when Save is pressed. Cancel and Save
 * publish a ConfigureBackupActionIntent, and the two folder buttons open a local folder dialog or
 * a cloud folder picker sheet. Dispose releases the views, the view model and the subscriptions
 * held in one CompositeDisposable.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.DriveWindow.PickerViews;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.Utilities;
using CoreGraphics;
using ReactiveUI;
using Splat;
using Foundation;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.ScheduledBackupConfigurationView
{
    /// <summary>
    /// Controller whose whole UI is built in code with Auto Layout. Every control is kept in a
    /// field so that WireEvents, the radio button handler and Dispose can reach it after layout has
    /// run.
    /// </summary>
    public sealed class BackupConfigurationViewController : NSViewController
    {
        /// <summary>
        /// Outer inset, in points, between the rows and the view edges, and the vertical gap
        /// between rows. The header uses half of it, 15 points, for its side insets.
        /// </summary>
        private const float Margin = 30f;
        /// <summary>
        /// Horizontal gap between each row's caption label and the control to its right.
        /// </summary>
        private const float Spacing = 10f;
        /// <summary>
        /// Owned by this controller: Dispose disposes it together with the views.
        /// </summary>
        private readonly BackupConfigurationViewModel _backupConfigurationViewModel;
        private readonly IDialogService _dialogService;
        private readonly IAllowedScheduleFolderStrategy _allowedFolderStrategy;
        /// <summary>
        /// Holds every subscription made in WireEvents and in ChooseCloudPath. It is created in
        /// WireEvents and disposed and set to null in Dispose.
        /// </summary>
        private CompositeDisposable _scope;
        /// <summary>
        /// Taken from the Splat service locator rather than passed in. Only its
        /// EnableCXUploadSimplification flag is read, to decide whether the auto-upload row is laid
        /// out and whether Save writes the interval option.
        /// </summary>
        private DriveWindowViewModel _driveWindowViewModel;

        private NSView? _headerView;
        private NSBox? _headerDivider;
        private NSTextField? _headerLabel;

        private NSTextField? _selectBackupFolderLabel;
        private NSTextField? _selectedBackupPathText;
        private NSButton? _selectBackupFolderButton;

        private NSTextField? _selectDestinationFolderLabel;
        private NSTextField? _selectedDestinationPathText;
        private NSButton? _selectDestinationFolderButton;

        private NSTextField? _selectContentFilterLabel;
        private NSSegmentedControl? _contentFilterSegmentedControl;

        private NSTextField? _fileNameConflictResolutionLabel;
        private CustomRadioButton? _fileNameConflictSaveAsNewButton;
        private CustomRadioButton? _fileNameConflictIgnoreButton;
        private CustomRadioButton? _fileNameConflictReplaceButton;
        private CustomRadioButton? _fileNameConflictAskMeEveryTimeButton;

        private NSView? _dedupePhotosVideosContainer;
        private NSButton? _dedupePhotosVideosCheckboxControl;
        private NSTextField? _dedupePhotosVideosTitle;
        private NSTextField? _dedupePhotosVideosSubtitle;

        private CustomCheckbox? _backupPhotosCheckbox;
        private CustomCheckbox? _backupVideosCheckbox;
        private NSView? _checkboxContentFilterContainer;

        /// <summary>
        /// Auto-upload row. It is always built, but it is added to the view tree only when
        /// EnableCXUploadSimplification is set, so these fields can hold views that are never on
        /// screen.
        /// </summary>
        private NSView? _autoUploadContainer;
        private NSButton? _autoUploadCheckboxControl;
        private NSTextField? _autoUploadTitle;
        private NSTextField? _autoUploadSubtitle;

        private NSBox? _contentFilterDivider;

        private NSView? _footerView;
        private NSBox? _footerDivider;
        private NSButton? _cancelButton;
        private NSButton? _saveButton;

        public BackupConfigurationViewController(
            BackupConfigurationViewModel backupConfigurationViewModel,
            IDialogService dialogService,
            IAllowedScheduleFolderStrategy allowedFolderStrategy,
            IEventService eventService
        )
        {
            // Each of the four arguments is checked up front, so a missing dependency fails at
            // construction rather than later inside a layout step or an event handler.
            if (backupConfigurationViewModel == null)
                throw new ArgumentNullException(nameof(backupConfigurationViewModel));
            if (dialogService == null)
                throw new ArgumentNullException(nameof(dialogService));
            if (allowedFolderStrategy == null)
                throw new ArgumentNullException(nameof(allowedFolderStrategy));
            if (eventService == null)
                throw new ArgumentNullException(nameof(eventService));

            // Resolved before Initialize because both CreateAvoidDuplicatesFieldBelow and
            // WireEvents read its flag.
            _driveWindowViewModel = Locator.Current.GetService<DriveWindowViewModel>();
            _backupConfigurationViewModel = backupConfigurationViewModel;
            _dialogService = dialogService;
            _allowedFolderStrategy = allowedFolderStrategy;

            // The root view must exist before Initialize, because every Create method adds its
            // subviews and constraints to View. Autoresizing-mask translation is off so that the
            // host sizes this view through constraints.
            View = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(BackupConfigurationViewController)
            };

            // Layout runs before WireEvents so that every subscription finds its control already
            // created. The StartWith subscriptions then fill the path labels at once.
            Initialize();
        }

        private void Initialize()
        {
            CreateAndAddView();
            WireEvents();
        }

        private void CreateAndAddView()
        {
            // The order matters. The configuration rows hang below the header view and align with
            // the header label. The footer's top constraint refers to the last radio button, which
            // exists only after CreateAndAddConfigurationView has run.
            CreateAndAddHeaderView();
            CreateAndAddConfigurationView();
            CreateAndAddFooterView();
        }

        private void CreateAndAddHeaderView()
        {
            // Plain container for a centered bold title with a 1-point divider under it. The
            // container's bottom is the divider's bottom.
            _headerView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_headerView"
            };

            _headerDivider = new NSBox(CGRect.Empty)
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                FillColor = NSColor.Black,
                BorderColor = UIExtensions.DividerColor,
                BorderType = NSBorderType.LineBorder,
                BoxType = NSBoxType.NSBoxCustom,
                Identifier = "_headerDivider"
            };

            // The title is read once from the view model and is not bound, so it stays fixed for
            // the life of the controller.
            _headerLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = _backupConfigurationViewModel.BackupConfigurationHeader,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = UIExtensions.GetEmberFontOrDefault(size: 16f, weight: UIExtensions.FontWeight.Bold),
                TextColor = UIExtensions.PrimaryTextColor,
                Alignment = NSTextAlignment.Center,
                Identifier = "BackupView_SettingsHeader_Text"
            };
            // Middle truncation, together with compression resistance lowered to 250, lets a long
            // title shrink between its 15-point side insets instead of pushing the layout wider.
            // The greater-or-equal and less-or-equal edge constraints bound it, while
            // CenteredHorizontally keeps it in the middle.
            _headerLabel.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            _headerLabel.SetContentCompressionResistancePriority(250f, NSLayoutConstraintOrientation.Horizontal);

            _headerView.AddSubview(_headerDivider);
            _headerView.AddSubview(_headerLabel);
            View.AddSubview(_headerView);

            // Vertically the title sits 18 points below the header top, the 1-point divider 12
            // points below the title, and the divider's bottom is the header's bottom. The header
            // height is therefore the title's height plus 31 (18 + 12 + 1).
            View.AddConstraints(
                // _headerView
                _headerView.SameLeadingAs(View),
                _headerView.SameTrailingAs(View),
                _headerView.SameTopAs(View),

                // _headerLabel
                _headerLabel.SameTopAs(_headerView).Plus(18),
                _headerLabel.CenteredHorizontally(_headerView),
                _headerLabel.SameLeadingAs(_headerView).OrGreaterThan().Plus(Margin / 2),
                _headerLabel.SameTrailingAs(_headerView).OrLessThan().Plus(-(Margin / 2)),

                // _headerDivider
                _headerDivider.Below(_headerLabel).Plus(12),
                _headerDivider.SameBottomAs(_headerView),
                _headerDivider.SameLeadingAs(_headerView).Plus(Margin / 2),
                _headerDivider.SameTrailingAs(_headerView).Plus(-(Margin / 2)),
                _headerDivider.WithHeight(1)
            );
        }

        private void CreateAndAddFooterView()
        {
            // Footer container for Cancel and Save, right-aligned, with a divider above them. It
            // is pinned to the bottom of the view.
            _footerView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_footerView"
            };

            _footerDivider = new NSBox(CGRect.Empty)
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                FillColor = NSColor.Black,
                BorderColor = UIExtensions.DividerColor,
                BorderType = NSBorderType.LineBorder,
                BoxType = NSBoxType.NSBoxCustom,
                Identifier = "_footerDivider"
            };

            _cancelButton = new CapsuleButtonTertiary
            {
                Title = Strings.clouddrive_desktop_cancel,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_SettingsCancel_Button"
            };
            _cancelButton.KeyEquivalent = "\x1b"; // Allow cancel/escape key to trigger action

            // Save starts disabled. In WireEvents, only the combined path-and-filter check turns
            // it on.
            _saveButton = new CapsuleButtonPrimary
            {
                Title = Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_savebuttontitle,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Enabled = false,
                Identifier = "BackupView_SettingsSave_Button"
            };
            _saveButton.KeyEquivalent = "\r"; // Allow keyboard enter to trigger action

            _footerView.AddSubview(_footerDivider);
            _footerView.AddSubview(_cancelButton);
            _footerView.AddSubview(_saveButton);
            View.AddSubview(_footerView);

            // The footer's top must be at least 16 points below the "ask me every time" radio
            // button. Save sits 15 points from the trailing edge and 24 above the bottom, and
            // Cancel sits 10 points to its left. The divider lies 18 points above Save and is
            // inset 15 points on each side.
            View.AddConstraints(
                // _footerView
                _footerView.Below(_fileNameConflictAskMeEveryTimeButton).OrGreaterThan().Plus(16),
                _footerView.SameLeadingAs(View),
                _footerView.SameTrailingAs(View),
                _footerView.SameBottomAs(View),

                // _saveButton
                _saveButton.SameTrailingAs(_footerView).Plus(-15),
                _saveButton.SameBottomAs(_footerView).Plus(-24),

                // _cancelButton
                _cancelButton.ToTheLeftOf(_saveButton).Plus(-10),
                _cancelButton.CenteredVertically(_saveButton),

                // _footerDivider
                _footerDivider.Above(_saveButton).Plus(-18),
                _footerDivider.SameTopAs(_footerView),
                _footerDivider.SameLeadingAs(_footerView).Plus(15),
                _footerDivider.SameTrailingAs(_footerView).Plus(-15),
                _footerDivider.WithHeight(1)
            );
        }

        private void CreateAndAddConfigurationView()
        {
            // Rows are chained from top to bottom. Each Create method takes the view above it and
            // returns the view the next row hangs below. The two path rows return their path text
            // fields, and the filter and duplicates rows return their containers.
            var nSView = CreateBackupFolderFieldBelow(_headerView);
            var backupFolderField = CreateBackupDestinationFieldBelow(nSView);
            var contentFilterField = CreateContentFilterFieldBelow(backupFolderField);
            var avoidDuplicateContent = CreateAvoidDuplicatesFieldBelow(contentFilterField);
            CreateConflictResolutionFieldBelow(avoidDuplicateContent);
        }

        /// <summary>
        /// Backup folder row: a caption, the path text and a change button. The path text spans the
        /// same horizontal extent as the header title, and the caption sits Spacing to its left.
        /// Both the caption and the button are centered vertically on the path text, and the button
        /// is only kept inside the trailing margin.
        /// </summary>
        private NSView CreateBackupFolderFieldBelow(NSView viewAbove)
        {
            _selectBackupFolderLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_backupconfiguration_backupfolderpathtitle,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = UIExtensions.GetEmberFontOrDefault(size: 14f, weight: UIExtensions.FontWeight.Regular),
                TextColor = UIExtensions.PrimaryTextColor,
                Identifier = "BackupView_SettingsFolderLabel_Text"
            };

            // No string is set here. The Path subscription in WireEvents fills both the text and
            // the tooltip, starting with the current value.
            _selectedBackupPathText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Highlighted = false,
                Bezeled = false,
                Font = UIExtensions.GetEmberFontOrDefault(size: 14f, weight: UIExtensions.FontWeight.Regular),
                TextColor = UIExtensions.LightFontColor,
                Identifier = "BackupView_SettingsBackupPath_Text"
            };
            _selectedBackupPathText.Cell.BackgroundColor = NSColor.Clear;
            _selectedBackupPathText.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            // Lower compression resistance plus middle truncation keeps both the start and the end
            // of a long path visible, rather than widening the layout.
            _selectedBackupPathText.SetContentCompressionResistancePriority(250f, NSLayoutConstraintOrientation.Horizontal);

            _selectBackupFolderButton = new CapsuleButtonTertiary
            {
                Title = Strings.clouddrive_desktop_backupconfiguration_selectbackupfolder_button,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_SettingsChangeFolderPath_Button"
            };
            _selectBackupFolderButton.Cell.BackgroundColor = NSColor.White;

            View.AddSubview(_selectBackupFolderLabel);
            View.AddSubview(_selectedBackupPathText);
            View.AddSubview(_selectBackupFolderButton);

            View.AddConstraints(
                _selectedBackupPathText.Below(viewAbove).Plus(Margin),
                _selectedBackupPathText.SameLeadingAs(_headerLabel),
                _selectedBackupPathText.SameTrailingAs(_headerLabel),

                _selectBackupFolderLabel.ToTheLeftOf(_selectedBackupPathText).Plus(-Spacing),
                _selectBackupFolderLabel.SameLeadingAs(View).OrGreaterThan().Plus(Margin),
                _selectBackupFolderLabel.CenteredVertically(_selectedBackupPathText),

                _selectBackupFolderButton.CenteredVertically(_selectedBackupPathText),
                _selectBackupFolderButton.SameTrailingAs(View).OrLessThan().Plus(-Margin)
            );

            return _selectedBackupPathText;
        }

        /// <summary>
        /// Destination row. It mirrors the backup folder row but is filled from the view model's
        /// CloudPath. Its caption is right-aligned, and the content filter container's leading edge
        /// is tied to this caption's trailing edge. The rows below inherit that alignment through
        /// the container.
        /// </summary>
        private NSView CreateBackupDestinationFieldBelow(NSView viewAbove)
        {
            _selectDestinationFolderLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_backupconfiguration_backupdestinationtitle,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = UIExtensions.GetEmberFontOrDefault(size: 14f, weight: UIExtensions.FontWeight.Regular),
                TextColor = UIExtensions.PrimaryTextColor,
                Alignment = NSTextAlignment.Right,
                Identifier = "BackupView_SettingsDestinationFolder_Text"
            };

            _selectedDestinationPathText = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Highlighted = false,
                Bezeled = false,
                Font = UIExtensions.GetEmberFontOrDefault(size: 14f, weight: UIExtensions.FontWeight.Regular),
                TextColor = UIExtensions.LightFontColor,
                Identifier = "BackupView_SettingsDestinationPath_Text"
            };
            _selectedDestinationPathText.Cell.BackgroundColor = NSColor.White;
            _selectedDestinationPathText.SetContentCompressionResistancePriority(250f, NSLayoutConstraintOrientation.Horizontal);
            _selectedDestinationPathText.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

            _selectDestinationFolderButton = new CapsuleButtonTertiary
            {
                Title = Strings.clouddrive_desktop_backupconfiguration_selectbackupdestination_button,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_SettingsDestinationFolder_Button"
            };
            _selectDestinationFolderButton.Cell.BackgroundColor = NSColor.White;

            View.AddSubview(_selectDestinationFolderLabel);
            View.AddSubview(_selectedDestinationPathText);
            View.AddSubview(_selectDestinationFolderButton);

            View.AddConstraints(
                // _selectedDestinationPathText
                _selectedDestinationPathText.Below(viewAbove).Plus(Margin),
                _selectedDestinationPathText.SameTrailingAs(_headerLabel),
                _selectedDestinationPathText.SameLeadingAs(_headerLabel),

                _selectDestinationFolderLabel.ToTheLeftOf(_selectedDestinationPathText).Plus(-Spacing),
                _selectDestinationFolderLabel.SameLeadingAs(View).OrGreaterThan().Plus(Margin),
                _selectDestinationFolderLabel.CenteredVertically(_selectedDestinationPathText),

                _selectDestinationFolderButton.CenteredVertically(_selectedDestinationPathText),
                _selectDestinationFolderButton.SameTrailingAs(View).OrLessThan().Plus(-Margin)
            );

            return _selectedDestinationPathText;
        }

        /// <summary>
        /// Content filter row: photos and videos checkboxes side by side in a container 24 points
        /// high. The container's width stays between 320 and 700 points. Its leading edge equals
        /// the destination caption's trailing edge plus a constant of -24, and the duplicates and
        /// conflict rows reuse this leading edge.
        /// </summary>
        private NSView CreateContentFilterFieldBelow(NSView viewAbove)
        {
            _checkboxContentFilterContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_ContentFilter_Container"
            };

            _backupPhotosCheckbox = new CustomCheckbox
            {
                Title = Strings.clouddrive_desktop_upload_settings_backup_photos_checkbox,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_BackupPhotos_Checkbox"
            };
            _backupVideosCheckbox = new CustomCheckbox
            {
                Title = Strings.clouddrive_desktop_upload_settings_backup_videos_checkbox,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_BackupVideos_Checkbox"
            };

            {
                // Maps the stored ContentFilter onto the two checkboxes. Everything has no
                // checkbox form here, so it is rewritten to PhotosAndVideo, both in the local
                // variable and on the item, before the states are set. For example, Everything
                // turns both boxes on, and Videos turns on only the videos box.
                var filter = _backupConfigurationViewModel.BackupItem.ContentFilter;

                if (filter == ContentFilter.Everything)
                {
                    filter = ContentFilter.PhotosAndVideo;
                    // This write happens during layout, before WireEvents runs. As a result, the
                    // dedupe row's Hidden flag and the ContentFilter StartWith value built later
                    // already see PhotosAndVideo rather than Everything.
                    _backupConfigurationViewModel.BackupItem.ContentFilter = ContentFilter.PhotosAndVideo;
                }

                // Whether it's "Photos only" or "Photos and Videos", it supports backup photos...
                _backupPhotosCheckbox.State = filter switch
                {
                    ContentFilter.Photos or
                    ContentFilter.PhotosAndVideo => NSCellStateValue.On,
                    _ => NSCellStateValue.Off
                };
                // Whether it's "Videos only" or "Photos and Videos", it supports backup video...
                _backupVideosCheckbox.State = (filter == ContentFilter.PhotosAndVideo ||
                                              filter == ContentFilter.Videos)
                    ? NSCellStateValue.On : 
                    NSCellStateValue.Off;
            }

            // The container goes into View first so that the constraints below can relate it to
            // viewAbove and to the destination caption. Those constraints are added to View, while
            // the checkbox constraints are added to the container.
            View.AddSubview(_checkboxContentFilterContainer!);
            _checkboxContentFilterContainer!.AddSubview(_backupPhotosCheckbox);
            _checkboxContentFilterContainer!.AddSubview(_backupVideosCheckbox);

            var containerConstraints = new[]
            {
                _checkboxContentFilterContainer!.Below(viewAbove).Plus(Margin),
                NSLayoutConstraint.Create(_checkboxContentFilterContainer, NSLayoutAttribute.Width, NSLayoutRelation.GreaterThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1f, 320f),
                NSLayoutConstraint.Create(_checkboxContentFilterContainer, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1f, 700f),
                NSLayoutConstraint.Create(_checkboxContentFilterContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _selectDestinationFolderLabel, NSLayoutAttribute.Trailing, 1f, -24f),
                NSLayoutConstraint.Create(_checkboxContentFilterContainer, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 24f)
            };

            View.AddConstraints(containerConstraints);

            // The photos checkbox sits at the container's leading edge and the videos checkbox 41
            // points after it, both centered vertically. The videos trailing edge is only bounded
            // by the container's trailing edge, so a short pair of titles leaves space on the
            // right.
            var innerConstraints = new[]
            {
                NSLayoutConstraint.Create(_backupPhotosCheckbox, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _checkboxContentFilterContainer, NSLayoutAttribute.Leading, 1f, 0),
                NSLayoutConstraint.Create(_backupPhotosCheckbox, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _checkboxContentFilterContainer, NSLayoutAttribute.CenterY, 1f, 0),
                NSLayoutConstraint.Create(_backupVideosCheckbox, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _backupPhotosCheckbox, NSLayoutAttribute.Trailing, 1f, 41),
                NSLayoutConstraint.Create(_backupVideosCheckbox, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _checkboxContentFilterContainer, NSLayoutAttribute.CenterY, 1f, 0),
                NSLayoutConstraint.Create(_backupVideosCheckbox, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, _checkboxContentFilterContainer, NSLayoutAttribute.Trailing, 1f, 0)
            };
            _backupPhotosCheckbox.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            _backupVideosCheckbox.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

            _backupPhotosCheckbox.Cell.UsesSingleLineMode = false;
            _backupVideosCheckbox.Cell.UsesSingleLineMode = false;

            _checkboxContentFilterContainer!.AddConstraints(innerConstraints);

            // Both checkboxes call the same method, which reads both states. The item therefore
            // always receives the pair as it stands after the click, not just the box that
            // changed.
            _backupPhotosCheckbox.Activated += delegate
            {
                UpdateContentFilter(_backupPhotosCheckbox, _backupVideosCheckbox);
            };

            _backupVideosCheckbox.Activated += delegate    
            {
                UpdateContentFilter(_backupPhotosCheckbox, _backupVideosCheckbox);
            };

            return _checkboxContentFilterContainer!;
        }

        /// <summary>
        /// Writes both checkbox states into IsPhotosSelected and IsVideosSelected, then reads the
        /// same properties back into the checkboxes. The read-back makes the boxes show whatever
        /// the item holds after the assignments, so any adjustment made by the item's setters
        /// appears on screen.
        /// </summary>
        private void UpdateContentFilter(CustomCheckbox photosCheckbox, CustomCheckbox videosCheckbox)
        {
            var item = _backupConfigurationViewModel.BackupItem;
            item.IsPhotosSelected = photosCheckbox.State == NSCellStateValue.On;
            item.IsVideosSelected = videosCheckbox.State == NSCellStateValue.On;
            photosCheckbox.State = item.IsPhotosSelected ? NSCellStateValue.On : NSCellStateValue.Off;
            videosCheckbox.State = item.IsVideosSelected ? NSCellStateValue.On : NSCellStateValue.Off;
        }

        /// <summary>
        /// Conflict resolution row: a caption and four radio buttons stacked in their own
        /// container. Every button targets the exported
        /// FileNameConflictResolution_RadioButton_Clicked: selector, and that handler does the
        /// mutual exclusion and writes the item.
        /// </summary>
        private void CreateConflictResolutionFieldBelow(NSView viewAbove)
        {
            _fileNameConflictResolutionLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_upload_settings_file_name_conflicts_title,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = UIExtensions.GetEmberFontOrDefault(size: 14f, weight: UIExtensions.FontWeight.Regular),
                TextColor = UIExtensions.PrimaryTextColor,
                Identifier = "BackupView_FileNameConflictResolution_Text"
            };

            var buttonContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            // This selector string must match the Export attribute on
            // FileNameConflictResolutionRadioButtonClicked. Target = this makes the runtime send
            // the action to this controller.
            _fileNameConflictSaveAsNewButton = new CustomRadioButton
            {
                Title = Strings.clouddrive_desktop_upload_settings_file_name_conflicts_auto_rename_option,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_FileNameConflictResolution_SaveAsNew_RadioButton",
                Action = new ObjCRuntime.Selector("FileNameConflictResolution_RadioButton_Clicked:"),
                Target = this
            };

            _fileNameConflictIgnoreButton = new CustomRadioButton
            {
                Title = Strings.clouddrive_desktop_upload_settings_file_name_conflicts_ignore_option,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_FileNameConflictResolution_Ignore_RadioButton",
                Action = new ObjCRuntime.Selector("FileNameConflictResolution_RadioButton_Clicked:"),
                Target = this
            };

            _fileNameConflictReplaceButton = new CustomRadioButton
            {
                Title = Strings.clouddrive_desktop_upload_settings_file_name_conflicts_replace_option,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_FileNameConflictResolution_Replace_RadioButton",
                Action = new ObjCRuntime.Selector("FileNameConflictResolution_RadioButton_Clicked:"),
                Target = this
            };

            _fileNameConflictAskMeEveryTimeButton = new CustomRadioButton
            {
                Title = Strings.clouddrive_desktop_upload_settings_file_name_conflicts_ask_option,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_FileNameConflictResolution_AskMeEveryTime_RadioButton",
                Action = new ObjCRuntime.Selector("FileNameConflictResolution_RadioButton_Clicked:"),
                Target = this
            };

            // Give all radio buttons the same tag and radio behavior
            var radioButtons = new[]
            {
                _fileNameConflictSaveAsNewButton,
                _fileNameConflictIgnoreButton,
                _fileNameConflictReplaceButton,
                _fileNameConflictAskMeEveryTimeButton
            };
            
            // Exclusion does not rely on the shared tag alone: the click handler also switches the
            // other three buttons off itself.
            foreach (var radioButton in radioButtons)
            {
                radioButton.Cell.Tag = 1; // Give all radio buttons the same tag 
                radioButton.Cell?.SetButtonType(NSButtonType.Radio); // Ensure proper radio behavior
            }
            
            // Now set the selected one
            ConflictResolution resolutionSetting = _backupConfigurationViewModel.BackupItem.ConflictResolution;
            // For the four handled values, exactly one button starts on. The "ask me every time"
            // button stands for ConflictResolution.None, the same value the click handler falls
            // back to. If the item holds any value outside these four, all four buttons start off.
            _fileNameConflictSaveAsNewButton.State = resolutionSetting == ConflictResolution.SaveAsNew ? NSCellStateValue.On : NSCellStateValue.Off;
            _fileNameConflictIgnoreButton.State = resolutionSetting == ConflictResolution.Ignore ? NSCellStateValue.On : NSCellStateValue.Off;
            _fileNameConflictReplaceButton.State = resolutionSetting == ConflictResolution.Replace ? NSCellStateValue.On : NSCellStateValue.Off;
            _fileNameConflictAskMeEveryTimeButton.State = resolutionSetting == ConflictResolution.None ? NSCellStateValue.On : NSCellStateValue.Off;

            // Holds the last button placed, so that each following button can be pinned below the
            // one before it.
            NSView? prev = null;

            foreach (var radioButton in radioButtons)
            {
                buttonContainer.AddSubview(radioButton);

                // Each button fills the container's width and is 24 points tall.
                buttonContainer.AddConstraints(new[]
                {
                    NSLayoutConstraint.Create(radioButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, buttonContainer, NSLayoutAttribute.Leading, 1f, 0),
                    NSLayoutConstraint.Create(radioButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, buttonContainer, NSLayoutAttribute.Trailing, 1f, 0),
                    NSLayoutConstraint.Create(radioButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 24),
                });

                // The first button sits 4 points below the container's top, and each following
                // button 12 points below the previous one.
                buttonContainer.AddConstraint(
                    prev is null
                        ? NSLayoutConstraint.Create(radioButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, buttonContainer, NSLayoutAttribute.Top, 1f, 4)
                        : NSLayoutConstraint.Create(radioButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, prev, NSLayoutAttribute.Bottom, 1f, 12)
                );

                prev = radioButton;
            }

            // Pinning the last button to the bottom lets the container take its height from its
            // content: 4 + 4×24 + 3×12 = 136 points for the four buttons.
            if (prev is not null)
            {
                buttonContainer.AddConstraint(
                    NSLayoutConstraint.Create(prev, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, buttonContainer, NSLayoutAttribute.Bottom, 1f, 0)
                );
            }

            View.AddSubview(_fileNameConflictResolutionLabel);
            View.AddSubview(buttonContainer);

            // The button container shares the content filter container's leading edge and is at
            // least 700 points wide. The caption sits Spacing to its left, and its first baseline
            // is offset by 2 points from the first radio button's first baseline.
            View.AddConstraints(
                buttonContainer.Below(viewAbove).Plus(Margin),
                NSLayoutConstraint.Create(buttonContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _checkboxContentFilterContainer, NSLayoutAttribute.Leading, 1f, 0),
                NSLayoutConstraint.Create(buttonContainer, NSLayoutAttribute.Width, NSLayoutRelation.GreaterThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1f, 700f),

                NSLayoutConstraint.Create(_fileNameConflictResolutionLabel, NSLayoutAttribute.FirstBaseline, NSLayoutRelation.Equal, _fileNameConflictSaveAsNewButton, NSLayoutAttribute.FirstBaseline, 1f, 2),
                _fileNameConflictResolutionLabel.ToTheLeftOf(buttonContainer).Plus(-Spacing),
                _fileNameConflictResolutionLabel.SameLeadingAs(View).OrGreaterThan().Plus(Margin)
            );
        }

        /// <summary>
        /// Builds a divider under the content filter row, then the optional auto-upload row and the
        /// avoid-duplicates row. It returns the duplicates container, which the conflict row hangs
        /// below.
        /// </summary>
        private NSView CreateAvoidDuplicatesFieldBelow(NSView viewAbove)
        {
            _contentFilterDivider = new NSBox(CGRect.Empty)
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                FillColor = NSColor.Black,
                BorderColor = UIExtensions.DividerColor,
                BorderType = NSBorderType.LineBorder,
                BoxType = NSBoxType.NSBoxCustom,
                Identifier = "_contentFilterDivider"
            };

            // Auto-upload container and controls
            _autoUploadContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_SettingsAutoUpload_Container"
            };

            // The checkbox is on exactly when Interval.Option is Immediate. It has no Activated
            // handler, so its value reaches the item only through the Save intent factory in
            // WireEvents.
            _autoUploadCheckboxControl = new NSButton
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_SettingsAutoUpload_Checkbox",
                Title = "",
                BezelStyle = NSBezelStyle.Rounded,
                State = _backupConfigurationViewModel.BackupItem.Interval.Option == IntervalOption.Immediate ? NSCellStateValue.On : NSCellStateValue.Off
            };
            _autoUploadCheckboxControl.Cell = new CustomCheckboxButtonCell();
            _autoUploadCheckboxControl.SetButtonType(NSButtonType.Switch);

            _autoUploadTitle = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_SettingsAutoUpload_Checkbox_Title",
                StringValue = Strings.clouddrive_desktop_auto_upload_toggle_text,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = UIExtensions.GetEmberFontOrDefault(size: 14f, weight: UIExtensions.FontWeight.Regular),
                TextColor = UIExtensions.GetNSColor(Theme.Colors.Primary),
                LineBreakMode = NSLineBreakMode.TruncatingTail
            };
            _autoUploadTitle.Cell.UsesSingleLineMode = false;

            _autoUploadSubtitle = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_SettingsAutoUpload_Checkbox_Subtitle",
                StringValue = Strings.clouddrive_desktop_auto_upload_toggle_subtitle_text,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = UIExtensions.GetEmberFontOrDefault(size: 12f, weight: UIExtensions.FontWeight.Regular),
                TextColor = UIExtensions.GetNSColor(Theme.Colors.Secondary1),
                LineBreakMode = NSLineBreakMode.TruncatingTail
            };
            _autoUploadSubtitle.Cell.UsesSingleLineMode = false;

            _autoUploadContainer.AddSubview(_autoUploadCheckboxControl);
            _autoUploadContainer.AddSubview(_autoUploadTitle);
            _autoUploadContainer.AddSubview(_autoUploadSubtitle);

            // The checkbox is 24×24 and sits 8 points from the top, with the title 8 points to its
            // right at the same top. The subtitle sits 4 points under the title and shares its
            // leading edge. The subtitle ends 4 points above the container's bottom, so the
            // container's fixed 48-point height bounds both text lines.
            _autoUploadContainer.AddConstraints(
                _autoUploadCheckboxControl.SameLeadingAs(_autoUploadContainer),
                _autoUploadCheckboxControl.WithWidth(24),
                _autoUploadCheckboxControl.WithHeight(24),
                _autoUploadCheckboxControl.SameTopAs(_autoUploadContainer).Plus(8),

                // Left-align title with checkbox
                _autoUploadTitle.ToTheRightOf(_autoUploadCheckboxControl).Plus(8),
                _autoUploadTitle.SameTopAs(_autoUploadContainer).Plus(8),
                _autoUploadTitle.SameTrailingAs(_autoUploadContainer),

                // Left-align subtitle with checkbox, below title
                _autoUploadSubtitle.SameLeadingAs(_autoUploadTitle),
                _autoUploadSubtitle.Below(_autoUploadTitle).Plus(4),
                _autoUploadSubtitle.SameTrailingAs(_autoUploadContainer),
                _autoUploadSubtitle.SameBottomAs(_autoUploadContainer).Plus(-4)
            );

            // Hidden when ContentFilter is Everything. The ContentFilter subscription in
            // WireEvents keeps this flag in step afterwards.
            _dedupePhotosVideosContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_SettingsAvoidDuplicates_Container",
                Hidden = _backupConfigurationViewModel.BackupItem.ContentFilter ==
                         ContentFilter.Everything
            };

            // Prevent Double Backup of Photos and Videos
            _dedupePhotosVideosCheckboxControl = new NSButton
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_SettingsAvoidDuplicates_Checkbox",
                Title = "", 
                BezelStyle = NSBezelStyle.Rounded,
                State = _backupConfigurationViewModel.BackupItem.AvoidDuplicates ? NSCellStateValue.On : NSCellStateValue.Off
            };
            _dedupePhotosVideosCheckboxControl.Cell = new CustomCheckboxButtonCell();
            _dedupePhotosVideosCheckboxControl.SetButtonType(NSButtonType.Switch);

            // Create checkbox title
            _dedupePhotosVideosTitle = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_SettingsAvoidDuplicates_Checkbox_Title",
                StringValue = Strings.clouddrive_desktop_upload_settings_skip_duplicates_option_title,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = UIExtensions.GetEmberFontOrDefault(size: 14f, weight: UIExtensions.FontWeight.Regular),
                TextColor = UIExtensions.GetNSColor(Theme.Colors.Primary),
                LineBreakMode = NSLineBreakMode.TruncatingTail
            };
            _dedupePhotosVideosTitle.Cell.UsesSingleLineMode = false;

            // Create checkbox subtitle
            _dedupePhotosVideosSubtitle = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_SettingsAvoidDuplicates_Checkbox_Subtitle",
                StringValue = Strings.clouddrive_desktop_upload_settings_skip_duplicates_option_subtitle,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = UIExtensions.GetEmberFontOrDefault(size: 12f, weight: UIExtensions.FontWeight.Regular),
                TextColor = UIExtensions.GetNSColor(Theme.Colors.Secondary1),
                LineBreakMode = NSLineBreakMode.TruncatingTail
            };
            _dedupePhotosVideosSubtitle.Cell.UsesSingleLineMode = false;

            _dedupePhotosVideosContainer.AddSubview(_dedupePhotosVideosCheckboxControl);
            _dedupePhotosVideosContainer.AddSubview(_dedupePhotosVideosTitle);
            _dedupePhotosVideosContainer.AddSubview(_dedupePhotosVideosSubtitle);

            _dedupePhotosVideosContainer.AddConstraints(
                _dedupePhotosVideosCheckboxControl.SameLeadingAs(_dedupePhotosVideosContainer),
                _dedupePhotosVideosCheckboxControl.WithWidth(24),
                _dedupePhotosVideosCheckboxControl.WithHeight(24),
                _dedupePhotosVideosCheckboxControl.SameTopAs(_dedupePhotosVideosContainer).Plus(8),

                // Left-align title with checkbox
                _dedupePhotosVideosTitle.ToTheRightOf(_dedupePhotosVideosCheckboxControl).Plus(8),
                _dedupePhotosVideosTitle.SameTopAs(_dedupePhotosVideosContainer).Plus(8),
                _dedupePhotosVideosTitle.SameTrailingAs(_dedupePhotosVideosContainer),

                // Left-align subtitle with checkbox, below title
                _dedupePhotosVideosSubtitle.SameLeadingAs(_dedupePhotosVideosTitle),
                _dedupePhotosVideosSubtitle.Below(_dedupePhotosVideosTitle).Plus(4),
                _dedupePhotosVideosSubtitle.SameTrailingAs(_dedupePhotosVideosContainer),
                _dedupePhotosVideosSubtitle.SameBottomAs(_dedupePhotosVideosContainer).Plus(-4)
            );

            // Handle deduplication toggle changes
            _dedupePhotosVideosCheckboxControl.Activated += delegate
            {
                // Writes the new state straight into AvoidDuplicates. The AvoidDuplicates
                // subscription then sets the same state back, so the view and the item agree.
                _backupConfigurationViewModel.BackupItem.AvoidDuplicates = 
                    _dedupePhotosVideosCheckboxControl.State == NSCellStateValue.On;
            };

            // The divider and the duplicates row are added before the constraints below, because
            // every constraint needs both of its views in the same tree.
            View.AddSubview(_contentFilterDivider);
            View.AddSubview(_dedupePhotosVideosContainer);
            
            // The divider sits Margin below the filter row, is inset Margin from both view edges
            // and is 1 point high.
            View.AddConstraints(
                // _contentFilterDivider
                _contentFilterDivider.Below(viewAbove).Plus(Margin),
                _contentFilterDivider.SameLeadingAs(View).Plus(Margin),
                _contentFilterDivider.SameTrailingAs(View).Plus(-Margin),
                _contentFilterDivider.WithHeight(1)
            );

            // Pin avoid-duplicates container below content filter divider with side constraints
            if (_driveWindowViewModel.EnableCXUploadSimplification)
            {
                // With the flag on, the auto-upload row goes between the divider and the
                // duplicates row. It is 48 points high and sits 16 points above the duplicates
                // row. With the flag off, the row is never added, and the duplicates row sits
                // Margin below the divider.
                View.AddSubview(_autoUploadContainer);
                View.AddConstraints(
                _autoUploadContainer.Below(_contentFilterDivider).Plus(Margin),
                _autoUploadContainer.LeadingAnchor.ConstraintEqualTo(_checkboxContentFilterContainer.LeadingAnchor),
                _autoUploadContainer.TrailingAnchor.ConstraintLessThanOrEqualTo(View.TrailingAnchor, -Margin),
                NSLayoutConstraint.Create(_autoUploadContainer, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1f, 700f),
                _autoUploadContainer.WithHeight(48f), // Height for two lines
                _dedupePhotosVideosContainer.Below(_autoUploadContainer).Plus(16f)
                );
            } else
            {
                View.AddConstraints(
                _dedupePhotosVideosContainer.Below(_contentFilterDivider).Plus(Margin)
                );
            }

            // The duplicates row shares the content filter container's leading edge, stays inside
            // the trailing margin and is at most 700 points wide.
            View.AddConstraints(
                _dedupePhotosVideosContainer.LeadingAnchor.ConstraintEqualTo(_checkboxContentFilterContainer.LeadingAnchor),
                _dedupePhotosVideosContainer.TrailingAnchor.ConstraintLessThanOrEqualTo(View.TrailingAnchor, -Margin), 
                NSLayoutConstraint.Create(_dedupePhotosVideosContainer, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1f, 700f),

                // 2-line container height 48 = 2 lines (16+16 padding) + 8 spacing + 8 outer padding
                NSLayoutConstraint.Create(_dedupePhotosVideosContainer, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 48f)
            );

            return _dedupePhotosVideosContainer;
        }

        /// <summary>
        /// Every subscription here is attached to _scope with WithScope, so _scope must be created
        /// before the first of them.
        /// </summary>
        private void WireEvents()
        {
            _scope = new CompositeDisposable();

            // Cancel publishes the intent with CloseAction.Close and writes nothing to the item
            // itself.
            _cancelButton
                .AsObservable()
                .PublishIntent(() => new ConfigureBackupActionIntent { BackupConfigurationViewModel = _backupConfigurationViewModel, CloseActionType = CloseAction.Close })
                .WithScope(_scope);

            _saveButton
                .AsObservable()
                .PublishIntent(() => {
                    // With the flag on, the auto-upload choice is copied into the item before the
                    // intent is built: checked gives Immediate and unchecked gives OneDay. An item
                    // that held any other interval option is therefore stored as OneDay when saved
                    // unchecked.
                    if (_driveWindowViewModel.EnableCXUploadSimplification)
                    {
                        _backupConfigurationViewModel.BackupItem.Interval.Option = _autoUploadCheckboxControl!.State == NSCellStateValue.On
                       ? IntervalOption.Immediate : IntervalOption.OneDay;
                    }
                    return new ConfigureBackupActionIntent { BackupConfigurationViewModel = _backupConfigurationViewModel, CloseActionType = CloseAction.ApplyAndClose };
                })
                .WithScope(_scope);

            // ChooseLocalPath returns a Task, which is handed to InBackground rather than awaited
            // inside the subscription. The cloud picker runs synchronously because it only
            // attaches a sheet to this window.
            _selectBackupFolderButton
                .AsObservable()
                .Subscribe(_ => ChooseLocalPath().InBackground()).WithScope(_scope);

            _selectDestinationFolderButton
                .AsObservable()
                .Subscribe(_ => ChooseCloudPath()).WithScope(_scope);

            // StartWith seeds the label with the current Path, so it is filled before any change
            // arrives. A null or empty path shows as an empty string. The same text goes into the
            // tooltip, so a middle-truncated path can still be read in full.
            _backupConfigurationViewModel.BackupItem
                .ObservableForPropertyValue(x => x.Path)
                .StartWith(_backupConfigurationViewModel.BackupItem.Path)
                .ObserveOn(RxApp.MainThreadScheduler)!
                .Subscribe(
                    localPath =>
                    {
                        _selectedBackupPathText!.StringValue = _selectedBackupPathText.ToolTip = !String.IsNullOrEmpty(localPath)
                            ? localPath
                            : String.Empty;
                    })
                .WithScope(_scope);

            // Same binding as the local path, but CloudPath lives on the view model rather than on
            // BackupItem.
            _backupConfigurationViewModel
                .ObservableForPropertyValue(x => x.CloudPath)
                .StartWith(_backupConfigurationViewModel.CloudPath)
                .ObserveOn(RxApp.MainThreadScheduler)!
                .Subscribe(
                    cloudPath =>
                    {
                        _selectedDestinationPathText!.StringValue = _selectedDestinationPathText.ToolTip = !String.IsNullOrEmpty(cloudPath)
                            ? cloudPath
                            : String.Empty;
                    })
                .WithScope(_scope);

            // The emitted value is ignored, and ContentFilter is read again from the item. The
            // duplicates row is shown whenever the filter is anything other than Everything.
            _backupConfigurationViewModel.BackupItem
                .ObservableForPropertyValue(x => x.ContentFilter)
                .StartWith(_backupConfigurationViewModel.BackupItem.ContentFilter)
                .ObserveOn(RxApp.MainThreadScheduler)!
                .Subscribe(_ =>
                {
                    if (_dedupePhotosVideosContainer != null)
                    {
                        _dedupePhotosVideosContainer.Hidden = 
                            _backupConfigurationViewModel.BackupItem.ContentFilter == ContentFilter.Everything;
                    }

                })
                .WithScope(_scope);

            // Subscribed only when the flag is on, matching the row being in the layout only then.
            // There is no StartWith, because the checkbox initializer already set the initial
            // state.
            if (_driveWindowViewModel.EnableCXUploadSimplification)
            {
                _backupConfigurationViewModel.BackupItem.Interval
                .ObservableForPropertyValue(x => x.Option)
                .ObserveOn(RxApp.MainThreadScheduler)!
                .Subscribe(intervalOption =>
                {
                    if (_autoUploadCheckboxControl != null)
                    {
                        _autoUploadCheckboxControl.State = (intervalOption == IntervalOption.Immediate) 
                                ? NSCellStateValue.On 
                                : NSCellStateValue.Off;
                    }
                })
                .WithScope(_scope);
            }

            // Keeps the duplicates checkbox in step with AvoidDuplicates, including changes made
            // to the item from elsewhere.
            _backupConfigurationViewModel.BackupItem
                .ObservableForPropertyValue(x => x.AvoidDuplicates)
                .StartWith(_backupConfigurationViewModel.BackupItem.AvoidDuplicates)
                .ObserveOn(RxApp.MainThreadScheduler)!
                .Subscribe(avoidDuplicates =>
                {
                    if (_dedupePhotosVideosCheckboxControl != null)
                    {
                        _dedupePhotosVideosCheckboxControl.State = avoidDuplicates 
                            ? NSCellStateValue.On 
                            : NSCellStateValue.Off;
                    }
                })
                .WithScope(_scope);

            // There is no StartWith, so the button keeps its default enabled state until
            // CanChangeSource first reports a value.
            _backupConfigurationViewModel
                .ObservableForPropertyValue(x => x.CanChangeSource)
                .ObserveOn(RxApp.MainThreadScheduler)!
                .Subscribe(
                    canChangeSource => { _selectBackupFolderButton!.Enabled = canChangeSource; })
                .WithScope(_scope);

            // Save is enabled only when the local path and the cloud path are both non-empty and
            // the filter is not Everything. CombineLatest emits only after all three sources have
            // produced a value, and these sources have no StartWith, so Save keeps its initial
            // disabled state until then. DistinctUntilChanged drops repeats; switching the cloud
            // path from one folder to another keeps the result true and emits nothing.
            Observable
                .CombineLatest(
                    _backupConfigurationViewModel.BackupItem
                        .ObservableForPropertyValue(x => x.Path)
                        .Select(localPath => !String.IsNullOrEmpty(localPath)),
                    _backupConfigurationViewModel.ObservableForPropertyValue(x => x.CloudPath)
                        .Select(cloudPath => !String.IsNullOrEmpty(cloudPath)),
                    _backupConfigurationViewModel.BackupItem
                        .ObservableForPropertyValue(x => x.ContentFilter)
                        .Select(filter => filter != ContentFilter.Everything),
                    (isLocalPathSet, isCloudPathSet, hasContentFilter) => isLocalPathSet && isCloudPathSet && hasContentFilter
                 )
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)!
                .Subscribe(
                    isEnabled => { _saveButton!.Enabled = isEnabled; })
                .WithScope(_scope);
        }
        
        /// <summary>
        /// Called by the Objective-C runtime through the selector set as each radio button's
        /// Action, which is why it is public and marked UsedImplicitly.
        /// </summary>
        [UsedImplicitly]
        [Export("FileNameConflictResolution_RadioButton_Clicked:")]
        public void FileNameConflictResolutionRadioButtonClicked(NSObject sender)
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));
            
            // Manual mutual exclusion since AppKit handles it poorly.
            if (sender is not CustomRadioButton radioButton)
                return;

            // The clicked button is forced on, and the loop turns the other three off. Exactly one
            // button then stays selected, whatever state AppKit left after the click.
            radioButton.State = NSCellStateValue.On;
            
            var radioButtons = new[]
            {
                _fileNameConflictSaveAsNewButton,
                _fileNameConflictIgnoreButton,
                _fileNameConflictReplaceButton,
                _fileNameConflictAskMeEveryTimeButton
            };
            
            foreach (var otherButton in radioButtons)
            {
                if (otherButton != radioButton)
                    otherButton!.State = NSCellStateValue.Off;
            }
            
            // Update the view model with the selected option
            ConflictResolution resolutionSetting = ConflictResolution.None;
            
            // Maps the clicked button to a setting. The "ask me every time" button matches none of
            // the branches and keeps the default None. For example, clicking Ignore stores
            // ConflictResolution.Ignore.
            if (radioButton == _fileNameConflictSaveAsNewButton)
                resolutionSetting = ConflictResolution.SaveAsNew;
            else if (radioButton == _fileNameConflictIgnoreButton)
                resolutionSetting = ConflictResolution.Ignore;
            else if (radioButton == _fileNameConflictReplaceButton)
                resolutionSetting = ConflictResolution.Replace;
            
            _backupConfigurationViewModel.BackupItem.ConflictResolution = resolutionSetting;
           
        }

        /// <summary>
        /// Shows a folder selection dialog opened at the current Path and takes the first folder
        /// returned. It then asks the folder strategy for a warning about that folder. A non-empty
        /// warning is shown in a modal dialog, and the path is left unchanged. Otherwise the folder
        /// is passed to the view model's SetLocalPath.
        /// </summary>
        private async Task ChooseLocalPath()
        {
            var sourceFolderPath = _dialogService.ShowFolderSelectionDialog(
                Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_select_local_path_dialog_title,
                initialPath: _backupConfigurationViewModel.BackupItem?.Path);

            // A null result means the dialog gave no selection, and nothing changes.
            if (sourceFolderPath is null)
                return;

            var selectedPath = sourceFolderPath.First();

            var warningMessage = _allowedFolderStrategy.GetScheduleFolderWarning(selectedPath);
            // The window service is looked up from the locator on every call but is used only when
            // a warning has to be shown.
            var windowService = Locator.Current.GetService<IBackupConfigurationWindowService>();
            if (!string.IsNullOrEmpty(warningMessage))
            {
                await windowService.ShowModalDialog(
                    cs => cs.ShowWarning(Strings.clouddrive_desktop_schedules_restrictedfolder_warningheader, warningMessage));
                return;
            }

            _backupConfigurationViewModel.SetLocalPath(selectedPath);
        }

        /// <summary>
        /// Opens the cloud folder picker as a sheet on this controller's window. The picker is
        /// bound to the view model's CloudDrivePickerViewModel, so the chosen folder is read from
        /// there when the primary button is clicked. The picker allows creating new folders.
        /// </summary>
        private void ChooseCloudPath()
        {
            var cloudFolderPickerViewController = new FolderPickerViewController(
                _backupConfigurationViewModel.CloudDrivePickerViewModel
            )
            {
                PickerTitle = Strings.clouddrive_desktop_clouddrivepicker_selectlocationmessage,
                PrimaryActionButtonText = Strings.clouddrive_desktop_clouddrivepicker_selectbutton,
                CanCreateNewFolders = true,
            };

            var cloudPickerSheet = new NSWindow
            {
                ContentView = cloudFolderPickerViewController.View,
                StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable,
                PreventsApplicationTerminationWhenModal = false // Needed for cleanup if modal sheet is open 
            };

            // The sheet frame takes its origin from the view frame, uses View.Frame.Right as its
            // width and a fixed height of 600. For a view at x = 0 that is 800 points wide, this
            // gives an 800×600 sheet.
            cloudPickerSheet.SetFrame(new CGRect(View.Frame.Left, View.Frame.Top, View.Frame.Right, 600), true);

            // The completion handler is empty because the two picker subscriptions below handle
            // the result and close the sheet themselves.
            View.Window.BeginSheet(cloudPickerSheet, _ => { });

            cloudFolderPickerViewController
                .PrimaryButtonClicked
                .Subscribe(
                    _ => {
                        // The selected node id may be null. SetDestination's task goes to
                        // ObserveFaults rather than being awaited, so the sheet closes without
                        // waiting for it.
                        string? selectedNodeId = _backupConfigurationViewModel.CloudDrivePickerViewModel?.SelectedNodeId;
                        _backupConfigurationViewModel.SetDestination(selectedNodeId).ObserveFaults();
                        cloudPickerSheet.Close();
                    }
                )
                .WithScope(_scope);

            // These subscriptions join _scope, so each opening of the picker adds two more that
            // stay there until Dispose.
            cloudFolderPickerViewController
                .CancelClicked
                .Subscribe(
                    _ => cloudPickerSheet.Close())
                .WithScope(_scope);
        }

        /// <summary>
        /// When disposing is true, releases the views, the owned view model and all subscriptions.
        /// The listed field references are cleared in both cases before the base class runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // RemoveAllSubviews detaches the title and the divider before the header container
                // and its children are disposed.
                _headerView?.RemoveAllSubviews();
                _headerView?.Dispose();
                _headerDivider?.Dispose();
                _headerLabel?.Dispose();

                _selectBackupFolderLabel?.Dispose();
                _selectedBackupPathText?.Dispose();
                _selectBackupFolderButton?.Dispose();

                _selectDestinationFolderLabel?.Dispose();
                _selectedDestinationPathText?.Dispose();
                _selectDestinationFolderButton?.Dispose();

                _selectContentFilterLabel?.Dispose();
                _contentFilterSegmentedControl?.Dispose();

                _contentFilterDivider?.Dispose();

                // Dispose checkbox containers and their contents
                foreach (var subview in View.Subviews)
                {
                    // The photo and video checkboxes are found here through View.Subviews by the
                    // identifier set in CreateContentFilterFieldBelow, so the two strings must
                    // stay identical.
                    if (subview.Identifier == "BackupView_ContentFilter_Container")
                    {
                        foreach (var checkboxView in subview.Subviews)
                        {
                            checkboxView?.Dispose();
                        }
                    }
                }
                _dedupePhotosVideosContainer?.Dispose();
                _dedupePhotosVideosCheckboxControl?.Dispose();
                _dedupePhotosVideosTitle?.Dispose();
                _dedupePhotosVideosSubtitle?.Dispose();

                _fileNameConflictResolutionLabel?.Dispose();
                _fileNameConflictSaveAsNewButton?.Dispose();
                _fileNameConflictIgnoreButton?.Dispose();
                _fileNameConflictReplaceButton?.Dispose();
                _fileNameConflictAskMeEveryTimeButton?.Dispose();

                _footerView?.RemoveAllSubviews();
                _footerView?.Dispose();
                _footerDivider?.Dispose();
                _cancelButton?.Dispose();
                _saveButton?.Dispose();

                // The view model was passed in by the caller but is disposed here, so the caller
                // must not use it after disposing this controller.
                _backupConfigurationViewModel?.Dispose();

                // Disposing _scope ends every subscription from WireEvents and ChooseCloudPath,
                // including the main-thread observers that write into the controls disposed above.
                _scope?.Dispose();
            }

            // These references are cleared whether or not disposing is true.
            _saveButton = null;
            _cancelButton = null;
            _footerView = null;
            _footerDivider = null;

            _selectContentFilterLabel = null;
            _contentFilterSegmentedControl = null;

            _fileNameConflictResolutionLabel = null;
            _fileNameConflictSaveAsNewButton = null;
            _fileNameConflictIgnoreButton = null;
            _fileNameConflictReplaceButton = null;
            _fileNameConflictAskMeEveryTimeButton = null;

            _selectDestinationFolderButton = null;
            _selectedDestinationPathText = null;
            _selectDestinationFolderLabel = null;

            _selectBackupFolderButton = null;
            _selectedBackupPathText = null;
            _selectBackupFolderLabel = null;

            _headerView = null;
            _headerDivider = null;
            _headerLabel = null;
            _contentFilterDivider = null;
            
            _scope = null;
            
            base.Dispose(disposing);
        }
    }
}
