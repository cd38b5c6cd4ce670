/*
 * Builds a fixed-layout upsell panel in code: a title, an illustration, a wrapped description and
 * two stacked buttons, all centered horizontally and chained top to bottom with Auto Layout. The
 * constructor first creates the controls and adds them as subviews, and only then adds the
 * constraints that tie them to each other and to this view. Either button records a health metric
 * and then signals closing twice: once through the OnCloseRequested observable and once through a
 * default-center notification sent with this view as the object. The buy button also runs the view
 * model's purchase command before signalling. LoadRequest puts the current resource text and image
 * back onto the existing controls.
 */
using System;
using System.Reactive.Subjects;
using AppKit;
using Foundation;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls.Buttons;

namespace Amazon.CloudDrive.UI.UpsellWindow
{
    public class UpsellInfoView : NSView
    {
        /// <summary>
        /// Both button handlers post this with the view itself as the notification object, so
        /// observers can match on the name and tell instances apart; observers must use this exact
        /// name string.
        /// </summary>
        public static readonly NSString UpsellInfoViewCloseNotification = new NSString("UpsellViewTimeout");

        /// <summary>
        /// Callers can subscribe but cannot push values. It emits one Unit per button click, in the
        /// same handler that posts the notification, and disposing the view disposes the subject
        /// behind it.
        /// </summary>
        public IObservable<System.Reactive.Unit> OnCloseRequested => _closeSubject;
        /// <summary>
        /// Reference size of the hosting window. WindowWidth also sets the label width cap below:
        /// 650 - 2 * 158 = 334 points.
        /// </summary>
        public const int WindowWidth = 650;
        public const int WindowHeight = 502;

        private readonly Subject<System.Reactive.Unit> _closeSubject;
        private readonly UpsellWindowViewModel _upsellWindowViewModel;
        private NSTextField _titleLabel;
        private NSImageView _illustrationView;
        private NSTextField _descriptionLabel;
        private NSButton _buyButton;
        private NSButton _notNowButton;

        /// <summary>
        /// Used only to work out the maximum label width. It is not a leading or trailing
        /// constraint.
        /// </summary>
        private const float HorizontalMargin = 158f;
        private const float TitleTopMargin = 26f;
        private const float IllustrationTopMargin = 19f;
        private const float DescriptionTopMargin = 16f;
        private const float ButtonWidth = 335f;
        private const float ButtonHeight = 56f;
        private const float ButtonSpacing = 8f;
        private const float ButtonBottomMargin = 49f;
        /// <summary>
        /// Lower bound on the gap above the buy button. The bottom button is pinned to the view's
        /// bottom, so this is the gap that grows when the view is taller than its content.
        /// </summary>
        private const float MinimumDescriptionToButtonSpacing = 24f;

        public UpsellInfoView(UpsellWindowViewModel upsellWindowViewModel) : base()
        {
            if(upsellWindowViewModel == null) throw new ArgumentNullException(nameof(upsellWindowViewModel));

            _closeSubject = new Subject<System.Reactive.Unit>();
            _upsellWindowViewModel = upsellWindowViewModel;
            Initialize();
        }
        private void Initialize()
        {
            // The view gets its size from constraints set by its container, and its own top and
            // bottom edges anchor the vertical chain of subviews.
            TranslatesAutoresizingMaskIntoConstraints = false;
            // WantsLayer is turned on first because Layer is only created once layer backing is
            // on. Setting the background color before this would reach a null layer.
            WantsLayer = true;
            Layer.BackgroundColor = Amazon.CloudDrive.Helpers.UIExtensions.GetNSColor(Theme.Colors.Background, 255).CGColor;
            // CreateUI must run before AddConstraints, because the constraints refer to the fields
            // it assigns and need those controls already in this view's hierarchy.
            CreateUI();
            AddConstraints();
        }

