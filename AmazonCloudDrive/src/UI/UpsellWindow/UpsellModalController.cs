/*
 * Builds the upsell modal's content in code: a vertical NSStackView of image, title, subtitle and
 * two buttons, centered in a black, layer-backed root view. The view is created in the constructor
 * and assigned to View, so it exists as soon as the controller does. Each button records a health
 * metric tagged "UpsellModal". The buy button also runs the view model's purchase command. Both
 * buttons then close whatever window currently holds the view, and the owner of that window reacts
 * to its close notification.
 */
using System;
using System.Reactive.Subjects;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls.Buttons;

namespace Amazon.CloudDrive.UI.UpsellWindow
{
    public class UpsellModalController : NSViewController
    {
        private readonly UpsellWindowViewModel _upsellWindowViewModel;
        private readonly Subject<System.Reactive.Unit> _closeSubject;
        /// <summary>
        /// Both buttons are forced to 404 by 56 points, so the stack's center alignment lines them
        /// up as bars of equal width.
        /// </summary>
        private const float ButtonWidth = 404;
        private const float ButtonHeight = 56;

        public UpsellModalController(UpsellWindowViewModel upsellWindowViewModel) : base()
        {
            if (upsellWindowViewModel == null) throw new ArgumentNullException(nameof(upsellWindowViewModel));
            _closeSubject = new Subject<System.Reactive.Unit>();
            _upsellWindowViewModel = upsellWindowViewModel;
            CreateAndAddView();
        }

        private void CreateAndAddView()
        {
            // View is assigned directly here instead of relying on LoadView. The root view has no
            // size constraints of its own, so its size comes from the window that hosts it.
            View = new NSView();
            View.WantsLayer = true;
            View.Layer.BackgroundColor = new CGColor(CGConstantColor.Black);

            // The image view has no size constraints, so the stack lays it out at the image's own
            // intrinsic size.
            var imageView = new NSImageView
            {
                Image = Images.Assets[ImageType.UpsellModalNotification],
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "UpsellModal_NearOverQuota_Image"
            };

            var titleLabel = new NSTextField
            {
                StringValue = Strings.clouddrive_desktop_upsell_modal_title,
                Editable = false,
                Bordered = false,
                DrawsBackground = false,
                Font = CloudDrive.Helpers.UIExtensions.GetEmberFontOrDefault(24, CloudDrive.Helpers.UIExtensions.FontWeight.Bold),
                Alignment = NSTextAlignment.Center,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "UpsellModal_Title_Text"
            };

            var subtitleLabel = new NSTextField
            {
                StringValue = Strings.clouddrive_desktop_upsell_modal_description,
                Editable = false,
                Bordered = false,
                DrawsBackground = false,
                Font = CloudDrive.Helpers.UIExtensions.GetEmberFontOrDefault(16, CloudDrive.Helpers.UIExtensions.FontWeight.Regular),
                Alignment = NSTextAlignment.Center,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "UpsellModal_Subtitle_Text"
            };

            var buyButton = new CapsuleButtonPrimary(null)
            {
                Title = Strings.clouddrive_desktop_upsell_buy_button,
                Font = CloudDrive.Helpers.UIExtensions.GetEmberFontOrDefault(15, CloudDrive.Helpers.UIExtensions.FontWeight.Regular),
                Bordered = true,
                WantsLayer = true,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "UpsellModal_BuyMore_Button"
            };

            // Closes through View.Window, so the window closed is whichever one holds the view at
            // click time. If the view is in no window, the null-conditional turns Close into a
            // no-op, but the command has already run.
            buyButton.Activated += (sender, e) =>
            {
                App.AddHealthMetricWithDimensions(HealthMetrics.Upsell.BuyMoreStorageClicked, 1, new System.Collections.Generic.Dictionary<Enum, object>
                {
                    { Pivots.Info.Name, "UpsellModal" }
                });
                _upsellWindowViewModel.BuyMoreStorageCommand.Execute(null);
                View.Window?.Close();
            };

            var notNowButton = new CapsuleButtonSecondary(null)
            {
                Title = Strings.clouddrive_desktop_upsell_cancel_button,
                Font = CloudDrive.Helpers.UIExtensions.GetEmberFontOrDefault(15, CloudDrive.Helpers.UIExtensions.FontWeight.Regular),
                TranslatesAutoresizingMaskIntoConstraints = false,
                BezelStyle = NSBezelStyle.Inline,
                Bordered = false,
                WantsLayer = true,
                WantsShadow = false,
                OuterPadding = 0f,
                TextColor = CloudDrive.Helpers.UIExtensions.SecondaryTextColor,
                Identifier = "UpsellModal_Close_Button"
            };

            // Dismisses without running the command. The "UpsellModal" dimension separates these
            // clicks from the same metric raised by the in-window view.
            notNowButton.Activated += (sender, e) =>
            {
                App.AddHealthMetricWithDimensions(HealthMetrics.Upsell.NotNowClicked, 1, new System.Collections.Generic.Dictionary<Enum, object>
                {
                    { Pivots.Info.Name, "UpsellModal" }
                });
                View.Window?.Close();
            };

            // CenterX alignment keeps each arranged view horizontally centered. Spacing of 20 is
            // the default gap, and some pairs override it below.
            var stackView = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Alignment = NSLayoutAttribute.CenterX,
                Distribution = NSStackViewDistribution.GravityAreas,
                Spacing = 20,
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            // The order of arrangement is the visual order, top to bottom.
            stackView.AddArrangedSubview(imageView);
            stackView.AddArrangedSubview(titleLabel);
            stackView.AddArrangedSubview(subtitleLabel);
            stackView.AddArrangedSubview(buyButton);
            stackView.AddArrangedSubview(notNowButton);

            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(buyButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, ButtonWidth),
                NSLayoutConstraint.Create(buyButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, ButtonHeight),

                NSLayoutConstraint.Create(notNowButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, ButtonWidth),
                NSLayoutConstraint.Create(notNowButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, ButtonHeight)
            });

            // Custom spacing applies after the given view: 10 below the image, 10 below the title
            // and 30 below the subtitle. This leaves the default 20 between the buttons, so the
            // stack is image + title + subtitle heights + 56 + 56 + 10 + 10 + 30 + 20 points tall.
            stackView.SetCustomSpacing(10, imageView);
            stackView.SetCustomSpacing(10, titleLabel);
            stackView.SetCustomSpacing(30, subtitleLabel);

            // The stack must be a subview of View before the centering constraints are activated,
            // because activation needs the two views to share an ancestor.
            View.AddSubview(stackView);

            // Only the two centers are tied together. The stack has no edge constraints, so its
            // size comes from its arranged views and it stays centered whatever size the window
            // gives View.
            NSLayoutConstraint.Create(stackView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterX, 1, 0).Active = true;
            NSLayoutConstraint.Create(stackView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterY, 1, 0).Active = true;
        }
    }
}
