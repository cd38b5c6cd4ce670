/*
 * Builds a rounded, shadowed panel with a title, a row of five star buttons, a submit button and a
 * close button, and exposes their clicks as observables. The constructor runs the four Create
 * methods in a fixed order because the star row's constraints refer to both the title field and
 * the submit button, so those two must exist first. A star click pushes that star's 1-based rating
 * through a subject, but the view never recolours stars by itself. A caller must pass the rating
 * back through UpdateViewOnRatingChange, which enables submit and fills the stars up to that
 * rating.
 */
using System;
using System.Reactive;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using CoreGraphics;
using Foundation;
using AppKit;
using Amazon.CloudDrive.Resources;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.UI.Feedback
{
    public class FeedbackView : RoundedNSView
    {
        /// <summary>
        /// Yellow marks stars at or below the current rating and white marks the rest; the icons
        /// are loaded once and shared by every instance.
        /// </summary>
        private static readonly NSImage YellowStarIcon = NSImage.ImageNamed("star_icn_yellow");
        private static readonly NSImage WhiteStarIcon = NSImage.ImageNamed("star_icn_white");
        private static readonly NSImage CloseWindowIcon = NSImage.ImageNamed("close_window_icon");

        private readonly string _title;
        private const int StarCount = 5;        
        private NSTextField _titleTextView;
        private NSStackView _starRatingStackView;
        private NSButton _closeButton;
        private NSButton _submitButton;
        /// <summary>
        /// Created in CreateStarRatingView and emits the 1-based rating of each clicked star; it is
        /// nulled on dispose, after which RatingChanged returns null.
        /// </summary>
        private Subject<int> _ratingChanged;

        public FeedbackView([NullGuard.NullGuardIgnore] string title)
        {
            // A null title throws here instead of reaching the text field's StringValue.
            _title = title ?? throw new ArgumentNullException(nameof(title));
            Initialize();
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "FeedbackView";
            
            BackgroundColor = UIExtensions.BackgroundColor;
            CornerRadius = LayoutParams.FromLTRB(5);
            // The layer properties below are set only after WantsLayer is true, so the view has a
            // backing layer; a zero offset and a 6-point radius spread the shadow evenly on every
            // side.
            this.Shadow = new NSShadow();
            this.WantsLayer = true;
            this.Layer.ShadowOpacity = 0.4f;
            this.Layer.ShadowColor = UIExtensions.DefaultShadowColor.CGColor;
            this.Layer.ShadowOffset = CGSize.Empty;
            this.Layer.ShadowRadius = 6;

            // CreateStarRatingView pins the star row to _titleTextView and _submitButton, so it
            // has to run after both of them are created.
            CreateTitleTextView();
            CreateSubmitButtonView();
            CreateStarRatingView();
            CreateCloseButtonView();

        }

        private void CreateTitleTextView()
        {
            _titleTextView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = true,
                StringValue = _title,
                Alignment = NSTextAlignment.Left,
                Bordered = false,
                DrawsBackground = false,
                TextColor = NSColor.White,
                Font = NSFont.SystemFontOfSize(13)
            };
            // The title is at most 260 points wide, is centred vertically with at least 10 points
            // clear above and below, and sits 20 points in from the leading edge.
            AddConstraints(
            NSLayoutConstraint.Create(_titleTextView, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1, 260),
            NSLayoutConstraint.Create(_titleTextView, NSLayoutAttribute.Top, NSLayoutRelation.GreaterThanOrEqual, this, NSLayoutAttribute.Top, 1, 10),
            NSLayoutConstraint.Create(_titleTextView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
            NSLayoutConstraint.Create(_titleTextView, NSLayoutAttribute.Bottom, NSLayoutRelation.LessThanOrEqual, this, NSLayoutAttribute.Bottom, 1, -10),
            NSLayoutConstraint.Create(_titleTextView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 20)
            );
            AddSubview(_titleTextView);
        }

        private void CreateStarRatingView()
        {
            _ratingChanged = new Subject<int>();
            var starRatingIcons = new NSButton[StarCount];
            for (var i = 0; i < StarCount; i++)
            {
                // The rating is copied into a per-iteration local because a C# for-loop variable
                // is shared by every lambda; capturing i would make every star emit 5. For i = 2
                // the third star gets Tag 3 and emits 3.
                var rating = i + 1;
                starRatingIcons[i] = DriveButton.ImageButton(WhiteStarIcon, new CGSize(30, 30));
                // Tag stores the rating so UpdateViewOnRatingChange can compare each star with the
                // selected rating.
                starRatingIcons[i].Tag = rating;
                starRatingIcons[i].Activated += (sender, e) => _ratingChanged.OnNext(rating);
            }
            _starRatingStackView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Spacing = 5
            };
            _starRatingStackView.SetViews(starRatingIcons, NSStackViewGravity.Center);
            // The row sits 10 points right of the title and 10 points left of the submit button,
            // so its width is whatever remains between them.
            AddConstraints(
                NSLayoutConstraint.Create(_starRatingStackView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_starRatingStackView, NSLayoutAttribute.Left, NSLayoutRelation.Equal, _titleTextView, NSLayoutAttribute.Right, 1, 10),
                NSLayoutConstraint.Create(_starRatingStackView, NSLayoutAttribute.Right, NSLayoutRelation.Equal, _submitButton, NSLayoutAttribute.Left, 1, -10)
            );
            AddSubview(_starRatingStackView);
        }

        private void CreateCloseButtonView()
        {
            // A 10-by-10 button whose centre is 10 points below the top edge and 5 points in from
            // the trailing edge.
            _closeButton = DriveButton.ImageButton(CloseWindowIcon, new CGSize(10, 10));
            AddConstraints(
                NSLayoutConstraint.Create(_closeButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 10),
                NSLayoutConstraint.Create(_closeButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, -5)
            );
            AddSubview(_closeButton);
        }

        private void CreateSubmitButtonView()
        {
            _submitButton = DriveButton.PrimaryButton(Strings.clouddrive_desktop_contextmenu_support_sendfeedback);
            // Submit starts disabled; only UpdateViewOnRatingChange enables it, when it receives a
            // nonzero rating.
            _submitButton.Enabled = false;
            // Fixed at 122 by 29 points, centred vertically and 20 points in from the trailing
            // edge.
            AddConstraints(
                NSLayoutConstraint.Create(_submitButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_submitButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, -20),
                NSLayoutConstraint.Create(_submitButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 122),
                NSLayoutConstraint.Create(_submitButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 29)
            );
            AddSubview(_submitButton);
        }

        /// <summary>
        /// Does nothing if the stars are not built, if the stack does not hold exactly five
        /// subviews, or if the rating is 0, which the controller sends for a null rating. Otherwise
        /// it enables submit and turns yellow each star whose Tag is at most the rating. A rating
        /// of 3 makes stars 1–3 yellow and 4–5 white; a rating above 5 makes all five yellow.
        /// </summary>
        public void UpdateViewOnRatingChange(int rating)
        {            
            var stackViews = _starRatingStackView?.Subviews;

            if (stackViews == null || stackViews.Length != 5 || rating == 0)
                return;

            _submitButton.Enabled = true;

            // Each subview is one of the star buttons passed to SetViews, so its Tag is its
            // 1-based rating.
            foreach (NSButton stack in stackViews)
            {
                stack.Image = stack.Tag <= rating ? YellowStarIcon : WhiteStarIcon;
            }
        }

        /// <summary>
        /// These return null once the buttons have been disposed and nulled, which is why the
        /// controller subscribes with ?. here. Each access calls AsObservable again.
        /// </summary>
        public IObservable<Unit> CloseButtonClick => _closeButton?.AsObservable();
        public IObservable<Unit> SubmitButtonClick => _submitButton?.AsObservable();
        public IObservable<int> RatingChanged => _ratingChanged;

        /// <summary>
        /// Subviews are detached before the children and the subject are disposed. The fields are
        /// cleared even when disposing is false, so the properties above stop handing out released
        /// objects.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.RemoveAllSubviews();
                _titleTextView?.Dispose();
                _starRatingStackView?.Dispose();
                _submitButton?.Dispose();
                _closeButton?.Dispose();
                _ratingChanged?.Dispose();
            }
            _titleTextView = null;
            _starRatingStackView = null;
            _submitButton = null;
            _closeButton = null;
            _ratingChanged = null;

            base.Dispose(disposing);
        }
    }
}
