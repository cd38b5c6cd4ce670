/*
 * Lays out the backup tab's header strip: a primary add-backup button, a secondary pause/resume
 * button to its right and a one-point divider along the bottom. Both buttons expose their clicks
 * as observables. The pause/resume button is also driven from outside through methods that set its
 * enabled state, visibility and title. The view sets no height of its own, so its host sizes it,
 * and both buttons stay vertically centred in whatever height it gets.
 */
using System;
using System.Reactive;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews;

public class BackupHeaderView : NSView
{
    private NSButton _addBackupButton;
    private NSButton _pauseResumeButton;
    private NSBox _divider;

    public BackupHeaderView()
    {
        TranslatesAutoresizingMaskIntoConstraints = false;

        Initialize();
    }

    /// <summary>
    /// Each read builds an observable from the button, so it is only valid after Initialize has
    /// created the buttons, which the constructor already ensures.
    /// </summary>
    public IObservable<Unit> AddBackupButtonClicked => _addBackupButton.AsObservable();

    public IObservable<Unit> PauseResumeButtonClicked => _pauseResumeButton.AsObservable();

    private void Initialize()
    {
        this.SetBackgroundColor(UIExtensions.BackgroundColor);

        // The pause/resume button starts with the pause-all title until a caller replaces it
        // through UpdateButtonText.
        _addBackupButton = new CapsuleButtonPrimary(null);
        _addBackupButton.Title = Strings.clouddrive_desktop_statuswindow_scheduletab_mainview_addschedulebuttontitle;
        _addBackupButton.SetIdentifier("BackupView_AddBackup_Button");
        _pauseResumeButton = new CapsuleButtonSecondary(null);
        _pauseResumeButton.Title = Strings.clouddrive_desktop_backupscreen_pauseallbackups;
        _pauseResumeButton.SetIdentifier("BackupView_PauseResume_Button");
        _divider = UIExtensions.NewDivider();

        AddSubview(_addBackupButton);
        AddSubview(_pauseResumeButton);
        AddSubview(_divider);

        // Both buttons get a minimum width of 160 points, so they can grow for longer titles but
        // never shrink below it. The add button sits 15 points from the leading edge and the pause
        // button 5 points after the add button's trailing edge.
        var buttonWidth = 160f;
        AddConstraints(
            NSLayoutConstraint.Create(
                _addBackupButton,
                NSLayoutAttribute.CenterY,
                NSLayoutRelation.Equal,
                this,
                NSLayoutAttribute.CenterY,
                1.0f,
                0.0f),
            NSLayoutConstraint.Create(
                _addBackupButton,
                NSLayoutAttribute.Leading,
                NSLayoutRelation.Equal,
                this,
                NSLayoutAttribute.Leading,
                1.0f,
                15f),
            NSLayoutConstraint.Create(
                _addBackupButton,
                NSLayoutAttribute.Width,
                NSLayoutRelation.GreaterThanOrEqual,
                null,
                NSLayoutAttribute.NoAttribute,
                1.0f,
                buttonWidth),
            NSLayoutConstraint.Create(
                _pauseResumeButton,
                NSLayoutAttribute.CenterY,
                NSLayoutRelation.Equal,
                this,
                NSLayoutAttribute.CenterY,
                1.0f,
                0.0f),
            NSLayoutConstraint.Create(
                _pauseResumeButton,
                NSLayoutAttribute.Width,
                NSLayoutRelation.GreaterThanOrEqual,
                null,
                NSLayoutAttribute.NoAttribute,
                1.0f,
                buttonWidth),
            NSLayoutConstraint.Create(
                _pauseResumeButton,
                NSLayoutAttribute.Leading,
                NSLayoutRelation.Equal,
                _addBackupButton,
                NSLayoutAttribute.Trailing,
                1.0f,
                5f),
            _divider.WithHeight(1),
            _divider.SameLeftAs(this),
            _divider.SameRightAs(this),
            _divider.SameBottomAs(this)
        );
    }

    /// <summary>
    /// Only the pause/resume button is affected; the add button stays enabled.
    /// </summary>
    public void EnableButton(bool enabled)
    {
        _pauseResumeButton.Enabled = enabled;
    }

    /// <summary>
    /// Hiding the button does not remove its constraints, so the layout of the add button stays the
    /// same.
    /// </summary>
    public void ToggleButton(bool visible)
    {
        _pauseResumeButton.Hidden = !visible;
    }

    /// <summary>
    /// Replaces the pause/resume title; a null text is rejected before the title changes.
    /// </summary>
    public void UpdateButtonText(string text)
    {
        _ = Guard.NotNull(text, nameof(text));

        _pauseResumeButton.Title = text;
    }

    #region Dispose

    /// <summary>
    /// Both buttons are disposed when disposing is true, and the fields are cleared on either path.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _addBackupButton?.Dispose();
            _pauseResumeButton?.Dispose();
        }

        _addBackupButton = null;
        _pauseResumeButton = null;

        base.Dispose(disposing);
    }

    #endregion
}
