/*
 * Draws an on/off switch as a pill-shaped track with a round knob that sits at the right when on
 * and at the left when off. Clicks from the base button's observable are handled on the main
 * thread. While the toggle is enabled, each click flips the state, requests a redraw and publishes
 * the new state on OnToggleClick. Setting IsOn or Enabled in code only redraws and publishes
 * nothing. A disabled toggle draws at reduced layer opacity and ignores clicks.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using AppKit;
using CoreGraphics;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;


namespace Amazon.CloudDrive.UI.Controls
{
    public class Toggle : BaseDriveButton
    {
        public NSColor BackgroundColor { get; set; } = NSColor.Clear;
        public NSColor OuterColorOn { get; set; } = Theme.Colors.Accent3.GetNSColor();
        public NSColor OuterColorOff { get; set; } = Theme.Colors.Secondary2.GetNSColor();
        public NSColor InnerColorOn { get; set; } = Theme.Colors.Background.GetNSColor();
        public NSColor InnerColorOff { get; set; } = Theme.Colors.Background.GetNSColor();

        /// <summary>
        /// The width of the track outline and of the gap between the track edge and the knob. A
        /// value of 0 draws no outline.
        /// </summary>
        public float LineWidth = 1f;

        public CGSize Size { get; set; } = new CGSize(40f, 24f);
        public float EnabledOpacity { get; set; } = 1f;
        public float DisabledOpacity { get; set; } = 0.4f;

        private bool _isOn = false;
        private IDisposable _subscription;

        public Toggle()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            WantsLayer = true;

            // The subject is created before the subscription whose handler pushes values into it.
            _onToggleClick = new Subject<bool>();
            _subscription = this.AsObservable().ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => {
                if (!Enabled)
                {
                    return;
                }

                _isOn = !_isOn;
                NeedsDisplay = true;
                _onToggleClick.OnNext(_isOn);
            });
        }

        Subject<bool> _onToggleClick;
        public IObservable<bool> OnToggleClick => _onToggleClick;

        public bool IsOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value)
                {
                    return;
                }

                _isOn = value;
                NeedsDisplay = true;
            }
        }

        private bool _enabled = true;

        /// <summary>
        /// Stored in a local field without calling the base property. The click handler and
        /// DrawRect both read this value.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (_enabled == value)
                {
                    return;
                }

                _enabled = value;
                NeedsDisplay = true;
            }
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // Opacity is applied to the whole layer, so the track and knob fade together when
            // disabled (to 0.4 by default).
            Layer.Opacity = _enabled ? EnabledOpacity : DisabledOpacity;

            BackgroundColor.SetFill();
            NSBezierPath.FromRect(dirtyRect).Fill();

            (_isOn ? OuterColorOn : OuterColorOff).SetFill();
            // The track is a rect of Size centered in the bounds, and a corner radius of half its
            // height gives it round ends. For example, bounds of 50 by 30 with a Size of 40 by 24
            // place it at (5, 3).
            var circle = new CGRect(Bounds.X + 0.5f * (Bounds.Width - Size.Width), Bounds.Y + 0.5f * (Bounds.Height - Size.Height), Size.Width, Size.Height);
            var outerPath = NSBezierPath.FromRoundedRect(circle, 0.5f * Size.Height, 0.5f * Size.Height);
            outerPath.Fill();

            (_isOn ? InnerColorOn : InnerColorOff).SetFill();
            // The knob's diameter is the track height minus LineWidth on each side, so 24 - 2 = 22
            // with the defaults. When on, an offset of 40 - 22 - 1 = 17 puts the knob 1 point from
            // the right end. When off, it sits 1 point from the left.
            var innerSize = circle.Height - 2 * LineWidth;
            var innerOffset = _isOn ? circle.Width - innerSize - LineWidth : LineWidth;
            var innerCircle = new CGRect(circle.X + innerOffset, circle.Y + LineWidth, innerSize, innerSize);
            var innerPath = NSBezierPath.FromRoundedRect(innerCircle, innerCircle.Height / 2, innerCircle.Height / 2);
            innerPath.Fill();

            // The outline is stroked last, in the track color, over the edge shared with the knob.
            if (LineWidth > 0)
            {
                (_isOn ? OuterColorOn : OuterColorOff).SetStroke();
                outerPath.LineWidth = LineWidth;
                outerPath.Stroke();
            }
        }

        /// <summary>
        /// The click subscription is released before the subject it pushes into.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _subscription?.Dispose();
                _onToggleClick?.Dispose();
            }

            _subscription = null;
            _onToggleClick = null;

            base.Dispose(disposing);
        }
    }
}
