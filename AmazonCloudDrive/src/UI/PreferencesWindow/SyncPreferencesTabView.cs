/*
 * Builds the Sync tab of a preferences window in code: it creates two sync buttons, a divider, a
 * heading label, a folder-chooser button and a checkbox, adds them to the tab item's View, and
 * places them with Auto Layout constraints. Both constructors run Initialize, which creates and
 * adds the views before building the constraints that refer to them. Other code gets the controls
 * through read-only properties to attach its handlers, and reads or writes the checkbox as a bool.
 * Dispose releases the buttons and the disposable scope, then the base item.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using AppKit;
using Foundation;
using ObjCRuntime;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using System.Reactive.Disposables;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    /// <summary>
    /// A tab item whose content is built in code rather than loaded from a nib, so every control
    /// exists as soon as a constructor returns.
    /// </summary>
    public class SyncPreferencesTabView : NSTabViewItem
    {
        #region Views

        /// <summary>
        /// These stay null until Initialize runs; both constructors call it, so they are set once
        /// construction completes.
        /// </summary>
        NSButton _enableSyncButton;
        NSButton _disableSyncButton;
        NSBox _divider;
        NSTextField _selectiveSyncLabel;
        NSButton _selectiveSyncButton;
        NSButton _excludeNewCloudFoldersCheck;

        #endregion // Views

        /// <summary>
        /// Created together with the views and disposed in Dispose, so any subscription added to it
        /// ends when the tab is disposed.
        /// </summary>
        private CompositeDisposable _scope;

        #region Properties

        /// <summary>
        /// Each property returns the same control instance that sits in the tab's View, so handlers
        /// attached by callers act on the on-screen control.
        /// </summary>
        public NSButton SelectiveSyncButton
        {
            get { return _selectiveSyncButton; }
        }

        public NSButton EnableSyncButton
        {
            get { return _enableSyncButton; }
        }

        public NSButton DisableSyncButton
        {
            get { return _disableSyncButton; }
        }

        public NSButton ExcludeNewCloudFoldersCheck
        {
            get
            {
                return _excludeNewCloudFoldersCheck;
            }
        }

        /// <summary>
        /// Each get calls AsObservable on the checkbox again. Values are Unit and carry no state,
        /// so subscribers read ExcludeNewCloudFolders to learn the current setting.
        /// </summary>
        public IObservable<Unit> ExcludeNewCloudFoldersObservable
        {
            get { return _excludeNewCloudFoldersCheck.AsObservable(); }
        }

        #endregion // Properties

        #region Constructors

        /// <summary>
        /// Wraps the raw pointer in a NativeHandle for the base constructor, then runs the same
        /// Initialize as the parameterless path, so both construction routes produce identical
        /// content.
        /// </summary>
        public SyncPreferencesTabView(IntPtr handle)
            : base(new NativeHandle(handle))
        {
            Initialize();
        }

        public SyncPreferencesTabView()
        {
            Initialize();
        }

        #endregion // Constructor

        #region Initialization

        /// <summary>
        /// Order matters: constraints between two views need them in a shared view hierarchy, so
        /// the views must be added to View before CreateConstraints runs.
        /// </summary>
        private void Initialize()
        {
            CreateAndAddViews();
            CreateConstraints();
        }

        private void CreateAndAddViews()
        {
            _scope = new CompositeDisposable();

            // Turning off TranslatesAutoresizingMaskIntoConstraints stops the autoresizing mask
            // from generating constraints that would conflict with those from CreateConstraints.
            // The Identifier strings give each control a fixed name to look it up by.
            _enableSyncButton = new NSButton()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Title = Strings.clouddrive_desktop_enablesync,
                Font = NSFont.SystemFontOfSize(12f),
                BezelStyle = NSBezelStyle.Rounded,
                Alignment = NSTextAlignment.Center,
                Identifier = "PreferencesView_EnableSync_Button"
            };

            _disableSyncButton = new NSButton()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Title = Strings.clouddrive_desktop_disablesync,
                Font = NSFont.SystemFontOfSize(12f),
                BezelStyle = NSBezelStyle.Rounded,
                Alignment = NSTextAlignment.Center,
                Identifier = "PreferencesView_DisableSync_Button"
            };

            // A custom box with no title and no border draws only its fill colour; the height
            // constraint of 1 then turns it into a one-point horizontal line.
            _divider = new NSBox()
            {
                BoxType = NSBoxType.NSBoxCustom,
                TitlePosition = NSTitlePosition.NoTitle,
                BorderType = NSBorderType.NoBorder,
                TranslatesAutoresizingMaskIntoConstraints = false,
                FillColor = Theme.Colors.Secondary4.GetNSColor(),
                Identifier = "PreferencesView_SyncTab_Divider"
            };

            // Configured as static text: it cannot be edited or selected and has no bezel or
            // background, so it reads as a heading.
            _selectiveSyncLabel = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_selective_sync_title,
                Font = NSFont.BoldSystemFontOfSize(13f),
                TextColor = UIExtensions.PrimaryTextColor,
                Alignment = NSTextAlignment.Left,
                Identifier = "PreferencesView_ChooseFoldersToSync_Text"
            };

            _selectiveSyncButton = new NSButton()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Title = Strings.clouddrive_desktop_preferences_selective_sync_button_text,
                Font = NSFont.SystemFontOfSize(12),
                BezelStyle = NSBezelStyle.Rounded,
                Alignment = NSTextAlignment.Center,
                Identifier = "PreferencesView_ChooseFolderToSync_Button"
            };
            // MomentaryPushIn highlights only while pressed and keeps no on or off state, matching
            // a button that performs an action.
            _selectiveSyncButton.SetButtonType(NSButtonType.MomentaryPushIn);

            // The title is attributed so that font, colour and truncation can be set together. The
            // range covers the whole string, for example NSRange(0, 40) for a 40-character title.
            var excludeString = new NSMutableAttributedString(Strings.clouddrive_desktop_preferences_exclude_syncing_new_cloud_folders);
            NSStringAttributes excludeAttributes = new NSStringAttributes()
            {
                Font = NSFont.SystemFontOfSize(13f),
                ForegroundColor = UIExtensions.NormalNonTitleTextColor,
                ParagraphStyle = new NSMutableParagraphStyle() { LineBreakMode = NSLineBreakMode.TruncatingTail },
            };
            excludeString.AddAttributes(excludeAttributes, new NSRange(0, excludeString.Length));

            // NativeButton is assigned to an NSButton field, so it can be used as an NSButton
            // everywhere below.
            _excludeNewCloudFoldersCheck = new NativeButton()
            {
                AttributedTitle = excludeString,
                Identifier = "PreferencesView_ExcludeNewCloudFolders_Checkbox"
            };
            // The Switch type draws a checkbox whose State toggles between On and Off on each
            // click, which the ExcludeNewCloudFolders property reads.
            _excludeNewCloudFoldersCheck.SetButtonType(NSButtonType.Switch);

            // Sets the text shown on the tab itself.
            Label = Strings.clouddrive_desktop_preferences_sync_title;

            // Every control must be a subview of View here, before CreateConstraints links them to
            // View and to each other.
            View.AddSubview(_enableSyncButton);
            View.AddSubview(_disableSyncButton);
            View.AddSubview(_divider);
            View.AddSubview(_selectiveSyncLabel);
            View.AddSubview(_selectiveSyncButton);
            View.AddSubview(_excludeNewCloudFoldersCheck);
        }

        /// <summary>
        /// Each constraint reads item.attr = multiplier × other.attr + constant. For example, Top =
        /// View.Top × 1 + 21 puts a control 21 points below the top edge, and a trailing constant
        /// of -21 leaves a 21-point right margin. Height against null with NoAttribute fixes the
        /// height at exactly 1. The checkbox's LessThanOrEqual trailing rule lets it be narrower
        /// than the available width but never extend past the margin, so a long title is cut off
        /// with the tail truncation set above.
        /// </summary>
        private void CreateConstraints()
        {
            View.AddConstraints(new NSLayoutConstraint[]
            {
                // EnableSyncButton
                NSLayoutConstraint.Create(_enableSyncButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 21),
                NSLayoutConstraint.Create(_enableSyncButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 21),

                // Divider
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _enableSyncButton, NSLayoutAttribute.Bottom, 1, 21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, -21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 1),

                // DisableSyncButton
                NSLayoutConstraint.Create(_disableSyncButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 21),
                NSLayoutConstraint.Create(_disableSyncButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 21),

                // Divider
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _disableSyncButton, NSLayoutAttribute.Bottom, 1, 21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, -21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 1),

                //_selectiveSyncLabel
                NSLayoutConstraint.Create(_selectiveSyncLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _divider, NSLayoutAttribute.Bottom, 1, 21),
                NSLayoutConstraint.Create(_selectiveSyncLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 21),

                // _selectiveSyncButton
                NSLayoutConstraint.Create(_selectiveSyncButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _selectiveSyncLabel, NSLayoutAttribute.Bottom, 1, 10f),
                NSLayoutConstraint.Create(_selectiveSyncButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _selectiveSyncLabel, NSLayoutAttribute.Leading, 1, 0),

                // exclude new cloud folders
                NSLayoutConstraint.Create(_excludeNewCloudFoldersCheck, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _selectiveSyncButton, NSLayoutAttribute.Bottom, 1, 15f),
                NSLayoutConstraint.Create(_excludeNewCloudFoldersCheck, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _selectiveSyncButton, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_excludeNewCloudFoldersCheck, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, View, NSLayoutAttribute.Trailing, 1.0f, -21f)
            });
        }

        #endregion // Initialization

        #region OS Event Handler

        /// <summary>
        /// The get returns true only when State is On; any other state gives false. The set maps
        /// true to On and false to Off through BooleanToState.
        /// </summary>
        public bool ExcludeNewCloudFolders
        {
            get
            {
                return _excludeNewCloudFoldersCheck.State == NSCellStateValue.On;
            }
            set
            {
                _excludeNewCloudFoldersCheck.State = BooleanToState(value);
            }
        }

        #endregion // OS Event Handler

        /// <summary>
        /// Converts a bool into the two-state cell value used by the checkbox; it never returns
        /// Mixed.
        /// </summary>
        private NSCellStateValue BooleanToState(bool value)
        {
            return value ? NSCellStateValue.On : NSCellStateValue.Off;
        }

        /// <summary>
        /// Releases the four buttons, then the scope's subscriptions, and finally the tab item
        /// through base.Dispose.
        /// </summary>
        public void Dispose()
        {
            _enableSyncButton.Dispose();
            _disableSyncButton.Dispose();
            _selectiveSyncButton.Dispose();
            _excludeNewCloudFoldersCheck.Dispose();

            _scope.Dispose();

            base.Dispose();
        }
    }
}