        private void CreateUI()
        {
            _titleLabel = new NSTextField
            {
                StringValue = Strings.clouddrive_desktop_upsell_title,
                Identifier = "UpsellModal_Title_Text",
                Editable = false,
                Selectable = false,
                Bezeled = false,
                DrawsBackground = false,
                Alignment = NSTextAlignment.Center,
                Font = Amazon.CloudDrive.Helpers.UIExtensions.GetEmberFontOrDefault(20, Amazon.CloudDrive.Helpers.UIExtensions.FontWeight.Bold),
                TextColor = Amazon.CloudDrive.Helpers.UIExtensions.PrimaryTextColor,
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            _illustrationView = new NSImageView
            {
                Image = Images.Assets[ImageType.UpsellIllustration],
                Identifier = "UpsellModal_NearOverQuota_Image",
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            // PreferredMaxLayoutWidth of 265 makes the text wrap at 265 points, inside the
            // 334-point width cap. Longer text therefore grows the label's height rather than its
            // width.
            _descriptionLabel = new NSTextField
            {
                StringValue = Strings.clouddrive_desktop_upsell_description,
                Identifier = "UpsellModal_Subtitle_Text",
                Editable = false,
                Selectable = false,
                Bezeled = false,
                DrawsBackground = false,
                Alignment = NSTextAlignment.Center,
                Font = Amazon.CloudDrive.Helpers.UIExtensions.GetEmberFontOrDefault(14, Amazon.CloudDrive.Helpers.UIExtensions.FontWeight.Regular),
                TextColor = Amazon.CloudDrive.Helpers.UIExtensions.PrimaryTextColor,
                PreferredMaxLayoutWidth = 265,
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            _buyButton = new CapsuleButtonPrimary(null)
            {
                Title = Strings.clouddrive_desktop_upsell_buy_button,
                Identifier = "UpsellModal_BuyMore_Button",
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsShadow = false
            };
            // The handlers are attached as named methods so that Dispose can detach the same
            // delegates.
            _buyButton.Activated += BuyButton_Activated;

            _notNowButton = new CapsuleButtonSecondary(null)
            {
                Title = Strings.clouddrive_desktop_upsell_cancel_button,
                Identifier = "UpsellModal_Close_Button",
                TranslatesAutoresizingMaskIntoConstraints = false,
                BezelStyle = NSBezelStyle.Inline,
                Bordered = false,
                WantsLayer = true,
                WantsShadow = false,
                OuterPadding = 0f,
                TextColor = Amazon.CloudDrive.Helpers.UIExtensions.SecondaryTextColor
            };
            _notNowButton.Activated += NotNowButton_Activated;

            // Subviews are added top to bottom, but their positions come from the constraints, not
            // from this order.
            AddSubview(_titleLabel);
            AddSubview(_illustrationView);
            AddSubview(_descriptionLabel);
            AddSubview(_buyButton);
            AddSubview(_notNowButton);
        }

        private void AddConstraints()
        {

            // The title is centered and pinned 26 points below the top. Its width is
            // LessThanOrEqual 334, so a short title stays narrow and a long one is capped.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_titleLabel, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_titleLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, TitleTopMargin),
                NSLayoutConstraint.Create(_titleLabel, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1, WindowWidth - 2 * HorizontalMargin)
            });

            // The illustration is fixed at 275 by 182 points whatever the image's own size is. It
            // sits 19 points below the title's bottom, so a taller title pushes it down.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_illustrationView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _titleLabel, NSLayoutAttribute.Bottom, 1, IllustrationTopMargin),
                NSLayoutConstraint.Create(_illustrationView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_illustrationView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 275),
                NSLayoutConstraint.Create(_illustrationView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 182)
            });

