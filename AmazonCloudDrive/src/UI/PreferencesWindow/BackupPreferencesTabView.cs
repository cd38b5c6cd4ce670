/*
 * Builds the backup tab of the preferences window: a bold heading label above a rounded button,
 * positioned with Auto Layout against the tab's view. Both constructors run the same setup, which
 * adds the views before constraining them. Clicks on the button reach callers through ResetBackup
 * as a stream of values that carry no data.
 */
using System;
using System.Reactive;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    public class BackupPreferencesTabView : NSTabViewItem
    {
        NSTextField _resetBackupLabel;
        NSButton _resetBackupButton;

        /// <summary>
        /// Relies on the button created during construction, so it has a value once either
        /// constructor has run.
        /// </summary>
        public IObservable<Unit> ResetBackup {
            get {
                return _resetBackupButton.AsObservable();
            }
        }

        /// <summary>
        /// Used when an existing native object is wrapped from its handle; it still builds the
        /// subviews itself.
        /// </summary>
        public BackupPreferencesTabView (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        public BackupPreferencesTabView ()
        {
            Initialize ();
        }

        void Initialize ()
        {
            Label = Strings.clouddrive_desktop_preferences_backup_title;

            CreateAndAddViews ();
            // Must follow CreateAndAddViews, because the constraints refer to both subviews and
            // need them already inside View.
            CreateConstraints ();
        }

        void CreateAndAddViews ()
        {
            // Turning off autoresizing translation keeps masks from adding conflicting
            // constraints; the other settings make the field a static label.
            _resetBackupLabel = new NSTextField () {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_backup_reset_title,
                Font = NSFont.BoldSystemFontOfSize (13),
                TextColor = UIExtensions.PrimaryTextColor,
                Alignment = NSTextAlignment.Left
            };
			
            _resetBackupButton = new NSButton () {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Title = Strings.clouddrive_desktop_preferences_backup_reset_button_text,
                Font = NSFont.SystemFontOfSize (12),
                BezelStyle = NSBezelStyle.Rounded,
                Alignment = NSTextAlignment.Center
            };

            View.AddSubview (_resetBackupLabel);
            View.AddSubview (_resetBackupButton);
        }

        void CreateConstraints ()
        {
            // The label sits 21 points from View's top and leading edges, and the button sits 10
            // points below the label on the same leading edge, so at x = 21. With no width or
            // height constraints, both sizes come from their content.
            View.AddConstraints (new [] {
                NSLayoutConstraint.Create (_resetBackupLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 21),

                NSLayoutConstraint.Create (_resetBackupLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 21),

                NSLayoutConstraint.Create (_resetBackupButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _resetBackupLabel, NSLayoutAttribute.Bottom, 1, 10),

                NSLayoutConstraint.Create (_resetBackupButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _resetBackupLabel, NSLayoutAttribute.Leading, 1, 0),
            });
        }

        /// <summary>
        /// Hides the base Dispose rather than overriding it, so this body runs only when called
        /// through this type.
        /// </summary>
        public new void Dispose ()
        {
            _resetBackupLabel.Dispose ();
            _resetBackupButton.Dispose ();

            base.Dispose ();
        }
    }
}
