/*
 * Builds the welcome panel of the login window. It is a fixed-size view with a themed background,
 * a one-point border on its right edge and three subviews: an illustration, a logo image and a
 * centred marketing header. CreateView is the only way to get an instance, because the constructor
 * is private. The subviews use Auto Layout and are stacked top to bottom, each one centred
 * horizontally and pinned to the item above it.
 */
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Helpers;
using static Amazon.CloudDrive.UI.Theme;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.Login
{
  public class WelcomeView : NSView
  {
    private WelcomeView()
    {
    }

    [JetBrains.Annotations.NotNull]
    public static NSView CreateView()
    {
      var welcomeView = new WelcomeView();

      welcomeView.SetFrameOrigin(CGPoint.Empty);
      welcomeView.SetFrameSize(LoginConstants.AuthPortalWelcomeViewSize);
      welcomeView.SetBackgroundColor(Colors.FAB.GetNSColor());

      // The border is a separate layer one point wide placed at x = width − 1. For a
      // 500-point-wide view it covers x 499 to 500 over the full height.
      var rightBorder = new CoreAnimation.CALayer();
      rightBorder.BorderColor = LoginConstants.WelcomeScreenRightBorderColor;
      rightBorder.BorderWidth = 1.0f;
      rightBorder.Frame = new CGRect(welcomeView.Frame.Width - 1, 0, 1, welcomeView.Frame.Height);
      welcomeView.Layer.AddSublayer(rightBorder);

      // Turning off autoresizing-mask translation means the constraints below alone size and place
      // each subview.
      var imageView = new NSImageView()
      {
        TranslatesAutoresizingMaskIntoConstraints = false,
        Image = NSImage.ImageNamed("backup-illustration-login"),
        Identifier = "LoginView_Welcome_Image",
      };

      var logo = new NSImageView()
      {
        TranslatesAutoresizingMaskIntoConstraints = false,
        Image = Images.Assets[ImageType.AmazonPhotosLogo],
        Identifier = "LoginView_Logo_Image",
      };

      NSMutableParagraphStyle style = new NSMutableParagraphStyle
      {
        LineSpacing = 4f,
        Alignment = NSTextAlignment.Center,
      };

      // Only the foreground colour and paragraph style are set here; the 4-point line spacing and
      // centred alignment come from style.
      var textAttributes = new NSAttributedString(Strings.clouddrive_desktop_login_marketing_header, null, Colors.Secondary1.GetNSColor(), null, null, null, null, 0, 0, style, 0, null, null, false, null, NSLigatureType.Default, 0, 0, 0, 0, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, NSSpellingState.None);

      NSTextField marketingText = new NSTextField
      {
        TranslatesAutoresizingMaskIntoConstraints = false,

        AttributedStringValue = textAttributes,

        BackgroundColor = NSColor.Clear,
        Bordered = false,
        Editable = false,
        Selectable = false,
        Font = NSFont.SystemFontOfSize(16),
        Identifier = "LoginView_MarketingHeader_Text",
      };

      // Multi-line mode with word wrapping lets the header wrap within its 348-point width cap
      // instead of running on one line.
      marketingText.Cell.UsesSingleLineMode = false;
      marketingText.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;


      // The subviews must be in welcomeView's hierarchy before constraints that relate them to it
      // are added.
      welcomeView.AddSubview(imageView);
      welcomeView.AddSubview(logo);
      welcomeView.AddSubview(marketingText);

      // Each subview is centred horizontally and hangs from the item above it. The illustration
      // hangs from the panel's top with a −30 constant, the logo from the illustration's bottom
      // with −45, and the header from the logo's bottom with 35, so resizing the illustration
      // moves the whole stack. Width and height constraints with no second item fix the
      // illustration at 428 × 406 and the logo at 348 × 65. LessThanOrEqual only caps the header
      // at 348 × 46.
      welcomeView.AddConstraints(new[]
      {
        NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, welcomeView, NSLayoutAttribute.Top, 1.0f, -30),
        NSLayoutConstraint.Create(imageView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, welcomeView, NSLayoutAttribute.CenterX, 1.0f, 0.0f),
        NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 428),
        NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 406),

        NSLayoutConstraint.Create(logo, NSLayoutAttribute.Top, NSLayoutRelation.Equal, imageView, NSLayoutAttribute.Bottom, 1.0f, -45),
        NSLayoutConstraint.Create(logo, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, welcomeView, NSLayoutAttribute.CenterX, 1.0f, 0.0f),
        NSLayoutConstraint.Create(logo, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 348),
        NSLayoutConstraint.Create(logo, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 65),

        NSLayoutConstraint.Create(marketingText, NSLayoutAttribute.Top, NSLayoutRelation.Equal, logo, NSLayoutAttribute.Bottom, 1.0f, 35),
        NSLayoutConstraint.Create(marketingText, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, welcomeView, NSLayoutAttribute.CenterX, 1.0f, 0.0f),
        NSLayoutConstraint.Create(marketingText, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1.0f, 348),
        NSLayoutConstraint.Create(marketingText, NSLayoutAttribute.Height, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1.0f, 46),
      });

      return welcomeView;
    }
  }
}
