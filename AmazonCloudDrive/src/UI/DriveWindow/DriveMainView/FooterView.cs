/*
 * Builds the footer strip of the main window, with a storage-usage panel on the left, an
 * uploads-progress panel in the middle and a pause/resume-all button on the right, all placed with
 * Auto Layout constraints. The constructor fixes the sizes and opacities first and then calls
 * Initialize, which creates the subviews, links the storage panel's upgrade link to the view
 * model's buy-storage command and forwards button clicks to an observable. Callers push state in
 * through the public setters, and the button's look comes from RefreshFooterPauseResumeButton.
 * Dispose releases the subviews, the subscriptions and the view model, and nulls every field.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Utilities;
using AppKit;
using CoreFoundation;
using static Amazon.CloudDrive.UI.Utilities.ConstraintExtensions;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    public class FooterView : NSView
    {
        #region Private Fields

        private DriveWindowViewModel _driveWindowViewModel;
        private StorageUsageView _storageUsageView;
        /// <summary>
        /// Holds the upgrade-link subscription so Dispose can end it; after that the handler, which
        /// captures the view model, no longer runs.
        /// </summary>
        private System.Reactive.Disposables.CompositeDisposable _storageUsageViewScope;
        private UploadsView _uploadsView;
        private DriveButton _footerPauseButton;
        /// <summary>
        /// Rebroadcasts each button click, and is exposed only as an IObservable through
        /// OnFooterPauseResumeClick.
        /// </summary>
        private System.Reactive.Subjects.Subject<System.Reactive.Unit> _onFooterPauseResumeClick;

        private readonly float _leftMargin;
        private readonly float _rightMargin;
        private readonly float _storageUsageWidth;
        private readonly float _storageUsageHeight;
        private readonly float _pauseButtonHeight;
        private readonly float _distanceFromUploadsToPauseButton;
        private readonly float _uploadsHeight;
        private readonly float _uploadsMinWidth;
        private readonly float _pauseButtonFontSize;
        /// <summary>
        /// The disabled value is used for both the normal and the hover opacity, so a disabled icon
        /// does not brighten under the pointer.
        /// </summary>
        private readonly float _pauseButtonImageOpacityDisabled;
        private readonly float _pauseButtonImageOpacity;
        private readonly float _pauseButtonImageOpacityOnHover;

        #endregion

        #region Constructors
        public FooterView(DriveWindowViewModel driveWindowViewModel)
        {
            // The argument is checked before anything else because Initialize reads AccountInfo
            // from it.
            if (driveWindowViewModel == null)
            {
                throw new ArgumentNullException(nameof(driveWindowViewModel));
            }

            _storageUsageWidth = 337f;
            _storageUsageHeight = 60f;
            _pauseButtonHeight = 40f;
            _distanceFromUploadsToPauseButton = 15f;
            _uploadsHeight = 78f;
            _uploadsMinWidth = 150f;
            _pauseButtonFontSize = 15f;
            _pauseButtonImageOpacityDisabled = 0.4f;
            _pauseButtonImageOpacity = 0.6f;
            _pauseButtonImageOpacityOnHover = 1f;

            _driveWindowViewModel = driveWindowViewModel;
            // The parent positions this view with constraints, so AppKit must not add constraints
            // of its own from the autoresizing mask.
            TranslatesAutoresizingMaskIntoConstraints = false;
            WantsLayer = true;
            // This runs last because the button setup and the constraints in Initialize read the
            // size and opacity fields assigned above.
            Initialize();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Subscribers can listen for clicks, but they cannot push values, because only the Subject
        /// itself is hidden behind the interface.
        /// </summary>
        public IObservable<System.Reactive.Unit> OnFooterPauseResumeClick => _onFooterPauseResumeClick;
        #endregion
        #region Public Methods
        /// <summary>
        /// A null argument throws even when there is no uploads view; once Dispose has nulled the
        /// view, a valid call does nothing.
        /// </summary>
        public void SetFileRemainingFilesText(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            _uploadsView?.UpdateRemainingFilesText(text);
        }

        /// <summary>
        /// After Dispose the view is null, so this returns without doing anything.
        /// </summary>
        public void SetUploadsViewHidden(bool hidden)
        {
            if (_uploadsView == null)
            {
                return;
            }
            _uploadsView.Hidden = hidden;
        }

        public void SetUploadsViewTimeRemainingText(string time)
        {
            if (time == null)
            {
                throw new ArgumentNullException(nameof(time));
            }
            _uploadsView?.UpdateTimeRemainingText(time);
        }

        /// <summary>
        /// The button field must still be set, so this must not be called after Dispose. For
        /// example, paused=true and enabled=false give the resume title, the play icon, a disabled
        /// button, and 0.4 opacity both normally and on hover.
        /// </summary>
        public void RefreshFooterPauseResumeButton(bool paused, bool enabled)
        {
            // The button title, text color, image asset and its color reflect the action the button takes not its current state
            _footerPauseButton.Title = paused ? Strings.clouddrive_desktop_backupscreen_resumeallbackups
                : Strings.clouddrive_desktop_backupscreen_pauseallbackups;

            // set button image here
            _footerPauseButton.Image = paused ? Images.Assets[ImageType.MediaPlayInline] : Images.Assets[ImageType.MediaPauseInline];

            _footerPauseButton.Enabled = enabled;
            // An enabled button goes from 0.6 opacity to 1.0 on hover.
            _footerPauseButton.ImageOpacityOnHover = enabled ? _pauseButtonImageOpacityOnHover : _pauseButtonImageOpacityDisabled;
            _footerPauseButton.ImageOpacity = enabled ? _pauseButtonImageOpacity: _pauseButtonImageOpacityDisabled;
        }

        public void HideShowFooterPauseResumeButton(bool hide)
        {
            _footerPauseButton.Hidden = hide;
        }
        #endregion

        #region Private Methods

        private void Initialize()
        {
            // The subject and the scope are created before the subscriptions below that feed or
            // collect them.
            _onFooterPauseResumeClick = new System.Reactive.Subjects.Subject<System.Reactive.Unit>();
            _storageUsageViewScope = new System.Reactive.Disposables.CompositeDisposable();

            _storageUsageView = new StorageUsageView(_driveWindowViewModel.AccountInfo);
            _storageUsageView.SetBackgroundColor(NSColor.Clear);
            // If the storage view exposes no hyperlink observable, no subscription is made.
            // Otherwise each emission runs the buy-storage command with a null parameter.
            _storageUsageView.UpgradeStorageHyperlink?.Subscribe(
                (x) =>
                {
                    _driveWindowViewModel.BuyMoreStorageCommand.Execute(null);
                }).WithScope(_storageUsageViewScope);
            _uploadsView = new UploadsView();
            _uploadsView.SetBackgroundColor(NSColor.Clear);

            // The button starts in the pause state, which matches what
            // RefreshFooterPauseResumeButton sets for paused=false.
            _footerPauseButton = DriveButton.ImageTextButton(Images.Assets[ImageType.MediaPauseInline], Strings.clouddrive_desktop_backupscreen_pauseallbackups, 20.0f);
            _footerPauseButton.Identifier = "MainView_FooterPause_Button";
            _footerPauseButton.ImageOpacity = _pauseButtonImageOpacity;
            _footerPauseButton.ImageOpacityOnHover = _pauseButtonImageOpacityOnHover;
            _footerPauseButton.FontSize = _pauseButtonFontSize;
            _footerPauseButton.ImagePadding = 8.0f;
            _footerPauseButton.HorizontalPadding = 16.0f;
            _footerPauseButton.TextVerticalOffset = -3.0f;
            // Each click is passed on as a Unit into the subject.
            _footerPauseButton.AsObservable().Subscribe(unit =>
            {
                _onFooterPauseResumeClick.OnNext(unit);
            });

            // The subviews are added before the constraints that link them to this view. The
            // layout fixes the storage panel at 337x60, keeps uploads exactly 8 points right of it
            // and 15 left of the button, and lets uploads grow from a 150-point minimum. The
            // footer therefore needs at least 337+8+150+15 = 510 points plus the button's width.
            AddSubview(_storageUsageView);
            AddSubview(_uploadsView);
            AddSubview(_footerPauseButton);

            //Layout
            AddConstraints(
                _storageUsageView.SameLeadingAs(this).Plus(_leftMargin),
                _storageUsageView.CenteredVertically(this),
                _storageUsageView.WithWidth(_storageUsageWidth),
                _storageUsageView.WithHeight(_storageUsageHeight),
                _footerPauseButton.SameTrailingAs(this).Plus(-_rightMargin),
                _footerPauseButton.CenteredVertically(this),
                _footerPauseButton.WithHeight(_pauseButtonHeight),
                _uploadsView.ToTheLeftOf(_footerPauseButton).Plus(-_distanceFromUploadsToPauseButton),
                _uploadsView.CenteredVertically(this),
                _uploadsView.WithHeight(_uploadsHeight),
                _uploadsView.WithWidth(_uploadsMinWidth).OrGreaterThan(),
                _uploadsView.ToTheRightOf(_storageUsageView).Plus(8.0f));
        }

        /// <summary>
        /// Child objects are disposed only on the managed path (disposing=true), but the fields are
        /// nulled on both paths. This makes later calls to the guarded setters do nothing. The view
        /// model passed in is disposed here as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _driveWindowViewModel?.Dispose();
                _storageUsageView?.Dispose();
                _storageUsageViewScope?.Dispose();
                _uploadsView?.Dispose();
                _footerPauseButton?.Dispose();
                _onFooterPauseResumeClick?.Dispose();
            }
            _driveWindowViewModel = null;
            _storageUsageView = null;
            _storageUsageViewScope = null;
            _uploadsView = null;
            _footerPauseButton = null;
            _onFooterPauseResumeClick = null;
            base.Dispose(disposing);
        }
        #endregion
    }
}
