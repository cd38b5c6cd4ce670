/*
 * Builds a preferences panel holding a tab view with OK and Cancel buttons, and exposes the three
 * through read-only properties so other code can fill the tabs and handle clicks. Both
 * constructors run Initialize. Initialize turns on layer backing, creates and adds the subviews,
 * then pins the buttons with Auto Layout. Dispose releases the subviews and clears their fields.
 */
using System;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using AppKit;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.PreferencesWindow;

public class PreferencesView : NSView
{
    private NSTabView _tabControl;
    private NSButton _okButton;
    private NSButton _cancelButton;

    public NSTabView TabControl => _tabControl;
    public NSButton OkButton => _okButton;
    public NSButton CancelButton => _cancelButton;

    public PreferencesView(IntPtr handle) : base(handle)
    {
        Initialize();
    }

    public PreferencesView() => Initialize();

    private void Initialize()
    {
        WantsLayer = true;
        CanDrawSubviewsIntoLayer = true;

        // Must run before CreateConstraints, because the constraints refer to both buttons and
        // need them to be subviews already.
        CreateAndAddViews();
        CreateConstraints();
    }

    private void CreateAndAddViews()
    {
        // Setting KeyEquivalent to a carriage return lets the Return key press this button.
        _okButton = new CapsuleButtonPrimary(null)
        {
            Title = Strings.clouddrive_desktop_preferences_okButton, 
            KeyEquivalent = "\r"
        };

        _okButton.SetIdentifier("Preferences_Save_Button");
        
        _cancelButton = new CapsuleButtonTertiary(null)
        {
            Title = Strings.clouddrive_desktop_cancel
        };

        _cancelButton.SetIdentifier("Preferences_Cancel_Button");
        
        // The tab view keeps this fixed frame, since CreateConstraints adds no constraints for it.
        _tabControl = new NSTabView(new CGRect(20, 60, 660, 500));

        AddSubview(_okButton);
        AddSubview(_cancelButton);
        AddSubview(_tabControl);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
          _tabControl?.Dispose();
          _okButton?.Dispose();
          _cancelButton?.Dispose();
        }

        // The fields are cleared on both the disposing and finalizer paths, so the properties
        // return null afterwards.
        _tabControl = null;
        _okButton = null;
        _cancelButton = null;

        base.Dispose(disposing);
    }

    private void CreateConstraints()
    {
        // The OK button's bottom and trailing edges sit 20 points inside this view, and it is at
        // least 70 wide. Cancel is centered vertically on OK, with its trailing edge 10 points
        // left of OK's leading edge, and is also at least 70 wide.
        AddConstraints([

            // Ok Button
            NSLayoutConstraint.Create(_okButton, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, 
                NSLayoutAttribute.Bottom, 1, -20f),
            NSLayoutConstraint.Create(_okButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this,
                NSLayoutAttribute.Trailing, 1, -20f),
            NSLayoutConstraint.Create(_okButton, NSLayoutAttribute.Width, NSLayoutRelation.GreaterThanOrEqual, null, 
                NSLayoutAttribute.NoAttribute, 1, 70),
            
            // Cancel Button
            NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _okButton, 
                NSLayoutAttribute.CenterY, 1, 0),
            NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _okButton, 
                NSLayoutAttribute.Leading, 1, -10f),
            NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.Width, NSLayoutRelation.GreaterThanOrEqual, null, 
                NSLayoutAttribute.NoAttribute, 1, 70),
        ]);
    }
}
