/*
 * Shows an album picker: a search bar in the header, a spinner, a horizontally scrolling strip of
 * albums, and a placeholder view when there is nothing to show. WireEvents starts the album load
 * on a background task. When the load ends, UpdateContentView runs on the main thread and shows
 * either the album collection or the placeholder. Later search-bar clicks call the same method
 * with the filtered list and the filter text. The view model's Refreshing property drives the
 * spinner and the search bar. Its SelectedAlbums collection drives the primary button, which is
 * enabled only while at least one album is selected.
 */
using System.Collections.Specialized;
using AppKit;
using Foundation;
using ReactiveUI;
using Splat;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.AlbumPicker;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.DriveWindow.PickerViews.AlbumCollectionViews;
using Amazon.CloudDrive.UI.Helpers;
using NullGuard;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews
{
    /// <summary>
    /// Builds the header, content and footer through the base class's override points. WireEvents
    /// reads _searchBar and _loadingIndicator, so CreateHeaderView and AddContentView must have run
    /// before it.
    /// </summary>
    public class AlbumPickerViewController : BasePickerViewController<AlbumPickerViewModel>
    {
        private TextSearchBar _searchBar;
        private NSProgressIndicator _loadingIndicator;
        private AlbumNoContentView _noContentView;
        private NSScrollView _albumCollectionContainer;
        private AlbumCollectionViewController _albumCollectionViewController;
        private AlbumCollectionView _albumCollectionView;
        /// <summary>
        /// Kept so UpdateContentView can activate them once albums exist and Dispose can remove
        /// them.
        /// </summary>
        private NSLayoutConstraint[] _albumCollectionViewConstraints;
        /// <summary>
        /// Non-null only while a placeholder is shown; RemoveNoContentView uses it to detach the
        /// placeholder's layout.
        /// </summary>
        private NSLayoutConstraint[] _noContentViewConstraints;

        public AlbumPickerViewController(AlbumPickerViewModel viewModel) : base(viewModel)
        {
            // This check runs after the base constructor has already been given the view model.
            if (null == viewModel)
                throw new ArgumentNullException(nameof(viewModel));

            PickerTitle = Strings.clouddrive_desktop_restore_selectalbum;
            PrimaryActionButtonText = Strings.clouddrive_desktop_clouddrivepicker_downloadbutton;

            // Detached again in Dispose; until then the view model's collection holds a reference
            // to this controller.
            viewModel.SelectedAlbums.CollectionChanged += OnSelectedAlbumsChanged;
        }

        protected override void CreateHeaderView()
        {
            base.CreateHeaderView();

            _searchBar = new TextSearchBar
            {
                PlaceholderText = Strings.clouddrive_desktop_restore_albumsearch
            };
            // With this flag set, the header container's background is made transparent; the
            // placeholder view does the same.
            if (DriveWindowViewModel.EnableCXUploadSimplification)
            {
                HeaderViewContainer.SetBackgroundColor(NSColor.Clear);
            }

            HeaderViewContainer.AddSubview(_searchBar);

            // Fixes the search bar at 265×25 points, centred vertically in the header and 25
            // points in from its trailing edge.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(
                    _searchBar, NSLayoutAttribute.Width, NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 265
                ),
                NSLayoutConstraint.Create(
                    _searchBar, NSLayoutAttribute.Height, NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 25
                ),
                NSLayoutConstraint.Create(
                    _searchBar, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    HeaderViewContainer, NSLayoutAttribute.CenterY, 1, 0
                ),
                NSLayoutConstraint.Create(
                    _searchBar, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    HeaderViewContainer, NSLayoutAttribute.Trailing, 1, -25
                )
            });
        }

        protected override void AddContentView()
        {
            // The spinner is hidden while stopped, so it is visible only while the Refreshing
            // subscription keeps it animating.
            _loadingIndicator = new NSProgressIndicator
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning
            };

            _albumCollectionViewController = new AlbumCollectionViewController(ViewModel);
            _albumCollectionView = _albumCollectionViewController.View;

            // The album strip scrolls only horizontally, and the collection view is its document
            // view.
            _albumCollectionContainer = new NSScrollView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                ScrollerStyle = NSScrollerStyle.Overlay,
                DrawsBackground = false,
                AutohidesScrollers = true,
                HasHorizontalScroller = true,
                HasVerticalScroller = false,
                Identifier = nameof(_albumCollectionContainer),
                DocumentView = _albumCollectionView
            };

            // These are created here but not activated; the container is pinned between header and
            // footer only once UpdateContentView has albums to show.
            _albumCollectionViewConstraints = new[]
            {
                NSLayoutConstraint.Create(
                    _albumCollectionContainer, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    HeaderViewContainer, NSLayoutAttribute.Bottom, 1, 0
                ),
                NSLayoutConstraint.Create(
                    _albumCollectionContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Leading, 1, 0
                ),
                NSLayoutConstraint.Create(
                    _albumCollectionContainer, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Trailing, 1, 0
                ),
                NSLayoutConstraint.Create(
                    _albumCollectionContainer, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal,
                    FooterViewContainer, NSLayoutAttribute.Top, 1, 0
                )
            };

            View.AddSubview(_loadingIndicator);
            View.AddSubview(_albumCollectionContainer);

            // The spinner sits at the centre of the whole view, over the content area.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(
                    _loadingIndicator, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.CenterX, 1, 0
                ),
                NSLayoutConstraint.Create(
                    _loadingIndicator, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.CenterY, 1, 0
                )
            });
        }

        protected override void CreateFooterView()
        {
            base.CreateFooterView();

            // Starts disabled because nothing is selected yet; OnSelectedAlbumsChanged turns it on
            // later.
            PrimaryActionButton.Enabled = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread from WireEvents. The load continues off the main thread,
        /// and only the UI update is sent back to the main thread. Any exception from loading is
        /// logged and swallowed, so the background task never faults.
        /// </summary>
        [return: AllowNull]
        private async Task LoadAsync()
        {
            try
            {
                await ViewModel.LoadAlbums().ConfigureAwait(false);

                InvokeOnMainThread(() =>
                {
                    try
                    {
                        // The content is updated only while the controller's view is still in a
                        // view hierarchy. When View is null, the null-coalescing gives false and
                        // nothing is touched.
                        if (View?.IsDescendantOf(View.Superview) ?? false)
                        {
                            UpdateContentView(ViewModel.Albums);
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        App.Logger.Debug("View is already disposed and removed from super-view");
                    }
                });
            }
            catch (Exception exception)
            {
                App.Logger.Error(exception, "Failed to load albums in the AlbumPicker");
            }
        }

        /// <summary>
        /// Recomputes the button state from the whole selection on every change. For example,
        /// selecting one album gives a count of 1 and enables it; removing that album gives 0 and
        /// disables it.
        /// </summary>
        private void OnSelectedAlbumsChanged([AllowNull]object sender, [AllowNull] NotifyCollectionChangedEventArgs e)
        {
            PrimaryActionButton.Enabled = ViewModel.SelectedAlbums.Count > 0;
        }

        protected override void WireEvents()
        {
            base.WireEvents();

            // Each click sends the current filter text. Passing the text to UpdateContentView
            // means an empty result shows the search-specific message instead of the no-albums
            // message.
            _searchBar.Clicked
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(filterText =>
                {
                    UpdateContentView(ViewModel.ApplyFilter(filterText), filterText);
                })
                .WithScope(Scope);

            // Reacts on the main thread because it changes AppKit controls.
            ViewModel.ObservableForPropertyValue(x => x.Refreshing)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isRefreshing =>
                {
                    if (isRefreshing)
                    {
                        _loadingIndicator.StartAnimation(this);
                        // The search bar is locked while a refresh is in progress.
                        _searchBar.Enabled = false;
                    }
                    else
                    {
                        _loadingIndicator.StopAnimation(this);
                        // After a refresh, search is offered only if the unfiltered album list has
                        // at least one entry.
                        _searchBar.Enabled = ViewModel.Albums.Any();
                    }
                })
                .WithScope(Scope);

            // Starts only after both subscriptions above exist, so Refreshing changes made during
            // the load reach the spinner.
            Task.Run(LoadAsync);
        }

        /// <summary>
        /// currentAlbums is either the full list or a filtered one. The search bar's enabled state
        /// always follows the full list. With an empty currentAlbums, the collection is hidden, the
        /// button is disabled, and the placeholder explains why. A non-empty filterText is
        /// formatted into the search message with a retry hint; null or empty text gives the
        /// service message with a blank second line.
        /// </summary>
        private void UpdateContentView(SortedObservableCollection<AlbumMetadataViewModel> currentAlbums, string filterText = null)
        {
            // Checks the full list, not the filtered one, so a search with no matches still leaves
            // the search bar usable.
            _searchBar.Enabled = ViewModel.Albums.Any();

            if (!currentAlbums.Any())
            {
                _albumCollectionView.Hidden = true;
                PrimaryActionButton.Enabled = false;

                if (!string.IsNullOrEmpty(filterText))
                {
                    ShowNoContentView(
                        string.Format(Strings.clouddrive_desktop_restore_noalbumsfromsearch, filterText),
                        Strings.clouddrive_desktop_restore_noalbumsfromsearch_retry
                    );
                }
                else
                {
                    ShowNoContentView(
                        Strings.clouddrive_desktop_restore_noalbumsfromservice,
                        string.Empty
                    );
                }
            }
            else
            {
                // The placeholder and the album strip fill the same area between header and
                // footer, so the placeholder is removed before the strip is shown.
                RemoveNoContentView();

                // Activation happens on every non-empty update, including repeated filter results.
                NSLayoutConstraint.ActivateConstraints(_albumCollectionViewConstraints);
                _albumCollectionView.Hidden = false;
                _albumCollectionView.Load(currentAlbums);
            }
        }

        /// <summary>
        /// Any earlier placeholder is removed first, so at most one exists. It is pinned to the
        /// same header-to-footer area as the album strip.
        /// </summary>
        private void ShowNoContentView(string header, string message)
        {
            RemoveNoContentView();

            _noContentView = new AlbumNoContentView
            {
                HeaderText = header,
                MessageText = message
            };

            View.AddSubview(_noContentView);

            _noContentViewConstraints = new[]
            {
                NSLayoutConstraint.Create(
                    _noContentView, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    HeaderViewContainer, NSLayoutAttribute.Bottom, 1, 0
                ),
                NSLayoutConstraint.Create(
                    _noContentView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Leading, 1, 0
                ),
                NSLayoutConstraint.Create(
                    _noContentView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Trailing, 1, 0
                ),
                NSLayoutConstraint.Create(
                    _noContentView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal,
                    FooterViewContainer, NSLayoutAttribute.Top, 1, 0
                )
            };

            View.AddConstraints(_noContentViewConstraints);
        }

        /// <summary>
        /// Can be called any number of times; nulling both fields turns a second call into a no-op.
        /// </summary>
        private void RemoveNoContentView()
        {
            if (_noContentViewConstraints != null)
            {
                View.RemoveConstraints(_noContentViewConstraints);
                _noContentViewConstraints = null;
            }

            if (_noContentView != null)
            {
                _noContentView.RemoveFromSuperview();
                _noContentView.Dispose();
                _noContentView = null;
            }
        }

        /// <summary>
        /// Native views and controllers are disposed only on the disposing path, while the fields
        /// are cleared on both paths. Unhooking the selection handler stops the view model from
        /// keeping this controller alive.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                View.RemoveConstraints(_albumCollectionViewConstraints);
                ViewModel.SelectedAlbums.CollectionChanged -= OnSelectedAlbumsChanged;
                _searchBar?.Dispose();
                _loadingIndicator?.Dispose();
                _noContentView?.Dispose();
                _albumCollectionView?.Dispose();
                _albumCollectionViewController?.Dispose();
                _albumCollectionContainer?.Dispose();
            }

            _albumCollectionViewConstraints = null;
            _searchBar = null;
            _loadingIndicator = null;
            _noContentView = null;
            _albumCollectionView = null;
            _albumCollectionViewController = null;
            _albumCollectionContainer = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Placeholder that stacks an image, a header line and a message line, each centred
        /// horizontally.
        /// </summary>
        private class AlbumNoContentView : NSView
        {
            /// <summary>
            /// Static, so every placeholder instance shares one image object.
            /// </summary>
            private static readonly NSImage NoContentFoundIcon = NSImage.ImageNamed("no-results-image");

            private NSImageView _noResultsImageView;
            private NSTextField _headerTextView;
            private NSTextField _messageTextView;

            public AlbumNoContentView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false;
                // Resolves the drive window view model from the Splat locator, only to read the
                // transparency flag.
                var viewModel = Locator.Current.GetService<DriveWindowViewModel>();
                if (viewModel.EnableCXUploadSimplification)
                {
                    this.SetBackgroundColor(NSColor.Clear);
                }

                CreateAndAddViews();
            }

            private void CreateAndAddViews()
            {
                _noResultsImageView = new NSImageView
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Image = NoContentFoundIcon,
                    ImageScaling = NSImageScale.ProportionallyDown,
                    Identifier = nameof(_noResultsImageView)
                };

                _headerTextView = new NSTextField
                {
                    Bordered = false,
                    Editable = false,
                    DrawsBackground = false,
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Identifier = nameof(_headerTextView),
                    Font = NSFont.SystemFontOfSize(14),
                    TextColor = UIExtensions.PrimaryTextColor
                };

                _messageTextView = new NSTextField
                {
                    Bordered = false,
                    Editable = false,
                    DrawsBackground = false,
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Identifier = nameof(_messageTextView),
                    Font = NSFont.SystemFontOfSize(14),
                    TextColor = UIExtensions.PrimaryTextColor
                };

                AddSubview(_noResultsImageView);
                AddSubview(_headerTextView);
                AddSubview(_messageTextView);

                // Layout: the image is 360×260, 36 points below the top; the header sits 47 points
                // below the image and the message 10 points below the header. Only the image has a
                // fixed size; the text fields take their intrinsic width.
                AddConstraints(new[]
                {
                    NSLayoutConstraint.Create(
                        _noResultsImageView, NSLayoutAttribute.Width, NSLayoutRelation.Equal,
                        null, NSLayoutAttribute.NoAttribute, 1, 360
                    ),

                    NSLayoutConstraint.Create(
                        _noResultsImageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal,
                        null, NSLayoutAttribute.NoAttribute, 1, 260
                    ),

                    NSLayoutConstraint.Create(
                        _noResultsImageView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal,
                        this, NSLayoutAttribute.CenterX, 1, 0
                    ),

                    NSLayoutConstraint.Create(
                        _noResultsImageView, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                        this, NSLayoutAttribute.Top, 1, 36
                    ),

                    NSLayoutConstraint.Create(
                        _headerTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal,
                        this, NSLayoutAttribute.CenterX, 1, 0
                    ),

                    NSLayoutConstraint.Create(
                        _headerTextView, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                        _noResultsImageView, NSLayoutAttribute.Bottom, 1, 47
                    ),

                    NSLayoutConstraint.Create(
                        _messageTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal,
                        this, NSLayoutAttribute.CenterX, 1, 0
                    ),

                    NSLayoutConstraint.Create(
                        _messageTextView, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                        _headerTextView, NSLayoutAttribute.Bottom, 1, 10
                    )
                });
            }

            /// <summary>
            /// Write-only. The text fields are created in the constructor, so the guard only
            /// matters after Dispose has cleared them, when a set is ignored.
            /// </summary>
            [AllowNull]
            public string HeaderText
            {
                set
                {
                    if (_headerTextView != null)
                    {
                        _headerTextView.StringValue = value;
                        // Marks the view for redraw after the text changes.
                        NeedsDisplay = true;
                    }
                }
            }

            [AllowNull]
            public string MessageText
            {
                set
                {
                    if (_messageTextView != null)
                    {
                        _messageTextView.StringValue = value;
                        NeedsDisplay = true;
                    }
                }
            }

            /// <summary>
            /// Same split as the outer controller: the subviews are disposed only when disposing,
            /// while the references are cleared on both paths.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _noResultsImageView?.Dispose();
                    _headerTextView?.Dispose();
                    _messageTextView?.Dispose();
                }

                _noResultsImageView = null;
                _headerTextView = null;
                _messageTextView = null;

                base.Dispose(disposing);
            }
        }
    }
}
