/*
 * Builds the General tab of an AppKit preferences window: a signed-in section with name and
 * identifier labels, a sign-out button and a manage-storage link, then a divider and a column of
 * settings checkboxes, most with small explanatory text beneath. Both constructors run Initialize,
 * which creates every view and adds it to the inherited View before any Auto Layout constraint
 * refers to it. Callers get clicks as IObservable<Unit> streams, read and write checkbox state
 * through bool properties, and push account text in with SetCustomerName and
 * SetCustomerIdentifier. Dispose releases the button fields and then the base item.
 */
using System;
using System.Drawing;
using Foundation;
using System.Reactive;
using System.Reactive.Linq;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.Helpers;
using AppKit;
using Amazon.CloudDrive.Resources;
using Splat;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    /// <summary>
    /// Content lives in the View inherited from NSTabViewItem, and the tab's caption comes from the
    /// inherited Label, both set at the end of CreateAndAddViews.
    /// </summary>
    public class GeneralPreferencesTabView : NSTabViewItem
    {
        /// <summary>
        /// Upper bound in points on the customer name label's width; with middle truncation, a
        /// longer name gets an ellipsis in the middle instead of pushing the identifier label
        /// further right.
        /// </summary>
        const float CustomerNameTextFieldMaxWidth = 300.0f;
        /// <summary>
        /// Upper bound in points applied to _customerIdentifierText, the label placed to the right
        /// of the name on the same line.
        /// </summary>
        const float CustomerNameEmailFieldMaxWidth = 300.0f;

        /// <summary>
        /// Account section views, stacked from the top of View in the order the constraints chain
        /// them.
        /// </summary>
        NSTextField _signedInAsLabel, _customerNameText, _customerIdentifierText;
        NSButton _signoutButton;
        DriveButton _manageStorageButton;
        NSBox _divider;

        /// <summary>
        /// Settings section views below the divider; each checkbox backs one of the bool properties
        /// further down.
        /// </summary>
        NSButton _startOnStartupCheck, _includeHiddenFilesCheck;
        NSTextField _systemSettingsLabel, _includeHiddenFilesSubText;
        NSButton _enableAutoConnectCheck;
        NSTextField _enableAutoConnectSubText;
        NSButton _enableNotificationBadgingCheck;
        NSButton _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck;
        NSTextField _filterOutPotientialDuplicatesFromApplePhotosLibrarySubText;

        /// <summary>
        /// Each property is expression-bodied, so every read calls AsObservable again on the field;
        /// constructors always run Initialize first, so the field is set by the time a caller reads
        /// it.
        /// </summary>
        public IObservable<Unit> SignoutButton => _signoutButton.AsObservable();

        public IObservable<Unit> StartOnStartupCheck => _startOnStartupCheck.AsObservable();

        public IObservable<Unit> IncludeHiddenFilesCheck => _includeHiddenFilesCheck.AsObservable();

        public IObservable<Unit> ManageStorageButton => _manageStorageButton.AsObservable();

        /// <summary>
        /// Exposes clicks on the auto-connect checkbox, the one that backs the EnableAutoConnect
        /// property.
        /// </summary>
        public IObservable<Unit> EnableExternalDriveCheck => _enableAutoConnectCheck.AsObservable();

        public IObservable<Unit> EnableNotificationBadgingCheck => _enableNotificationBadgingCheck.AsObservable();

        public IObservable<Unit> FilterOutPotientialDuplicatesFromApplePhotosLibraryCheck => _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck.AsObservable();

        /// <summary>
        /// Constructor used when the native side creates the managed wrapper; it builds the same
        /// views as the parameterless constructor.
        /// </summary>
        public GeneralPreferencesTabView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        public GeneralPreferencesTabView()
        {
            Initialize();
        }

        /// <summary>
        /// Views must be in View before CreateConstraints runs, because each constraint relates
        /// views in one hierarchy; swapping the two calls would fail when the constraints are
        /// added.
        /// </summary>
        private void Initialize()
        {
            CreateAndAddViews();
            CreateConstraints();
        }

        private void CreateAndAddViews()
        {
            // Turning off autoresizing-mask translation leaves positioning to the constraints
            // alone; non-editable, non-selectable, unbezeled and without background, the text
            // field draws as a plain label.
            _signedInAsLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_signed_in_title,
                Font = NSFont.BoldSystemFontOfSize(13),
                TextColor = UIExtensions.PrimaryTextColor,
                Alignment = NSTextAlignment.Left,
                Identifier = "Preferences_SignedInAs_Text"
            };

            // Starts empty and is filled later by SetCustomerName.
            _customerNameText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = string.Empty,
                Font = NSFont.SystemFontOfSize(13),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left,
                Identifier = "Preferences_CustomerName_Text"
            };

            // Kept to one line, so a name wider than the 300-point cap is shortened with an
            // ellipsis in the middle instead of wrapping onto a second line.
            _customerNameText.Cell.Wraps = false;
            _customerNameText.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

            // Starts empty and is filled later by SetCustomerIdentifier, which adds the
            // parentheses.
            _customerIdentifierText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = string.Empty,
                Font = NSFont.SystemFontOfSize(13),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left,
                Identifier = "Preferences_CustomerIdentifier_Text"
            };

            // Same single-line, middle-truncated behaviour as the name label, bounded by its own
            // 300-point width cap.
            _customerIdentifierText.Cell.Wraps = false;
            _customerIdentifierText.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

            _signoutButton = new NSButton
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Title = Strings.clouddrive_desktop_preferences_signout,
                Font = NSFont.SystemFontOfSize(12),
                BezelStyle = NSBezelStyle.Rounded,
                Alignment = NSTextAlignment.Center,
                Identifier = "Preferences_SignOut_Button"
            };

            // A momentary push button returns to its off look as soon as the click ends, so it
            // keeps no on/off state.
            _signoutButton.SetButtonType(NSButtonType.MomentaryPushIn);

            _manageStorageButton = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_preferences_manageStorage);
            // The identifier gives automation and tests a stable handle that does not depend on
            // the localized title.
            _manageStorageButton.SetIdentifier("Preferences_ManageStorage_Button");

            // A custom box with no title and no border draws only its fill colour; the constraints
            // later pin it to 1 point high and inset it 21 points from each side, so it shows as a
            // thin horizontal rule.
            _divider = new NSBox
            {
                BoxType = NSBoxType.NSBoxCustom,
                TitlePosition = NSTitlePosition.NoTitle,
                BorderType = NSBorderType.NoBorder,
                TranslatesAutoresizingMaskIntoConstraints = false,
                FillColor = Theme.Colors.Secondary4.GetNSColor()
            };

            _systemSettingsLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_system_settings,
                Font = NSFont.BoldSystemFontOfSize(13),
                TextColor = UIExtensions.PrimaryTextColor,
                Alignment = NSTextAlignment.Left,
                Identifier = "Preferences_SystemSettings_Text"
            };

            // The title is built as an attributed string with font and colour attributes, because
            // the checkbox is given an AttributedTitle instead of a plain Title.
            var startOnStartupText = new NSMutableAttributedString(Strings.clouddrive_desktop_preferences_auto_start_application);
            startOnStartupText.AddAttributes(new NSStringAttributes()
            {
                Font = NSFont.SystemFontOfSize(13),
                ForegroundColor = UIExtensions.PrimaryTextColor
            }, new NSRange());

            _startOnStartupCheck = new NativeButton
            {
                AttributedTitle = startOnStartupText
            };

            // Switch type makes the button a checkbox whose State flips between On and Off on each
            // click; the StartOnStartup property reads and writes that State.
            _startOnStartupCheck.SetButtonType(NSButtonType.Switch);
            _startOnStartupCheck.SetIdentifier("Preferences_StartOnStartup_CheckBox");

            var includeHiddenFilesText = new NSMutableAttributedString(Strings.clouddrive_desktop_preferences_includehiddenfiles);
            includeHiddenFilesText.AddAttributes(new NSStringAttributes()
            {
                Font = NSFont.SystemFontOfSize(13),
                ForegroundColor = UIExtensions.PrimaryTextColor
            }, new NSRange());

            _includeHiddenFilesCheck = new NativeButton
            {
                AttributedTitle = includeHiddenFilesText
            };

            // Secondary text sits under the checkbox in a smaller 11-point font and the non-title
            // colour.
            _includeHiddenFilesSubText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_uploadhiddenfiles_tooltip,
                Font = NSFont.SystemFontOfSize(11),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left
            };

            _includeHiddenFilesCheck.SetButtonType(NSButtonType.Switch);
            _includeHiddenFilesCheck.SetIdentifier("Preferences_IncludeHiddenFiles_CheckBox");
            // SizeToFit gives the label an initial frame from its text; the constraints later fix
            // it at 550 by 32 points.
            _includeHiddenFilesSubText.SizeToFit();
            _includeHiddenFilesSubText.SetIdentifier("Preferences_IncludeHiddenFiles_SubText");

            var enableAutoConnectText = new NSMutableAttributedString(Strings.clouddrive_desktop_preferences_backup_enable_autoconnect);
            enableAutoConnectText.AddAttributes(new NSStringAttributes()
            {
                Font = NSFont.SystemFontOfSize(13),
                ForegroundColor = UIExtensions.PrimaryTextColor
            }, new NSRange());

            _enableAutoConnectCheck = new NativeButton
            {
                AttributedTitle = enableAutoConnectText
            };

            _enableAutoConnectCheck.SetButtonType(NSButtonType.Switch);
            _enableAutoConnectCheck.SetIdentifier("Preferences_EnableAutoConnect_CheckBox");

            _enableAutoConnectSubText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_autoconnect_tooltip,
                Font = NSFont.SystemFontOfSize(11),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left
            };

            // Same sizing as the hidden-files subtext: fitted here, then held at 550 by 32 points
            // by the constraints.
            _enableAutoConnectSubText.SizeToFit();
            _enableAutoConnectSubText.SetIdentifier("Preferences_EnableAutoConnect_SubText");

            var enableNotificationBadgingText = new NSMutableAttributedString(Strings.clouddrive_desktop_preferences_enablenotificationbadges);
            enableNotificationBadgingText.AddAttributes(new NSStringAttributes()
            {
                Font = NSFont.SystemFontOfSize(13),
                ForegroundColor = UIExtensions.PrimaryTextColor
            }, new NSRange());

            _enableNotificationBadgingCheck = new NativeButton
            {
                AttributedTitle = enableNotificationBadgingText
            };

            _enableNotificationBadgingCheck.SetButtonType(NSButtonType.Switch);
            _enableNotificationBadgingCheck.SetIdentifier("Preferences_EnableNotificationBadging_Checkbox");

            // This title also carries a paragraph style with middle truncation, since this
            // checkbox's trailing edge is limited by the view's trailing edge and long text may
            // not fit.
            var filterOutPotientialDuplicatesFromApplePhotosLibraryText = new NSMutableAttributedString(Strings.clouddrive_desktop_preferences_filter_potentialduplicates_title);
            filterOutPotientialDuplicatesFromApplePhotosLibraryText.AddAttributes(new NSStringAttributes()
            {
                Font = NSFont.SystemFontOfSize(13),
                ForegroundColor = UIExtensions.PrimaryTextColor,
                ParagraphStyle = new NSMutableParagraphStyle { LineBreakMode = NSLineBreakMode.TruncatingMiddle }
            }, new NSRange());

            _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck = new NativeButton
            {
                AttributedTitle = filterOutPotientialDuplicatesFromApplePhotosLibraryText
            };

            _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck.SetButtonType(NSButtonType.Switch);
            // The tooltip repeats the full title, so the text stays readable on hover even if the
            // title is cut short in the middle.
            _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck.ToolTip = Strings.clouddrive_desktop_preferences_filter_potentialduplicates_title;
            _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck.SetIdentifier("Preferences_IgnorePhotosLibraryDuplicates_Checkbox");

            _filterOutPotientialDuplicatesFromApplePhotosLibrarySubText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_filter_potentialduplicates_description,
                Font = NSFont.SystemFontOfSize(11),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left
            };

            // Fitted like the other subtexts; unlike them, only its width (550 points) is fixed
            // later, so its height follows its content.
            _filterOutPotientialDuplicatesFromApplePhotosLibrarySubText.SizeToFit();
            _filterOutPotientialDuplicatesFromApplePhotosLibrarySubText.SetIdentifier("Preferences_IgnorePhotosLibraryDuplicates_SubText");

            // Label is the tab's visible caption; the identifier on View gives automation a handle
            // on the tab.
            Label = Strings.clouddrive_desktop_preferences_general_title;
            View.SetIdentifier("Preferences_GeneralTab_Button");

            // Every view the constraints refer to is added here, so these calls must stay ahead of
            // CreateConstraints.
            View.AddSubview(_signedInAsLabel);
            View.AddSubview(_customerNameText);
            View.AddSubview(_customerIdentifierText);
            View.AddSubview(_signoutButton);
            View.AddSubview(_manageStorageButton);
            View.AddSubview(_divider);
            View.AddSubview(_systemSettingsLabel);
            View.AddSubview(_startOnStartupCheck);
            View.AddSubview(_includeHiddenFilesCheck);
            View.AddSubview(_includeHiddenFilesSubText);
            View.AddSubview(_enableAutoConnectCheck);
            View.AddSubview(_enableAutoConnectSubText);
            View.AddSubview(_enableNotificationBadgingCheck);
            View.AddSubview(_filterOutPotientialDuplicatesFromApplePhotosLibraryCheck);
            View.AddSubview(_filterOutPotientialDuplicatesFromApplePhotosLibrarySubText);
        }

        /// <summary>
        /// Lays out one vertical chain from the top of View: each view's top is tied to the bottom
        /// of the view above it, and leading edges line up on a 21-point left margin.
        /// </summary>
        private void CreateConstraints()
        {
            // Splat's locator returns null when no IEnvironment is registered, and reading
            // OSVersion would then throw, so the service must be registered before this tab is
            // constructed.
            var env = Locator.Current.GetService<IEnvironment>();
            // Extra gap between the first two checkboxes: on OS version 10.15 the comparison is
            // true and the gap is 10 points; on 10.13 it is false and the gap is 0.
            var offset = env.OSVersion >= new Version("10.14.0") ? 10f : 0f;

            // Signed-in label 21 points from top and left; name 11 below it; identifier centred on
            // the name's line, 8 to its right; sign-out 11 below the name; manage-storage 11 below
            // sign-out; divider 25 below, 1 point high; settings label 25 below it; first checkbox
            // 8 below; then 4-point gaps between groups, with each subtext indented 20 points
            // under its checkbox. The filter checkbox alone has a trailing limit, 20 points inside
            // View.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_signedInAsLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 21f),
                NSLayoutConstraint.Create(_signedInAsLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 21f),

                NSLayoutConstraint.Create(_customerNameText, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _signedInAsLabel, NSLayoutAttribute.Bottom, 1, 11),
                NSLayoutConstraint.Create(_customerNameText, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _signedInAsLabel, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_customerNameText,NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1, CustomerNameTextFieldMaxWidth),

                NSLayoutConstraint.Create(_customerIdentifierText, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _customerNameText, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_customerIdentifierText, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _customerNameText, NSLayoutAttribute.Trailing, 1, 8),
                NSLayoutConstraint.Create(_customerIdentifierText,NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1, CustomerNameEmailFieldMaxWidth),

                NSLayoutConstraint.Create(_signoutButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _customerNameText, NSLayoutAttribute.Bottom, 1, 11),
                NSLayoutConstraint.Create(_signoutButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _customerNameText, NSLayoutAttribute.Leading, 1, 0f),

                NSLayoutConstraint.Create(_manageStorageButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _signoutButton, NSLayoutAttribute.Bottom, 1f, 11f),
                NSLayoutConstraint.Create(_manageStorageButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _customerNameText, NSLayoutAttribute.Leading, 1, 0f),

                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _manageStorageButton, NSLayoutAttribute.Bottom, 1, 25f),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 21f),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, -21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1,1f),

                NSLayoutConstraint.Create(_systemSettingsLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _divider, NSLayoutAttribute.Bottom, 1, 25f),
                NSLayoutConstraint.Create(_systemSettingsLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 21f),

                NSLayoutConstraint.Create(_startOnStartupCheck, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _systemSettingsLabel, NSLayoutAttribute.Bottom, 1, 8),
                NSLayoutConstraint.Create(_startOnStartupCheck, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _systemSettingsLabel, NSLayoutAttribute.Leading, 1, 0),

                NSLayoutConstraint.Create(_includeHiddenFilesCheck, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _startOnStartupCheck, NSLayoutAttribute.Bottom, 1, offset),
                NSLayoutConstraint.Create(_includeHiddenFilesCheck, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _startOnStartupCheck, NSLayoutAttribute.Leading, 1, 0.0f),

                NSLayoutConstraint.Create(_includeHiddenFilesSubText, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _includeHiddenFilesCheck, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_includeHiddenFilesSubText, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _includeHiddenFilesCheck, NSLayoutAttribute.Leading, 1, 20f),
                NSLayoutConstraint.Create(_includeHiddenFilesSubText, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 550),
                NSLayoutConstraint.Create(_includeHiddenFilesSubText, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 32),

                NSLayoutConstraint.Create(_enableAutoConnectCheck, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _includeHiddenFilesSubText, NSLayoutAttribute.Bottom, 1, 4),
                NSLayoutConstraint.Create(_enableAutoConnectCheck, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _systemSettingsLabel, NSLayoutAttribute.Leading, 1, 0),

                NSLayoutConstraint.Create(_enableAutoConnectSubText, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _enableAutoConnectCheck, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_enableAutoConnectSubText, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _enableAutoConnectCheck, NSLayoutAttribute.Leading, 1, 20f),
                NSLayoutConstraint.Create(_enableAutoConnectSubText, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 550),
                NSLayoutConstraint.Create(_enableAutoConnectSubText, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 32),

                NSLayoutConstraint.Create(_enableNotificationBadgingCheck, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _enableAutoConnectSubText, NSLayoutAttribute.Bottom, 1, 4),
                NSLayoutConstraint.Create(_enableNotificationBadgingCheck, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _systemSettingsLabel, NSLayoutAttribute.Leading, 1, 0.0f),

                NSLayoutConstraint.Create(_filterOutPotientialDuplicatesFromApplePhotosLibraryCheck, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _enableNotificationBadgingCheck, NSLayoutAttribute.Bottom, 1, 4),
                NSLayoutConstraint.Create(_filterOutPotientialDuplicatesFromApplePhotosLibraryCheck, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _systemSettingsLabel, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_filterOutPotientialDuplicatesFromApplePhotosLibraryCheck, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, View, NSLayoutAttribute.Trailing, 1, -20),

                NSLayoutConstraint.Create(_filterOutPotientialDuplicatesFromApplePhotosLibrarySubText, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_filterOutPotientialDuplicatesFromApplePhotosLibrarySubText, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck, NSLayoutAttribute.Leading, 1, 20f),
                NSLayoutConstraint.Create(_filterOutPotientialDuplicatesFromApplePhotosLibrarySubText, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 550)
            });
        }

        /// <summary>
        /// True only when the checkbox State is On, so any other state reads as false; the setter
        /// writes only On or Off. The next four properties follow the same rule for their
        /// checkboxes.
        /// </summary>
        public bool StartOnStartup
        {
            get { return _startOnStartupCheck.State == NSCellStateValue.On; }
            set { _startOnStartupCheck.State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
        }

        public bool IncludeHiddenFiles
        {
            get { return _includeHiddenFilesCheck.State == NSCellStateValue.On; }
            set { _includeHiddenFilesCheck.State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
        }

        public bool EnableAutoConnect
        {
            get { return _enableAutoConnectCheck.State == NSCellStateValue.On; }
            set { _enableAutoConnectCheck.State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
        }

        public bool EnableNotificationBadging
        {
            get { return _enableNotificationBadgingCheck.State == NSCellStateValue.On; }
            set { _enableNotificationBadgingCheck.State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
        }

        public bool FilterOutPotientialDuplicatesFromApplePhotosLibrary
        {
            get { return _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck.State == NSCellStateValue.On; }
            set { _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck.State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
        }

        /// <summary>
        /// A null name is turned into an empty string, so the label shows blank.
        /// </summary>
        public void SetCustomerName(string customerName)
        {
            _customerNameText.StringValue = customerName ?? string.Empty;
        }

        /// <summary>
        /// Wraps the value in parentheses: "abc" shows as "(abc)", and a null or empty value shows
        /// as "()" because interpolating null inserts nothing.
        /// </summary>
        public void SetCustomerIdentifier(string customerId)
        {
            _customerIdentifierText.StringValue = $"({customerId})";
        }

        /// <summary>
        /// Declared with new, so it hides the base Dispose instead of overriding it: it runs only
        /// when called through a GeneralPreferencesTabView-typed reference. It disposes the seven
        /// button and checkbox fields before the base tab item.
        /// </summary>
        public new void Dispose()
        {
            _startOnStartupCheck.Dispose();
            _includeHiddenFilesCheck.Dispose();
            _enableAutoConnectCheck.Dispose();
            _signoutButton.Dispose();
            _manageStorageButton.Dispose();
            _enableNotificationBadgingCheck.Dispose();
            _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck.Dispose();
            base.Dispose();
        }
    }
}
