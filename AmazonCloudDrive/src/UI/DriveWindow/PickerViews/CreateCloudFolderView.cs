/*
 * Lays out a new-folder form: a prompt label, a text input, an error-coloured status line, a
 * spinner that overlays the right end of the input, and Create and Cancel buttons at the bottom
 * right. All views are created and added first and constrained afterwards, because AppKit
 * constraints can only join views that already share this superview. The view holds no logic; a
 * controller reads FolderName, writes StatusLabelText, toggles the spinner with Loading and
 * subscribes to CreateClicked and CancelClicked.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Utilities;
using Color = System.Drawing.Color;
using ConstraintExtensions = Amazon.CloudDrive.UI.Utilities.ConstraintExtensions;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews;

public class CreateCloudFolderView : NSView
{
    private NSTextField _createFolderLabel;
    private NSTextField _createFolderInput;

    private NSTextField _statusLabel;

    private NSButton _createButton;
    private NSButton _cancelButton;

    private NSProgressIndicator _createProgressIndicator;

    public CreateCloudFolderView()
    {
        Initialize();
    }

    private void Initialize()
    {
        TranslatesAutoresizingMaskIntoConstraints = false;
        this.SetBackgroundColor(UIExtensions.BackgroundColor);

        CreateAndAddViews();
        AddConstraints();
    }

    private void CreateAndAddViews()
    {
        _createFolderLabel = new NSTextField
        {
            Font = NSFont.SystemFontOfSize(14),
            Editable = false,
            Bordered = false,
            Selectable = false,
            BackgroundColor = NSColor.Clear,
            TranslatesAutoresizingMaskIntoConstraints = false,
            Identifier = "_createFolderLabel",
            TextColor = UIExtensions.PrimaryTextColor,
            StringValue = Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_message
        };

        _createFolderInput = new NSTextField
        {
            Font = NSFont.SystemFontOfSize(12),
            FocusRingType = NSFocusRingType.Exterior,
            TranslatesAutoresizingMaskIntoConstraints = false,
            Identifier = "_createFolderInput",
            BackgroundColor = NSColor.White,
            TextColor = NSColor.Black
        };
        // Required (1000) vertical hugging and compression resistance keep the input at its
        // natural height, so the spinner, whose height is derived from it, follows the input
        // instead of stretching it.
        _createFolderInput.SetContentCompressionResistancePriority(1000, NSLayoutConstraintOrientation.Vertical);
        _createFolderInput.SetContentHuggingPriorityForOrientation(1000, NSLayoutConstraintOrientation.Vertical);

        _statusLabel = new NSTextField
        {
            Font = NSFont.SystemFontOfSize(12),
            Editable = false,
            Bordered = false,
            Selectable = false,
            BackgroundColor = NSColor.Clear,
            TranslatesAutoresizingMaskIntoConstraints = false,
            Identifier = "_statusLabel",
            TextColor = UIExtensions.ErrorTextColor,
            StringValue = string.Empty
        };

        _createButton = new CapsuleButtonPrimary
        {
            Title = Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_createbutton,
            TranslatesAutoresizingMaskIntoConstraints = false,
            Identifier = "_createButton",
            KeyEquivalent = "\r"
        };

        _cancelButton = new CapsuleButtonSecondary
        {
            Title = Strings.clouddrive_desktop_clouddrivepicker_cancelbutton,
            TranslatesAutoresizingMaskIntoConstraints = false,
            Identifier = "DownloadView_Cancel_Button",
            KeyEquivalent = "\u001B"
        };

        // With IsDisplayedWhenStopped false, the spinner is visible only while animating, that is,
        // between Loading(true) and Loading(false).
        _createProgressIndicator = new NSProgressIndicator
        {
            TranslatesAutoresizingMaskIntoConstraints = false,
            Indeterminate = true,
            IsDisplayedWhenStopped = false,
            Style = NSProgressIndicatorStyle.Spinning,
            Identifier = "_createProgressIndicator"
        };
        // At 900 the spinner's own size yields to the required height and width constraints that
        // derive it from the input.
        _createProgressIndicator.SetContentCompressionResistancePriority(900, NSLayoutConstraintOrientation.Vertical);
        _createProgressIndicator.SetContentHuggingPriorityForOrientation(900, NSLayoutConstraintOrientation.Vertical);

        AddSubview(_createFolderLabel);
        AddSubview(_createFolderInput);
        AddSubview(_statusLabel);
        AddSubview(_createButton);
        AddSubview(_cancelButton);
        AddSubview(_createProgressIndicator);
    }

    /// <summary>
    /// The spinner's right edge is 10 points inside the input's right edge, vertically centred on
    /// it. Its height is 0.85 of the input's and its width equals its height, so a 22-point input
    /// gives an 18.7-point square. Create shares the input's right edge and sits 30 points above
    /// the bottom; Cancel ends 10 points left of Create with the same top. Nothing ties the status
    /// line to the buttons, so the view's overall height is set from outside.
    /// </summary>
    private void AddConstraints()
    {
        AddConstraints(
            NSLayoutConstraint.Create(_createFolderLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this,
                NSLayoutAttribute.Top, 1.0f, 30),
            NSLayoutConstraint.Create(_createFolderLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this,
                NSLayoutAttribute.Leading, 1.0f, 25),

            NSLayoutConstraint.Create(_createFolderInput, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                _createFolderLabel, NSLayoutAttribute.Bottom, 1.0f, 12),
            NSLayoutConstraint.Create(_createFolderInput, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                _createFolderLabel, NSLayoutAttribute.Leading, 1.0f, 0),
            NSLayoutConstraint.Create(_createFolderInput, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing,
                1.0f, -25),

            NSLayoutConstraint.Create(_createProgressIndicator, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                _createFolderInput, NSLayoutAttribute.Trailing, 1.0f, -10),
            NSLayoutConstraint.Create(_createProgressIndicator, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                _createFolderInput, NSLayoutAttribute.CenterY, 1.0f, 0),
            NSLayoutConstraint.Create(_createProgressIndicator, NSLayoutAttribute.Height, NSLayoutRelation.Equal,
                _createFolderInput, NSLayoutAttribute.Height, 0.85f, 0),
            NSLayoutConstraint.Create(_createProgressIndicator, NSLayoutAttribute.Width, NSLayoutRelation.Equal,
                _createProgressIndicator, NSLayoutAttribute.Height, 1.0f, 0),

            NSLayoutConstraint.Create(_createButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _createFolderInput,
                NSLayoutAttribute.Trailing, 1.0f, 0),
            NSLayoutConstraint.Create(_createButton, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom,
                1.0f, -30),

            NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _createButton,
                NSLayoutAttribute.Leading, 1.0f, -10),
            NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _createButton,
                NSLayoutAttribute.Top, 1.0f, 0),

            NSLayoutConstraint.Create(_statusLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                _createFolderInput, NSLayoutAttribute.Bottom, 1.0f, 10),
            NSLayoutConstraint.Create(_statusLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                _createFolderLabel, NSLayoutAttribute.Leading, 1.0f, 0)
        );
    }

    /// <summary>
    /// Dispatches through InvokeOnMainThread, so it can be called from a background continuation;
    /// true starts the spinner, false stops and hides it.
    /// </summary>
    public void Loading(bool isLoading)
    {
        InvokeOnMainThread(() =>
        {
            if (isLoading)
            {
                _createProgressIndicator.StartAnimation(this);
                return;
            }

            _createProgressIndicator.StopAnimation(this);
        });
    }

    /// <summary>
    /// Reads and writes go straight to the label with no thread hop, so use it on the main thread;
    /// an empty string clears the message.
    /// </summary>
    public string StatusLabelText
    {
        get => _statusLabel.StringValue;
        set => _statusLabel.StringValue = value;
    }

    /// <summary>
    /// Returns the text exactly as typed, untrimmed; the controller trims it before validating.
    /// </summary>
    public string FolderName
    {
        get => _createFolderInput.StringValue;
        set => _createFolderInput.StringValue = value;
    }

    /// <summary>
    /// These are null only if the buttons were never created; CreateAndAddViews creates both during
    /// construction.
    /// </summary>
    public IObservable<Unit> CreateClicked => _createButton?.AsObservable();
    public IObservable<Unit> CancelClicked => _cancelButton?.AsObservable();
}