            // The description hangs 16 points below the illustration and shares the title's
            // 334-point width cap.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_descriptionLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _illustrationView, NSLayoutAttribute.Bottom, 1, DescriptionTopMargin),
                NSLayoutConstraint.Create(_descriptionLabel, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_descriptionLabel, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1, WindowWidth - 2 * HorizontalMargin)
            });

            // The buy button's top uses GreaterThanOrEqual 24, so it never overlaps the
            // description. With the bottom pin below, the fixed vertical parts total 26 + 19 + 182
            // + 16 + 24 + 56 + 8 + 56 + 49 = 436 points, plus the two label heights.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_buyButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, ButtonWidth),
                NSLayoutConstraint.Create(_buyButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, ButtonHeight),
                NSLayoutConstraint.Create(_buyButton, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_buyButton, NSLayoutAttribute.Top, NSLayoutRelation.GreaterThanOrEqual, _descriptionLabel, NSLayoutAttribute.Bottom, 1, MinimumDescriptionToButtonSpacing)
            });

            // The Not now button closes the chain: 8 points under the buy button and 49 points
            // above this view's bottom. The constant is negative because it is measured up from
            // the bottom edge.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_notNowButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, ButtonWidth),
                NSLayoutConstraint.Create(_notNowButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, ButtonHeight),
                NSLayoutConstraint.Create(_notNowButton, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_notNowButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _buyButton, NSLayoutAttribute.Bottom, 1, ButtonSpacing),
                NSLayoutConstraint.Create(_notNowButton, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, -ButtonBottomMargin)
            });
        }

        /// <summary>
        /// Reassigns the current resource strings and the illustration to the existing controls
        /// without rebuilding them. The constraints stay as they are, and the labels resize to fit
        /// the new text.
        /// </summary>
        public void LoadRequest()
        {
            _titleLabel.StringValue = Strings.clouddrive_desktop_upsell_title;
            _descriptionLabel.StringValue = Strings.clouddrive_desktop_upsell_description;
            _buyButton.Title = Strings.clouddrive_desktop_upsell_buy_button;
            _notNowButton.Title = Strings.clouddrive_desktop_upsell_cancel_button;
            var image = Images.Assets[ImageType.UpsellIllustration];
            _illustrationView.Image = image;
        }

        private void BuyButton_Activated(object sender, EventArgs e)
        {
            // The "UpsellWindow" dimension separates these clicks from the same metric raised by
            // the modal controller.
            App.AddHealthMetricWithDimensions(HealthMetrics.Upsell.BuyMoreStorageClicked, 1, new System.Collections.Generic.Dictionary<Enum, object>
            {
                { Pivots.Info.Name, "UpsellWindow" }
            });
            // The purchase command runs before either close signal, so anything that tears down
            // the view on close sees the command already issued.
            _upsellWindowViewModel.BuyMoreStorageCommand.Execute(null);
            _closeSubject.OnNext(System.Reactive.Unit.Default);
            // Both the observable and the notification fire, so listeners using either one are
            // told; the explicit cast turns the NSString name into a string.
            NSNotificationCenter.DefaultCenter.PostNotificationName((string)UpsellInfoViewCloseNotification, this);
        }

        private void NotNowButton_Activated(object sender, EventArgs e)
        {
            App.AddHealthMetricWithDimensions(HealthMetrics.Upsell.NotNowClicked, 1, new System.Collections.Generic.Dictionary<Enum, object>
            {
                { Pivots.Info.Name, "UpsellWindow" }
            });
            // Sends the same two close signals as the buy path, but runs no command.
            _closeSubject.OnNext(System.Reactive.Unit.Default);
            NSNotificationCenter.DefaultCenter.PostNotificationName((string)UpsellInfoViewCloseNotification, this);
        }

        protected override void Dispose(bool disposing)
        {
            // Work is done only on managed disposal. Detaching the handlers stops a later click
            // from calling OnNext on the disposed subject, which Rx would reject with an
            // ObjectDisposedException.
            if (disposing)
            {
                _closeSubject?.Dispose();
                _buyButton.Activated -= BuyButton_Activated;
                _notNowButton.Activated -= NotNowButton_Activated;
            }
            base.Dispose(disposing);
        }
    }
}
