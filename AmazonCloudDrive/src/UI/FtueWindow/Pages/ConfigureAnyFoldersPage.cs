/*
 * Shows a first-run page that lists the folders scheduled for backup, and swaps that list for a
 * centered "no folders selected" message whenever the scheduled list is empty. The page builds its
 * fixed-size layout first. It then subscribes to the view model, so that both a newly assigned
 * folder list and changes inside the current list re-run the empty check on the main thread. The
 * view model is stored before layout and is shared with the backup stack view and the add-folders
 * item. A small view controller creates the page and exposes it as its typed view; disposing the
 * controller disposes the page and, with it, the page's subscriptions.
 */
using System;
using System.Collections.Specialized;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.FtueWindow.Pages
{
    public class ConfigureAnyFoldersPage : NSView
    {
        private NSView _mainView;
        private NSTextField _headerTextView;
        private NSTextField _subheaderTextView;
        private NSTextField _noFoldersTextView;
        private NSView _ftueBackupStackView;
        private NSView _buttonContainer;
        private NSBox _topDivider;
        private NSBox _bottomDivider;
        private AddFoldersItemView _addBackupItemView;
        /// <summary>
        /// Holds the subscriptions made in WireEvents, including the per-list ones added later, so
        /// one Dispose call ends them together.
        /// </summary>
        private readonly IDisposable _subscriptions;

        public ConfigureAnyFoldersPage(FtueFolderListViewModel ftueFolderListViewModel)
        {
            // The view model must be assigned before AddMainView, because the backup stack view
            // and the add-folders item are constructed from it.
            FtueFolderListViewModel = ftueFolderListViewModel ?? throw new ArgumentNullException(nameof(ftueFolderListViewModel));
            FtueFolderListViewModel.RecordShownMetrics();
            TranslatesAutoresizingMaskIntoConstraints = false;
            // Layout has to come before WireEvents and ToggleEmptyView, since both end up reading
            // _noFoldersTextView and _ftueBackupStackView, which exist only after AddMainView.
            AddMainView();
            _subscriptions = WireEvents(ftueFolderListViewModel);
            // Sets the starting visibility from the current list count without waiting for any
            // change notification.
            ToggleEmptyView();
        }

        private IDisposable WireEvents(FtueFolderListViewModel ftueFolderListViewModel)
        {
            // During construction _subscriptions has not been assigned yet, so this call finds
            // null and does nothing.
            _subscriptions?.Dispose();
            CompositeDisposable scope = new CompositeDisposable();

            // Each value of ScheduledFolderList is handled on the main thread. The handler
            // attaches to that list's CollectionChanged event and re-checks emptiness right away,
            // so adds, removes and a newly assigned list all keep the empty message in step.
            IDisposable subscription = ftueFolderListViewModel
                .ObservableForPropertyValue(x => x.ScheduledFolderList)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(folders =>
                {
                    IDisposable sub = Observable
                        .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                            h => folders.CollectionChanged += h, h => folders.CollectionChanged -= h)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ => ToggleEmptyView());
                    // The inner subscription goes into the same scope as the outer one, so
                    // disposing the returned scope also detaches from every list observed.
                    scope.Add(sub);
                    ToggleEmptyView();
                });
            scope.Add(subscription);
            return scope;
        }

        private void AddMainView()
        {
            this.SetBackgroundColor(Theme.Colors.Background.GetNSColor());
            _mainView = new NSView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_mainView"
            };

            _headerTextView = new NSTextField()
            {
                StringValue = Strings.clouddrive_desktop_ftuewindow_configureanyfolderspage_header,
                TextColor = UIExtensions.PrimaryTextColor,
                Font = UIExtensions.GetEmberFontOrDefault(24, UIExtensions.FontWeight.Bold),
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints =  false,
                Alignment = NSTextAlignment.Center,
                Identifier = "FTUE_FolderSelection_Main_Text"
            };

            _subheaderTextView = new NSTextField()
            {
                StringValue = Strings.clouddrive_desktop_ftuewindow_configureanyfolderspage_subheader_mac,
                TextColor = UIExtensions.SecondaryTextColor,
                Font = UIExtensions.GetEmberFontOrDefault(16, UIExtensions.FontWeight.Regular),
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints =  false,
                LineBreakMode = NSLineBreakMode.ByWordWrapping,
                Alignment = NSTextAlignment.Center,
                Identifier = "FTUE_FolderSelection_Secondary_Text"
            };

            _noFoldersTextView = new NSTextField()
            {
                Hidden = true,
                StringValue = Strings.clouddrive_desktop_ftuewindow_configureanyfolderspage_nofoldersselected,
                TextColor = UIExtensions.SecondaryTextColor,
                Font = UIExtensions.GetEmberFontOrDefault(24F, UIExtensions.FontWeight.Regular),
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Alignment = NSTextAlignment.Center,
                Identifier = "FTUE_NoFoldersSelected_Text"
            };

            _ftueBackupStackView = new FtueBackupStackView(FtueFolderListViewModel)
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_ftueBackupStackView"
            };

            _buttonContainer = new NSView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_buttonContainer"
            };

            _addBackupItemView = new AddFoldersItemView(FtueFolderListViewModel);

            _topDivider = UIExtensions.NewDivider();
            _bottomDivider = UIExtensions.NewDivider();

            AddSubview(_mainView);
            _mainView.AddSubview(_headerTextView);
            _mainView.AddSubview(_subheaderTextView);
            _mainView.AddSubview(_ftueBackupStackView);
            _mainView.AddSubview(_noFoldersTextView);
            _mainView.AddSubview(_topDivider);
            _mainView.AddSubview(_bottomDivider);
            _mainView.AddSubview(_buttonContainer);
            _buttonContainer.AddSubview(_addBackupItemView);

            // The content block is fixed at 760 by 560, pinned to the top and centered, so it does
            // not stretch with the window. The header sits 120 below its top and the subheader 12
            // below the header, and the 200-high folder stack spans the full 760 width. The empty
            // message is centered on the stack, so it appears where the hidden list was, and the
            // dividers sit 1 point outside the stack's top and bottom.
            AddConstraints(
                _mainView.SameTopAs(this),
                _mainView.CenteredHorizontally(this),
                _mainView.WithHeight(560),
                _mainView.WithWidth(760),

                _headerTextView.SameTopAs(_mainView).Plus(120),
                _headerTextView.CenteredHorizontally(_mainView),
                _headerTextView.WithWidth(680).OrLessThan(),

                _subheaderTextView.Below(_headerTextView).Plus(12),
                _subheaderTextView.CenteredHorizontally(_mainView),
                _subheaderTextView.WithWidth(680).OrLessThan(),

                _ftueBackupStackView.Below(_subheaderTextView).Plus(40).OrLessThan(),
                _ftueBackupStackView.WithHeight(200),
                _ftueBackupStackView.SameLeadingAs(_mainView),
                _ftueBackupStackView.SameTrailingAs(_mainView),

                _noFoldersTextView.CenteredVertically(_ftueBackupStackView),
                _noFoldersTextView.CenteredHorizontally(_ftueBackupStackView),

                // Offset a little so it looks more like the divider line belongs to the items
                _topDivider.Above(_ftueBackupStackView).Plus(-1),
                _topDivider.SameLeftAs(_ftueBackupStackView),
                _topDivider.SameRightAs(_ftueBackupStackView),
                _topDivider.WithHeight(1),

                _bottomDivider.Below(_ftueBackupStackView).Plus(1),
                _bottomDivider.SameLeftAs(_ftueBackupStackView),
                _bottomDivider.SameRightAs(_ftueBackupStackView),
                _bottomDivider.WithHeight(1),

                _buttonContainer.Below(_ftueBackupStackView).Plus(8).OrLessThan(),
                _buttonContainer.SameBottomAs(_mainView).Plus(8).OrGreaterThan(),
                _buttonContainer.SameLeftAs(_ftueBackupStackView),
                _buttonContainer.SameRightAs(_ftueBackupStackView),
                _buttonContainer.WithHeight(56),

                _addBackupItemView.CenteredVertically(_buttonContainer),
                _addBackupItemView.SameLeadingAs(_buttonContainer).Plus(10)
            );
        }

        /// <summary>
        /// Typed nullable but set to a non-null value in the constructor.
        /// </summary>
        private FtueFolderListViewModel? FtueFolderListViewModel { get; set; }

        private void ToggleEmptyView()
        {
            // Example: with zero folders isEmpty is true, so the message shows and the stack
            // hides; with three folders it is false and the reverse happens. With a null model,
            // null == 0 is false, so the list stays visible.
            bool isEmpty = FtueFolderListViewModel?.ScheduledFolderList.Count == 0;
            _noFoldersTextView.Hidden = !isEmpty;
            _ftueBackupStackView.Hidden = isEmpty;
            // Marks the view for redraw so the visibility swap is painted on the next display
            // pass.
            NeedsDisplay = true;
        }

        /// <summary>
        /// Subviews are removed from their containers before those containers are disposed. Managed
        /// cleanup runs only when disposing is true, but the references are cleared in both cases
        /// before the base class releases the native view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _mainView?.RemoveAllSubviews();
                _mainView?.Dispose();
                _headerTextView?.Dispose();
                _subheaderTextView?.Dispose();
                _ftueBackupStackView?.Dispose();
                _bottomDivider?.Dispose();
                _topDivider?.Dispose();
                _buttonContainer?.RemoveAllSubviews();
                _buttonContainer?.Dispose();
                _addBackupItemView?.Dispose();

                // Ends the folder-list subscriptions so that no CollectionChanged handler calls
                // ToggleEmptyView after the views are gone.
                _subscriptions?.Dispose();
            }

            _mainView = null;
            _headerTextView = null;
            _subheaderTextView = null;
            _ftueBackupStackView = null;
            _bottomDivider = null;
            _topDivider = null;
            _buttonContainer = null;
            _addBackupItemView = null;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Owns one ConfigureAnyFoldersPage built from the given view model and presents it as its
    /// view.
    /// </summary>
    public sealed class ConfigureAnyFoldersPageViewController : NSViewController
    {
        private CompositeDisposable? _scope;
        private readonly FtueFolderListViewModel _ftueFolderListViewModel;

        public ConfigureAnyFoldersPageViewController(FtueFolderListViewModel ftueFolderListViewModel)
        {
            _ftueFolderListViewModel = ftueFolderListViewModel ?? throw new ArgumentNullException(nameof(ftueFolderListViewModel));
            View = new ConfigureAnyFoldersPage(_ftueFolderListViewModel);
            // The first assignment sets the typed property declared below; assigning base.View as
            // well hands the same page to NSViewController, so AppKit displays it.
            base.View = View;
        }

        /// <summary>
        /// Hides NSViewController.View with a getter typed as the page, so callers reach page
        /// members without a cast; it is set once, in the constructor.
        /// </summary>
        public new ConfigureAnyFoldersPage View { get; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                // Disposing the controller also disposes its page, which in turn ends the page's
                // subscriptions.
                View?.Dispose();
            }

            _scope = null;
            base.Dispose(disposing);
        }
    }
}
