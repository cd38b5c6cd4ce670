/*
 * Draws a thin progress strip made of coloured 2-point segments that show completed and failed
 * transfers for one path. OnFileCountEvent turns each cumulative count update into a history of
 * alternating completed (positive) and failed (negative) amounts, and UpdateStateBar rebuilds one
 * box per non-zero amount, sized in proportion to the total count. Resizes also trigger a rebuild.
 * Changing Path clears both the history and the boxes. Both the event handler and the redraw run
 * under one lock, and the lock is re-entrant, so calls nested inside it work.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.UI.Utilities;

using static Amazon.CloudDrive.Helpers.UIExtensions;
using static Amazon.CloudDrive.UI.Utilities.ConstraintExtensions;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews
{
    [SuppressMessage(category: "ReSharper", checkId: "ConvertToAutoProperty", Justification = "Add events to setter in the future")]
    public class StateBottomBarView : NSView
    {
        /// <summary>
        /// Pairs of [completed delta, -failed delta], stored in order. A new pair is added only
        /// when completions resume after some failures were recorded. Null means there is nothing
        /// to draw.
        /// </summary>
        private int[] _progressHistory;
        private NSView _stateBarView;
        private string _path;
        /// <summary>
        /// The strip width and counts as of the last update, used to skip redraws when nothing has
        /// changed.
        /// </summary>
        private float _lastWidth;
        private int _lastTotalCount;
        private int _lastFailedCount;
        private int _lastCompletedCount;

        private readonly object _lock = new object();

        public StateBottomBarView()
        {
            _lastTotalCount = _lastFailedCount = _lastCompletedCount = 0;
            _lastWidth = 0;

            Initialize();
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            WantsLayer = true;

            AccessibilityEnabled = true;
            Identifier = "BackupView_ProgressBar_Normal";

            _stateBarView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true
            };
            AddSubview(_stateBarView);

            AddConstraints(new[]
            {
                _stateBarView.SameBottomAs(this),
                _stateBarView.SameLeftAs(this).Plus(8),
                _stateBarView.SameRightAs(this).Plus(-8),
                _stateBarView.SameTopAs(this)
            });
        }

        /// <summary>
        /// Setting the same path does nothing. A different path drops the history and any drawn
        /// segments, so counts from the old path never mix with the new one.
        /// </summary>
        public string Path
        {
            get => _path;
            set
            {
                if (String.Equals(_path, value)) { return; }

                _progressHistory = null;
                _stateBarView.RemoveAllSubviews();
                _path = value;
            }
        }

        public void OnFileCountEvent(ITransferStats transferStats, string path)
        {
            if (transferStats == null) throw new ArgumentNullException(nameof(transferStats));
            if (path == null) throw new ArgumentNullException(nameof(path));

            // Events for other paths are ignored, so one handler can be subscribed to events for
            // every path.
            if (!String.Equals(path, Path)) { return; }

            lock (_lock)
            {
                // With no total, no width, or nothing finished yet, there is nothing proportional
                // to draw, so the strip is cleared.
                if (transferStats.TotalCount == 0 ||
                    Bounds.Width < NFloat.Epsilon ||
                    (transferStats.CompletedCount == 0 && transferStats.FailedCount == 0))
                {
                    _progressHistory = null;
                    _stateBarView.RemoveAllSubviews();
                    return;
                }

                // A fresh history also resets the last counts to zero. Each delta on the next pass
                // then equals the full cumulative count.
                if (_progressHistory == null)
                {
                    _progressHistory = new[] { 0, 0 };
                    _lastTotalCount = _lastFailedCount = _lastCompletedCount = 0;
                }

                var hasSameWidth = Math.Abs(_lastWidth - (float) _stateBarView.Bounds.Width) < 1.0f;
                var hasSameCounts = transferStats.TotalCount == _lastTotalCount &&
                                    transferStats.CompletedCount == _lastCompletedCount &&
                                    transferStats.FailedCount == _lastFailedCount;

                // Redraws only if a count changed or the strip width moved by 1 point or more.
                if (hasSameCounts && hasSameWidth) { return; }

                var deltaCompletedCount = transferStats.CompletedCount - _lastCompletedCount;
                var deltaFailedCount = transferStats.FailedCount - _lastFailedCount;

                var positiveIndex = _progressHistory.Length - 2;
                var negativeIndex = _progressHistory.Length - 1;

                // Failures went down while completions stayed the same, so the history is reset to
                // a single pair. For example, completed 5 and failed 1 gives [5, -1].
                if (deltaCompletedCount == 0 && deltaFailedCount < 0)
                {
                    _progressHistory = new[] {transferStats.CompletedCount, -transferStats.FailedCount};
                }
                else if (deltaCompletedCount == 0 && deltaFailedCount != 0)
                {
                    _progressHistory[negativeIndex] -= deltaFailedCount;
                }
                else if (deltaCompletedCount != 0 && _progressHistory[negativeIndex] == 0)
                {
                    _progressHistory[positiveIndex] += deltaCompletedCount;
                    _progressHistory[negativeIndex] -= deltaFailedCount;
                }
                else if (deltaCompletedCount != 0 && _progressHistory[negativeIndex] != 0)
                {
                    var newProgressHistory = new int[_progressHistory.Length + 2];
                    _progressHistory.CopyTo(newProgressHistory, 0);
                    newProgressHistory[_progressHistory.Length] = deltaCompletedCount;
                    newProgressHistory[_progressHistory.Length + 1] = -deltaFailedCount;
                    _progressHistory = newProgressHistory;
                }

                _lastCompletedCount = transferStats.CompletedCount;
                _lastFailedCount = transferStats.FailedCount;
                _lastTotalCount = transferStats.TotalCount;

                UpdateStateBar();
            }
        }

        public override void ViewDidEndLiveResize()
        {
            UpdateStateBar();
            base.ViewDidEndLiveResize();
        }

        public override void SetFrameSize(CGSize newSize)
        {
            UpdateStateBar();
            base.SetFrameSize(newSize);
        }

        /// <summary>
        /// Each non-zero entry becomes a box whose width is round(|count| / total * strip width),
        /// with a minimum of 1. With a 200-wide strip, a total of 10 and history [3, -2, 2, 0], it
        /// draws boxes of 60, 40 and 40, and skips the 0.
        /// </summary>
        private void UpdateStateBar()
        {
            lock (_lock)
            {
                if (_progressHistory == null || _progressHistory.Length == 0) { return; }

                if (_stateBarView == null) { return; }

                // A strip narrower than 2 cannot show segments, so the history is dropped. The
                // next count event rebuilds it from the full counts.
                if (_stateBarView.Bounds.Width < 2)
                {
                    _progressHistory = null;
                    return;
                }

                ClearBoxViews();

                var previousView = _stateBarView;
                _lastWidth = (float) _stateBarView.Bounds.Width;

                var currentX = 0f;
                foreach (var count in _progressHistory)
                {
                    if (count == 0) continue;

                    var width = (int) Math.Round(Math.Abs(count) / (float) _lastTotalCount * _lastWidth);
                    width = Math.Max(width, 1);

                    // A box that would pass the right edge is cut down to the remaining width, and
                    // drawing stops after it. Rounding and the 1-point minimum can add up to more
                    // than the strip width.
                    var areWereOutOfBounds = currentX + width > _lastWidth;
                    width = areWereOutOfBounds ? (int) (_lastWidth - currentX) : width;

                    currentX += width;

                    var color = count > 0
                        ? Theme.Colors.Accent4.GetNSColor()
                        : Theme.Colors.WarningSmallText.GetNSColor();

                    var box = new NSBox
                    {
                        TranslatesAutoresizingMaskIntoConstraints = false,
                        BorderType = NSBorderType.NoBorder,
                        FillColor = color,
                        TitlePosition = NSTitlePosition.NoTitle,
                        WantsLayer = true,
                        BoxType = NSBoxType.NSBoxCustom,
                        BorderWidth = 0f,
                        AccessibilityEnabled = true,
                        Identifier = count > 0
                            ? "BackupView_ProgressBar_Normal"
                            : "BackupView_ProgressBar_Error"
                    };
                    _stateBarView.AddSubview(box);
                    // The first box is pinned to the strip's left edge; each later box is placed
                    // right after the one before it.
                    var leftConstraint = previousView.Equals(_stateBarView)
                        ? box.SameLeftAs(previousView)
                        : box.ToTheRightOf(previousView);
                    _stateBarView.AddConstraints(new[]
                    {
                        leftConstraint,
                        box.WithWidth(width),
                        box.SameBottomAs(_stateBarView),
                        box.WithHeight(2)
                    });
                    previousView = box;

                    if (areWereOutOfBounds) { return; }
                }
            }
        }

        /// <summary>
        /// Removes every constraint owned by the strip, which are only the box constraints. The
        /// constraints that tie the strip to this view belong to this view and stay in place.
        /// </summary>
        private void ClearBoxViews()
        {
            lock (_lock)
            {
                foreach (var view in _stateBarView.Subviews) { view.Dispose(); }
                _stateBarView.RemoveAllSubviews();

                var constraints = _stateBarView.Constraints;
                _stateBarView.RemoveConstraints(constraints);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The boxes are disposed before the strip itself.
                if (_stateBarView != null)
                {
                    ClearBoxViews();
                }
                
                _stateBarView?.Dispose();
            }
            _stateBarView = null;

            base.Dispose(disposing);
        }
    }
}
