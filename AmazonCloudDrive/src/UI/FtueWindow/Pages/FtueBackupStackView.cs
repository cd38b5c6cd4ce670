/*
 * Shows a scrollable two-column grid of folder tiles that mirrors a view model's scheduled folder
 * list. Every change to the list rebuilds all rows from scratch: each row is a horizontal stack of
 * two cells, padded with a blank view when the count is odd, and the rows are stacked vertically
 * inside a content view whose height constraint is recomputed on each rebuild and layout pass.
 * Adding a folder also scrolls towards the last row, and each tile's remove button asks the view
 * model to remove that folder.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.UI.Utilities;
using NullGuard;

namespace Amazon.CloudDrive.UI.FtueWindow.Pages
{
    public class FtueBackupStackView : NSView
    {
        /// <summary>
        /// ItemsPerRow and RowHeight feed both row building and the height calculation, so the two
        /// must change together.
        /// </summary>
        private const int ItemsPerRow = 2;
        
        private NSStackView _stackView;
        private NSScrollView _scrollView;
        private NSView _contentContainer;
        private NSLayoutConstraint _contentHeightConstraint;
        private const float RowHeight = 80;

        private readonly FtueFolderListViewModel _viewModel;

        public FtueBackupStackView([AllowNull]FtueFolderListViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel", "[NullGuard] viewModel is null.");
            }

            _viewModel = viewModel;
            
            SetupViews();
            // SetupViews must run first, because WireEvents fills the stack view it creates.
            WireEvents();
        }

        public override void Layout()
        {
            base.Layout();
            // The content height depends on the scroll view's frame, which is only settled during
            // layout.
            UpdateContentHeight();
        }

        private void SetupViews()
        {
            _stackView = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Alignment = NSLayoutAttribute.Leading,
                Distribution = NSStackViewDistribution.FillEqually,
                Spacing = 0,
                TranslatesAutoresizingMaskIntoConstraints = false
            };
            
            _contentContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false
            };
            
            _contentContainer.AddSubview(_stackView);
            
            _scrollView = new NSScrollView
            {
                DocumentView = _contentContainer,
                HasVerticalScroller = true,
                AutohidesScrollers = true,
                TranslatesAutoresizingMaskIntoConstraints = false
            };
            
            AddSubview(_scrollView);
            // Starts at 0; UpdateContentHeight sets the real constant.
            _contentHeightConstraint = _contentContainer.WithHeight(0);
            
            // The stack is centred vertically in the content view, so rows that need less than the
            // visible height sit in the middle rather than at the top.
            AddConstraints(
                _scrollView.SameLeadingAs(this),
                _scrollView.SameTrailingAs(this),
                _scrollView.SameTopAs(this),
                _scrollView.SameBottomAs(this),
                _contentContainer.SameWidthAs(_scrollView),
                _contentHeightConstraint,
                _stackView.CenteredVertically(_contentContainer),
                _stackView.SameLeadingAs(_contentContainer),
                _stackView.SameTrailingAs(_contentContainer)
            );
        }

        private void WireEvents()
        {
            _viewModel.ScheduledFolderList.CollectionChanged += OnScheduledFolderListChanged;
            UpdateContent();
        }

        private void OnScheduledFolderListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateContent();
            
            // Only additions scroll; removals and resets just rebuild.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                ScrollToLastItem();
            }
        }
        
        private void ScrollToLastItem()
        {
            // Nothing to scroll to when the list is empty.
            if (_stackView.ArrangedSubviews.Length == 0)
            {
                return;
            }
            
            var lastView = _stackView.ArrangedSubviews.Last();
            
            // Check if scrolling is actually needed
            nfloat totalContentHeight = _contentContainer.Frame.Height;
            nfloat visibleHeight = _scrollView.Frame.Height;
            
            // When all content fits, the scroll position is left alone.
            if (totalContentHeight <= visibleHeight)
            {
                return;
            }
            
            nfloat lastViewBottom = lastView.Frame.Bottom;
            // With the last row's bottom at 480 and a visible height of 300 the clip view scrolls
            // to y 180; a bottom within the visible height gives 0.
            double scrollOffset = Math.Max(0, lastViewBottom - visibleHeight);
            
            _scrollView.ContentView.ScrollToPoint(new CGPoint(0, scrollOffset));
        }

        private void UpdateContent()
        {
            // Rows are never updated in place; every tile is rebuilt from the current list.
            _stackView.RemoveAllSubviews();
            
            // Steps two folders at a time: five folders give i = 0, 2 and 4, so three rows, the
            // last holding one tile and a blank.
            for (int i = 0; i < _viewModel.ScheduledFolderList.Count; i += ItemsPerRow)
            {
                var row = CreateRowView(i);
                _stackView.AddArrangedSubview(row);
            }
            
            UpdateContentHeight();
        }
        
        private void UpdateContentHeight()
        {
            // Five folders give ceil(2.5) = 3 rows, times 80 = 240; the larger of this and the
            // scroll view's height is used, so the content never gets shorter than the visible
            // area.
            nfloat totalHeight = (nfloat)Math.Ceiling((double)_viewModel.ScheduledFolderList.Count / ItemsPerRow) * RowHeight;
            nfloat scrollViewHeight = _scrollView.Frame.Height;
            
            _contentHeightConstraint.Constant = ObjCRuntime.NMath.Max(totalHeight, scrollViewHeight);
        }

        private NSView CreateRowView(int startIndex)
        {
            var rowStackView = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Alignment = NSLayoutAttribute.CenterY,
                Distribution = NSStackViewDistribution.FillEqually,
                Spacing = 8,
                TranslatesAutoresizingMaskIntoConstraints = false
            };
            
            // Pins each row to RowHeight so the stack's real height matches the computed total
            // with zero vertical spacing.
            rowStackView.AddConstraint(rowStackView.WithHeight(RowHeight));
        
            for (int j = 0; j < ItemsPerRow; j++)
            {
                int currentIndex = startIndex + j;
            
                if (currentIndex < _viewModel.ScheduledFolderList.Count)
                {
                    // Captured per tile, so each remove button removes the folder it was built
                    // with.
                    var folder = _viewModel.ScheduledFolderList[currentIndex];
                    var dView = new AnyFolderView(folder);
                
                    // Concat runs the removals one after another in click order, so a second click
                    // waits for the first removal to finish.
                    dView.OnRemoveFolderButtonClicked
                        .Select(_ => Observable.FromAsync(async () =>
                        {
                            await _viewModel.RemoveFromFolderList(folder);
                            return Unit.Default;
                        }))
                        .Concat()
                        .Subscribe();
                
                    rowStackView.AddArrangedSubview(dView);
                }
                else
                {
                    // A blank cell keeps FillEqually giving a lone tile half the row width instead
                    // of the full width.
                    var emptyView = new NSView();
                    rowStackView.AddArrangedSubview(emptyView);
                }
            }

            return rowStackView;
        }
    }
}
