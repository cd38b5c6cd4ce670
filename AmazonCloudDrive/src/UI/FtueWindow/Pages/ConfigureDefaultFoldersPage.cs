/*
 * Shows the first-run page for picking default backup folders, with two folder tiles that are
 * filled from the view model's pictures and movies entries. AddLoadingView can show a centered
 * 24-point spinner first. AddMainView then removes that spinner and its constraints, and builds a
 * header, a subheader, the horizontal pair of tiles and an info line. ConfigureView, the selection
 * setters, UpdateExtraInfo and the two selection streams work only after AddMainView, because they
 * all use views created there.
 */
using System;
using System.Reactive;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Utilities;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.FtueWindow.Pages
{
    public class ConfigureDefaultFoldersPage : NSView
    {
        private Controls.ColoredProgressIndicator? _loadingViewIndicator;
        /// <summary>
        /// Kept so AddMainView can remove exactly the spinner's constraints; it is null when no
        /// spinner is showing.
        /// </summary>
        private NSLayoutConstraint[] _loadingViewConstraints;
        private NSView _headerView;
        private NSTextField _headerTextView;
        private NSTextField _subheaderTextView;
        private NSTextField _extraInfoTextView;
        private NSStackView _foldersContainer;
        private DefaultFolderView _picturesFolderView;
        private DefaultFolderView _moviesFolderView;

        public ConfigureDefaultFoldersPage()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
        }

        public void AddMainView()
        {
            this.SetBackgroundColor(Theme.Colors.Background.GetNSColor());

            // Tears down the spinner if AddLoadingView ran. Each step tolerates null, so
            // AddMainView also works when no spinner was ever added.
            if (_loadingViewConstraints != null)
                RemoveConstraints(_loadingViewConstraints);
            _loadingViewConstraints = null;
            _loadingViewIndicator?.RemoveFromSuperview();
            _loadingViewIndicator?.Dispose();
            _loadingViewIndicator = null;

            _headerView = new NSView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_headerView"
            };
            _headerTextView = UIExtensions.NewTitle(
                Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_header, "_headerTextView");
            _headerView.AddSubview(_headerTextView);

            _subheaderTextView = UIExtensions.NewDescription(
                Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_subheader, "_subheaderTextView");

            // Starts with the non-Prime text; UpdateExtraInfo swaps it once the membership state
            // is passed in.
            _extraInfoTextView = UIExtensions.NewDescription(
                Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_nonprime_info, "_extraInfoTextView");

            _foldersContainer = new NSStackView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false, Orientation = NSUserInterfaceLayoutOrientation.Horizontal, Spacing = 24,
            };
            _picturesFolderView = new DefaultFolderView();
            _moviesFolderView = new DefaultFolderView();
            // Center gravity keeps the two 225-wide tiles, and the 24-point gap between them,
            // grouped in the middle of the full-width stack.
            _foldersContainer.SetViews(new NSView[]
            {
                _picturesFolderView,
                _moviesFolderView
            }, NSStackViewGravity.Center);

            AddSubview(_headerView);
            AddSubview(_subheaderTextView);
            AddSubview(_extraInfoTextView);
            AddSubview(_foldersContainer);

            // Lowering horizontal compression resistance to 250 lets the subheader narrow to fit
            // between the 180-point side insets instead of pushing past them.
            _subheaderTextView.SetContentCompressionResistancePriority(250F, NSLayoutConstraintOrientation.Horizontal);
            AddConstraints(
                // Header
                _headerView.SameTopAs(this).Plus(64),
                _headerView.SameLeadingAs(this),
                _headerView.SameTrailingAs(this),
                _headerView.WithHeight(52),
                _headerTextView.CenteredHorizontally(_headerView),
                _headerTextView.CenteredVertically(_headerView),

                _subheaderTextView.Below(_headerView).Plus(48),
                _subheaderTextView.SameLeftAs(this).OrGreaterThan().Plus(180),
                _subheaderTextView.SameRightAs(this).OrLessThan().Plus(-180),

                // Folder buttons
                _foldersContainer.Below(_subheaderTextView).Plus(32),
                _foldersContainer.SameLeadingAs(this),
                _foldersContainer.SameTrailingAs(this),
                _picturesFolderView.WithWidth(225),
                _picturesFolderView.WithHeight(166),
                _moviesFolderView.WithWidth(225),
                _moviesFolderView.WithHeight(166),

                _extraInfoTextView.Below(_foldersContainer).Plus(36),
                _extraInfoTextView.WithWidth(640),
                _extraInfoTextView.CenteredHorizontally(this)
            );
        }

        /// <summary>
        /// Places a 24 by 24 spinner at the view's center and starts it; the constraint array is
        /// stored so AddMainView can remove it later.
        /// </summary>
        public void AddLoadingView()
        {
            _loadingViewIndicator = new Controls.ColoredProgressIndicator();
            _loadingViewIndicator.SetColor(UIExtensions.BackgroundColor);
            AddSubview(_loadingViewIndicator);
            _loadingViewConstraints = new NSLayoutConstraint[]
            {
                NSLayoutConstraint.Create(_loadingViewIndicator, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_loadingViewIndicator, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_loadingViewIndicator, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 24),
                NSLayoutConstraint.Create(_loadingViewIndicator, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 24)
            };
            AddConstraints(_loadingViewConstraints);
            _loadingViewIndicator.StartAnimation(this);
        }

        /// <summary>
        /// True selects the Prime text; false restores the non-Prime text that AddMainView set at
        /// first.
        /// </summary>
        public void UpdateExtraInfo(bool isPrime) =>
            _extraInfoTextView.StringValue = isPrime
                ? Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_prime_info
                : Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_nonprime_info;

        /// <summary>
        /// Fills both tiles and replaces the header and subheader strings set in AddMainView with
        /// the view model's values; a null model throws ArgumentNullException.
        /// </summary>
        public void ConfigureView(FtueWindowViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException(nameof(viewModel));

            SetPicturesFolder(viewModel.Pictures);
            SetMoviesFolder(viewModel.Movies);
            SetHeaderText(viewModel.DefaultFoldersHeader);
            SetSubHeaderText(viewModel.DefaultFoldersSubHeader);
        }

        private void SetPicturesFolder(DriveWindow.DesktopBackupLegacyViews.DefaultFolderViewModel pictures)
        {
            _picturesFolderView.Title = pictures.Name;
            // The icon is cast to NSImage, so FolderIcon must hold an NSImage or null, or the cast
            // throws InvalidCastException.
            _picturesFolderView.Icon = (NSImage)pictures.FolderIcon;
        }

        private void SetMoviesFolder(DriveWindow.DesktopBackupLegacyViews.DefaultFolderViewModel movies)
        {
            _moviesFolderView.Title = movies.Name;
            _moviesFolderView.Icon = (NSImage)movies.FolderIcon;
        }

        /// <summary>
        /// Sets the tile's selection state directly, so it needs AddMainView to have created the
        /// tile first.
        /// </summary>
        public void SetPicturesSelection(bool selected)
        {
            _picturesFolderView.Selected = selected;
        }

        public void SetMoviesSelection(bool selected)
        {
            _moviesFolderView.Selected = selected;
        }

        private void SetHeaderText(string header)
        {
            _headerTextView.StringValue = header;
        }

        private void SetSubHeaderText(string header)
        {
            _subheaderTextView.StringValue = header;
        }

        /// <summary>
        /// Null until AddMainView creates the tiles, so subscribers must attach after that call.
        /// </summary>
        [CanBeNull]
        public IObservable<Unit> PicturesSelectionChanged => _picturesFolderView?.OnSelectionChanged;

        [CanBeNull]
        public IObservable<Unit> MoviesSelectionChanged => _moviesFolderView?.OnSelectionChanged;

        /// <summary>
        /// Releases the header views, the text fields and the spinner when disposing; the
        /// references are cleared in either case before the base class releases the native view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _headerView?.RemoveAllSubviews();
                _headerTextView?.Dispose();
                _headerView?.Dispose();
                _subheaderTextView?.Dispose();
                _extraInfoTextView?.Dispose();
                _loadingViewIndicator?.Dispose();
            }

            _loadingViewIndicator = null;
            _headerView = null;
            _headerTextView = null;
            _subheaderTextView = null;
            _extraInfoTextView = null;
            base.Dispose(disposing);
        }
    }
}
