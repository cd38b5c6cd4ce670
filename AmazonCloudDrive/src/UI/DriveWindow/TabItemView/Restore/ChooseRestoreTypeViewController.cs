/*
 * Builds the restore tab's choice screen. It shows a header, a large button for downloading
 * folders, an optional button for downloading albums, and a cancel button. Everything is built in
 * the constructor. AddCommonViews runs before AddAlbumDownloadOption, which completes the layout
 * depending on RestoreTabViewModel.AlbumDownloadsEnabled. WireEvents keeps the cancel button tied
 * to ForceEmptyState in both directions. The button click streams are exposed as observables for
 * the owner to subscribe to. All subscriptions live in one CompositeDisposable, and Dispose
 * releases that together with the subviews.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using CoreGraphics;
using JetBrains.Annotations;
using ReactiveUI;
using Serilog;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Foundation;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DriveWindow.RestoreTab;
using Amazon.CloudDrive.Resources;
using Splat;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Restore
{
    public class ChooseRestoreTypeViewController : NSViewController
    {
        /// <summary>
        /// Both icons are static, so the theme token is resolved once, when the type is first
        /// initialized, and the result is shared by all instances.
        /// </summary>
        private static readonly NSImage DownloadFolderIcon = NSImage.ImageNamed(UIExtensions.StringTokenFromTheme("folder-large-light", "folder-large-dark"));
        private static readonly NSImage DownloadAlbumIcon = NSImage.ImageNamed(UIExtensions.StringTokenFromTheme("album-large-light", "album-large-dark"));

        private readonly RestoreTabViewModel _restoreTabViewModel;
        private CompositeDisposable _scope;
        private NSTextField _restoreHeaderView;
        private PhotosButton _downloadFoldersButton;
        private PhotosButton _downloadAlbumsButton;
        private NSButton _cancelButton;
        private readonly DriveWindowViewModel _driveWindowViewModel;

        /// <summary>
        /// The DriveWindowViewModel comes from the Splat locator and must be set before Initialize
        /// runs, because Initialize reads it to choose the background color.
        /// </summary>
        public ChooseRestoreTypeViewController(RestoreTabViewModel restoreTabViewModel)
        {
            if (restoreTabViewModel == null)
            {
                throw new ArgumentNullException(nameof(restoreTabViewModel), "[NullGuard] restoreTabViewModel is null.");
            }
            _driveWindowViewModel = Locator.Current.GetService<DriveWindowViewModel>();
            _restoreTabViewModel = restoreTabViewModel;
            Initialize();
        }

        /// <summary>
        /// Returns null only when the folders button is not set. The constructor always creates it,
        /// and Dispose clears it again.
        /// </summary>
        public IObservable<System.Reactive.Unit> DownloadFilesAndFoldersButton {
            get {
                var nsButton = _downloadFoldersButton;
                if (nsButton == null)
                {
                    return null;
                }
                return nsButton.AsObservable();
            }
        }

        [CanBeNull]
        public IObservable<System.Reactive.Unit> DownloadAlbumsButton {
            get {
                var nsButton = _downloadAlbumsButton;
                if (nsButton == null)
                {
                    return null;
                }
                return nsButton.AsObservable();
            }
        }

        private void Initialize()
        {
            View = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(ChooseRestoreTypeViewController)
            };
            // The background is clear when EnableCXUploadSimplification is on; otherwise the
            // themed background color is used.
            View.SetBackgroundColor(_driveWindowViewModel.EnableCXUploadSimplification ? NSColor.Clear : UIExtensions.BackgroundColor);

            CreateAndAddViews();
            WireEvents();
        }

        /// <summary>
        /// The order matters: AddAlbumDownloadOption sets constraints on the header and the folders
        /// button that AddCommonViews creates.
        /// </summary>
        private void CreateAndAddViews()
        {
            AddCommonViews();
            AddAlbumDownloadOption();
        }

        /// <summary>
        /// The header is centered, sits 49 points from the top and is 352 points wide. The cancel
        /// button is centered 62 points below the folders button. The folders button only gets its
        /// own position in AddAlbumDownloadOption.
        /// </summary>
        private void AddCommonViews()
        {
            _restoreHeaderView = new NSTextField() {
                Font = NSFont.SystemFontOfSize(20f),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "DownloadView_EmptyStateHeaderTitle_Text",
                LineBreakMode = NSLineBreakMode.ByWordWrapping,
                TextColor = UIExtensions.LightFontColor,
                Alignment = NSTextAlignment.Center
            };
            _downloadFoldersButton = new BigSelectableButton
            {
                Image = DownloadFolderIcon,
                Title = Strings.clouddrive_desktop_restore_downloadfolder,
                ImageSize = new CGSize(96, 96),
                FontSize = 16f
            };
            _downloadFoldersButton.SetIdentifier("DownloadView_EmptyStateFolders_Button");
            _cancelButton = DriveButton.SecondaryButton(Strings.clouddrive_desktop_cancel);
            // The cancel button starts visible only while ForceEmptyState is true; WireEvents
            // keeps it in step after that.
            _cancelButton.Hidden = !_restoreTabViewModel.ForceEmptyState;

            View.AddSubview(_restoreHeaderView);
            View.AddSubview(_downloadFoldersButton);
            View.AddSubview(_cancelButton);
            View.AddConstraints(new NSLayoutConstraint[]
            {
                NSLayoutConstraint.Create(_restoreHeaderView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterX, 1f, 0),
                NSLayoutConstraint.Create(_restoreHeaderView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1f, 49),
                NSLayoutConstraint.Create(_restoreHeaderView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 352),

                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _restoreHeaderView, NSLayoutAttribute.CenterX, 1f, 0),
                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _downloadFoldersButton, NSLayoutAttribute.Bottom, 1f, 62)
            });
        }

        /// <summary>
        /// With albums disabled, the folders button is centered 75 points below the header. With
        /// albums enabled, the folders button's right edge sits 36 points left of the header's
        /// center and the albums button's left edge 36 points right of it. That leaves a 72-point
        /// gap, with the two tops aligned.
        /// </summary>
        private void AddAlbumDownloadOption()
        {
            if (!_restoreTabViewModel.AlbumDownloadsEnabled)
            {
                _restoreHeaderView.StringValue = Strings.clouddrive_desktop_clouddrivepicker_download_selectfoldermessage;
                View.AddConstraints(new NSLayoutConstraint[]
                {
                    NSLayoutConstraint.Create(_downloadFoldersButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _restoreHeaderView, NSLayoutAttribute.Bottom, 1f, 75),
                    NSLayoutConstraint.Create(_downloadFoldersButton, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _restoreHeaderView, NSLayoutAttribute.CenterX, 1f, 0),
                });
            }
            else
            {
                _restoreHeaderView.StringValue = Strings.clouddrive_desktop_restore_header;
                _downloadAlbumsButton = new BigSelectableButton
                {
                    Image = DownloadAlbumIcon,
                    Title = Strings.clouddrive_desktop_restore_downloadalbum,
                    ImageSize = new CGSize(96, 96),
                    FontSize = 16f
                };
                _downloadAlbumsButton.SetIdentifier("DownloadView_EmptyStateAlbums_Button");

                View.AddSubview(_downloadAlbumsButton);
                View.AddConstraints(new NSLayoutConstraint[]
                {
                    NSLayoutConstraint.Create(_downloadFoldersButton, NSLayoutAttribute.Right, NSLayoutRelation.Equal, _restoreHeaderView, NSLayoutAttribute.CenterX, 1f, -36f),
                    NSLayoutConstraint.Create(_downloadFoldersButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _restoreHeaderView, NSLayoutAttribute.Bottom, 1f, 75),

                    NSLayoutConstraint.Create(_downloadAlbumsButton, NSLayoutAttribute.Left, NSLayoutRelation.Equal, _restoreHeaderView, NSLayoutAttribute.CenterX, 1f, 36f),
                    NSLayoutConstraint.Create(_downloadAlbumsButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _downloadFoldersButton, NSLayoutAttribute.Top, 1f, 0)
                });
            }
        }

        /// <summary>
        /// Any change to ForceEmptyState shows or hides the cancel button on the main thread.
        /// Clicking cancel sets ForceEmptyState to false, which in turn hides the button through
        /// the first subscription.
        /// </summary>
        private void WireEvents()
        {
            _scope = new CompositeDisposable();
            _restoreTabViewModel.ObservableForPropertyValue(x => x.ForceEmptyState)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(shouldShowCancelButton =>
                {
                    _cancelButton.Hidden = !shouldShowCancelButton;
                })
                .WithScope(_scope);
            _cancelButton.AsObservable()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    _restoreTabViewModel.ForceEmptyState = false;
                })
                .WithScope(_scope);
        }

        /// <summary>
        /// The subviews and the subscription scope are only disposed on the disposing path. The
        /// fields are cleared on both paths, so the button observables return null afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                _scope?.Dispose();
                _restoreHeaderView?.Dispose();
                _downloadFoldersButton?.Dispose();
                _downloadAlbumsButton?.Dispose();
                _cancelButton?.Dispose();
            }
            _scope = null;
            _restoreHeaderView = null;
            _downloadFoldersButton = null;
            _downloadAlbumsButton = null;
            _cancelButton = null;
            base.Dispose(disposing);
        }
    }
}
