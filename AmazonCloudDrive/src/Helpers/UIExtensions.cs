/*
 * Shared helpers for the macOS AppKit UI. They pick icons for files, folders and albums, resolve
 * commands from the Splat service locator, build Core Animation fades, slides and spins, turn
 * theme colour tokens into NSColor values, and create styled labels, attributed strings and
 * dividers. A colour lookup goes from a theme token to UI.Theme's hex string for ActiveThemeMode,
 * then through FromHexString and FromHex, so each computed colour property reflects whichever mode
 * was set last. The icon helpers send a display item's name through SupportedMimeMapping to the
 * IconMap table and then to the Images asset set. The label and divider builders read theme
 * colours when they are created and turn off autoresizing-mask constraints, so callers must place
 * them with Auto Layout.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;
using AppKit;
using Amazon.CloudDrive.Helpers.SupportedContentTypes;
using Amazon.CloudDrive.Services;
using Autofac.Core;
using CoreAnimation;
using CoreGraphics;
using DynamicData;
using Foundation;
using Mono.Options;
using ObjCRuntime;
using Splat;
using IDisplayItem = Amazon.CloudDrive.UI.IDisplayItem;
using ImageType = Amazon.CloudDrive.UI.ImageType;
using Images = Amazon.CloudDrive.UI.Images;
using UI = Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.Helpers;

public static class UIExtensions {
    /// <summary>
    /// Resolved from Splat's Locator once, when the class is first initialised; IsDarkMode reads
    /// its OSVersion.
    /// </summary>
    private static IEnvironment                      Environment { get; } = DependencyResolverMixins.GetService<IEnvironment>(Locator.Current, null);
    
    /// <summary>
    /// Maps the category string returned by SupportedMimeMapping.GetIconMapping to an image asset.
    /// GetIconTypeForPath passes FileDarkGray18 as the fallback for keys not listed here, which is
    /// also what the "default" entry maps to.
    /// </summary>
    private static readonly Dictionary<string, ImageType> IconMap =
        new() {
            {
                "xls_file", ImageType.Excel18
            }, {
                "app_file", ImageType.Exe18
            }, {
                "default", ImageType.FileDarkGray18
            }, {
                "markup_file", ImageType.Html18
            }, {
                "img_file", ImageType.ImageDarkGray22
            }, {
                "mp3_file", ImageType.Music18
            }, {
                "pdf_file", ImageType.Pdf18
            }, {
                "ppt_file", ImageType.Powerpoint18
            }, {
                "txt_file", ImageType.Text18
            }, {
                "vid_file", ImageType.VideoDarkGray18
            }, {
                "doc_file", ImageType.Word18
            }, {
                "zip_file", ImageType.Zip18
            }
        };

    /// <summary>
    /// Before Mojave this returns false. From Mojave on, the AppleInterfaceStyle user default
    /// decides when it is set, and any value containing "Dark" in any case counts as dark. When the
    /// key is absent, the null-coalescing fallback asks the current NSAppearance whether DarkAqua
    /// or Aqua matches best.
    /// </summary>
    public static bool IsDarkMode() {
        if (Environment.OSVersion >= Constants.Mojave) {
            return NSUserDefaults.StandardUserDefaults.StringForKey("AppleInterfaceStyle")
                ?.Contains("Dark", StringComparison.OrdinalIgnoreCase) ?? NSAppearance.CurrentAppearance.FindBestMatch(new string[] {
                    (string)NSAppearance.NameAqua, (string)NSAppearance.NameDarkAqua
                }) == (string)NSAppearance.NameDarkAqua;
        }
        return false;
    }
    
    /// <summary>
    /// Chooses between the regular and bold faces in GetEmberFontOrDefault and in the weighted
    /// FromString overload.
    /// </summary>
    public enum FontWeight { Regular, Bold }

    /// <summary>
    /// Resolves a Func&lt;TViewModel, TCommand&gt; factory from the locator and calls it with the
    /// target view model. A missing registration makes the factory null, so invoking it throws.
    /// That, a failed cast, and any exception thrown inside the factory are all rewrapped as
    /// DependencyResolutionException naming the factory type.
    /// </summary>
    public static ICommand CreateCommand<TCommand, TViewModel>(
        TViewModel targetViewModel)
        where TCommand : ICommand {
        var factoryFuncType = typeof(Func<TViewModel, TCommand>);

        Func<TViewModel, TCommand> factory;
        TCommand                   cmd;
        try {
            factory = (Func<TViewModel, TCommand>)Locator.Current.GetService(factoryFuncType);
            cmd     = factory(targetViewModel);
        }
        catch (Exception ex) {
            throw new DependencyResolutionException($"Could not resolve {factoryFuncType}", ex);
        }

        return cmd;
    }

    /// <summary>
    /// Parameterless variant: resolves Func&lt;TCommand&gt; and invokes it, wrapping every failure
    /// the same way as the view-model overload.
    /// </summary>
    public static ICommand CreateCommand<TCommand>()
        where TCommand : ICommand {
        var factoryFuncType = typeof(Func<TCommand>);

        Func<TCommand> factory;
        TCommand       cmd;
        try {
            factory = (Func<TCommand>)Locator.Current.GetService(factoryFuncType);
            cmd     = factory();
        }
        catch (Exception ex) {
            throw new DependencyResolutionException($"Could not resolve {factoryFuncType}", ex);
        }
        return cmd;
    }
    
    /// <summary>
    /// Turns a file name or path into an icon type by asking SupportedMimeMapping for its category
    /// key and looking that key up in IconMap.
    /// </summary>
    public static UI.ImageType GetIconTypeForPath(string path) {
        var mime = SupportedMimeMapping.GetIconMapping(path);
        IconMap.TryGetValue(mime, out var icon, UI.ImageType.FileDarkGray18);
        return icon;
    }

    /// <summary>
    /// Extension form for display items. Folders and albums get fixed icons chosen by TargetType;
    /// everything else passes FriendlyName through GetIconTypeForPath, so the icon follows whatever
    /// category that name maps to.
    /// </summary>
    public static NSImage GetIconForItem(this IDisplayItem item) {
        if (item.TargetType == TargetType.Folder) {
            return Images.Assets[UI.ImageType.FolderDarkGray24];
        }

        if (item.TargetType == TargetType.Album) {
            return Images.Assets[ImageType.GenericAlbumGray18];
        }

        var iconType = GetIconTypeForPath(item.FriendlyName);
        return Images.Assets[iconType];
    }

    /// <summary>
    /// Same flow as GetIconForItem, except that a folder gets the ClosedFolderMacAutoUpdate asset
    /// instead of FolderDarkGray24; albums and files resolve the same way.
    /// </summary>
    public static NSImage GetIconForDisplayItem(IDisplayItem item) {
        if (item.TargetType == TargetType.Folder) {
            return Images.Assets[UI.ImageType.ClosedFolderMacAutoUpdate];
        }

        if (item.TargetType == TargetType.Album) {
            return Images.Assets[UI.ImageType.GenericAlbumGray18];
        }

        var iconType = GetIconTypeForPath(item.FriendlyName);
        return Images.Assets[iconType];
    }

    /// <summary>
    /// Text dump of a view tree with one line per view in depth-first pre-order, each line prefixed
    /// by one tab per level. For a root with two leaf subviews the result is three lines: the
    /// root's with no tab, then each child's with one tab.
    /// </summary>
    public static string PrintControlHierarchy(
        NSView rootView,
        int depth = 0) {
        var elementsAndDepths = new StringBuilder();
        // Every branch below overwrites this. The label prefers the view's title via the
        // Objective-C "title" selector, then a non-empty Identifier, then the class name.
        var id                = "";
        var selector          = new Selector("title");

        if (rootView.RespondsToSelector(selector)) {
            id = rootView.PerformSelector(selector).ToString();
        }
        else if (!string.IsNullOrEmpty(rootView.Identifier)) {
            id = rootView.Identifier;
        }
        else {
            id = rootView.Class.Name;
        }

        // Holds the subview count printed at the end of the line; the indentation itself comes
        // from depth.
        var indent = rootView.Subviews.Length;

        elementsAndDepths.Append('\t', depth);
        // Each line is the label, the view's own ToString and the count; a childless view labelled
        // Save ends in "Save - … - 0 subviews".
        elementsAndDepths.AppendFormat("{0} - {1} - {2} subviews{3}", id, rootView, indent, System.Environment.NewLine);

        foreach (var subview in rootView.Subviews) {
            elementsAndDepths.Append(PrintControlHierarchy(subview, depth + 1));
        }
        return elementsAndDepths.ToString();
    }

    /// <summary>
    /// Opacity animation from transparent to opaque. A CABasicAnimation does not change the layer's
    /// model value, so the layer's final opacity must also be set for it to stay visible after the
    /// animation ends.
    /// </summary>
    public static CABasicAnimation FadeIn(double duration) {
        return Fade(from: 0, to: 1, duration) !;
    }

    public static CABasicAnimation FadeOut(double duration) {
        return Fade(from: 1, to: 0, duration) !;
    }

    /// <summary>
    /// Shared builder for both fades; from and to are opacities on the 0 to 1 scale and duration is
    /// in seconds.
    /// </summary>
    private static CABasicAnimation Fade(double from, double to, double duration) {
        var fadeAnimation = CABasicAnimation.FromKeyPath("opacity");
        fadeAnimation.From     = new NSNumber(from);
        fadeAnimation.To       = new NSNumber(to);
        fadeAnimation.Duration = duration;
        return fadeAnimation;
    }

    /// <summary>
    /// Animates the layer's position.x between two coordinates in the superlayer's space; SlideY
    /// does the same on position.y.
    /// </summary>
    public static CABasicAnimation SlideX(NFloat from, NFloat to, double duration) {
        return Slide("position.x", from: from, to: to, duration) !;
    }

    public static CABasicAnimation SlideY(NFloat from, NFloat to, double duration) {
        return Slide("position.y", from: from, to: to, duration) !;
    }

    /// <summary>
    /// Shared builder for the slides. AutoReverses is false, so the layer moves once from start to
    /// end instead of also playing back to the start.
    /// </summary>
    private static CABasicAnimation Slide(string key, NFloat from, NFloat to, double duration) {
        var animation = CABasicAnimation.FromKeyPath(key);
        animation.From        = new NSNumber(from);
        animation.To          = new NSNumber(to);
        animation.Duration    = duration;
        animation.AutoReverses = false;
        return animation;
    }

    /// <summary>
    /// Endless spin. Roll turns about x, Pitch about y, and any other axis value falls to z. Each
    /// cycle runs from 0 to -2π radians, one full turn, in one second and repeats without end.
    /// Linear timing keeps the speed even, so there is no easing pause where cycles join.
    /// </summary>
    public static CABasicAnimation GetAnimationForRotation(RotationAxis axis) {
        CABasicAnimation? animation;
        switch (axis) {
            case RotationAxis.Roll:
                animation = CABasicAnimation.FromKeyPath("transform.rotation.x");
                break;
            case RotationAxis.Pitch:
                animation = CABasicAnimation.FromKeyPath("transform.rotation.y");
                break;
            default:
                animation = CABasicAnimation.FromKeyPath("transform.rotation.z");
                break;
        }

        animation.From           = new NSNumber(0);
        animation.To             = new NSNumber(Math.PI * -2);
        animation.Duration       = 1;
        animation.RepeatDuration = double.PositiveInfinity;
        animation.TimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.Linear);
        return animation;
    }

    /// <summary>
    /// Wraps the image in a centred layer and starts the animation on it at once; the null key
    /// means the animation is not stored under a name that could later remove it.
    /// </summary>
    public static CALayer LayerRenderedWithAnimatingImage(NSImage image, CABasicAnimation basicAnimation) {
        var layerImage = LayerFromImage(image);
        layerImage.AddAnimation(basicAnimation, null);
        return layerImage;
    }

    /// <summary>
    /// Sizes the layer to the image and puts its anchor at the centre, so rotations pivot around
    /// the middle. Position is half the size to match: a 24×24 image gets bounds 0,0,24,24 and
    /// position 12,12, which puts the layer's frame at the superlayer origin.
    /// </summary>
    public static CALayer LayerFromImage(NSImage image) {
        var imageLayer = new CALayer();
        imageLayer.Bounds      = new CGRect(0, 0, image.Size.Width, image.Size.Height);
        imageLayer.Position    = new CGPoint(image.Size.Width / 2, image.Size.Height / 2);
        imageLayer.AnchorPoint = new CGPoint(0.5, 0.5);
        imageLayer.Contents    = image.CGImage;
        return imageLayer;
    }

    /// <summary>
    /// Takes channels on the 0 to 255 scale and divides each by 255 for device RGB; for example
    /// 255,128,0 gives 1.0, about 0.502 and 0. Values are not clamped here.
    /// </summary>
    public static NSColor FromHex(int r, int g, int b, int a = 255) {
        NSColor newColor = NSColor.FromDeviceRgba(r / 255f, g / 255f, b / 255f, a / 255f);
        return newColor;
    }

    /// <summary>
    /// Converts the hex string with UI.Theme.StringToByteArray and uses the first three bytes as
    /// red, green and blue, so the result must have at least three entries. Alpha comes from the
    /// parameter, not the string.
    /// </summary>
    public static NSColor FromHexString(string hexString, int a = 255) {
        var bytes = UI.Theme.StringToByteArray(hexString);
        return FromHex(bytes[0], bytes[1], bytes[2], a);
    }

    /// <summary>
    /// Looks up the token's hex string for ActiveThemeMode at call time, so the same token can give
    /// a different colour after the mode changes.
    /// </summary>
    public static NSColor GetNSColor(this UI.Theme.Colors token, int a = 255) {
        var themeColor = UI.Theme.GetThemeColorHexStringValue(ActiveThemeMode, token);
        return FromHexString(themeColor, a);
    }

    /// <summary>
    /// Shared mutable theme mode that every theme lookup below reads; it starts as Light. A change
    /// affects later lookups only, not colours already handed out.
    /// </summary>
    public static UI.ThemeMode ActiveThemeMode = UI.ThemeMode.Light;

    /// <summary>
    /// Returns the light token only in Light mode; any other mode gets the dark one.
    /// </summary>
    public static string StringTokenFromTheme(string stringTokenForLightTheme, string stringTokenForDarkTheme) {
        if (ActiveThemeMode == UI.ThemeMode.Light) {
            return stringTokenForLightTheme;
        }
        return stringTokenForDarkTheme;
    }

    /// <summary>
    /// Picks a separate token per mode, for elements whose light and dark colours come from
    /// different tokens.
    /// </summary>
    public static NSColor ColorFromTheme(UI.Theme.Colors tokenLight, UI.Theme.Colors tokenDark) {
        return ActiveThemeMode == UI.ThemeMode.Light ? GetNSColor(tokenLight) : GetNSColor(tokenDark);
    }

    /// <summary>
    /// Expression-bodied colour properties run the lookup again on each read, so they follow
    /// ActiveThemeMode.
    /// </summary>
    public static NSColor? AccentColor => GetNSColor(UI.Theme.Colors.Accent3);
    public static NSColor? LightGrey   => GetNSColor(UI.Theme.Colors.Secondary5);

    public static NSColor? PrimaryTextColor     => GetNSColor(UI.Theme.Colors.Primary);
    public static NSColor? LightFontColor       => GetNSColor(UI.Theme.Colors.Secondary1);
    public static NSColor? SecondaryTextColor   => GetNSColor(UI.Theme.Colors.Secondary1);
    public static NSColor? FadedTextColor       => GetNSColor(UI.Theme.Colors.Secondary2);
    public static NSColor? NonSelectableTextColor => GetNSColor(UI.Theme.Colors.Secondary4);

    public static NSColor? TransferringStatusTextColor => AccentColor;
    public static NSColor? NormalNonTitleTextColor       => GetNSColor(UI.Theme.Colors.Secondary1);
    public static NSColor? HoverFontColor                => GetNSColor(UI.Theme.Colors.Primary);
    public static NSColor? ErrorTextColor                => GetNSColor(UI.Theme.Colors.DangerSmallText);

    /// <summary>
    /// These button colours are fields, not properties. They are initialised once with the class,
    /// after ActiveThemeMode's own initialiser, so they hold Light-theme values until reassigned.
    /// </summary>
    public static NSColor? ButtonTextColor            = GetNSColor(UI.Theme.Colors.Primary);
    public static NSColor? ButtonBackgroundHoverColor    = GetNSColor(UI.Theme.Colors.Secondary4);
    public static NSColor? ButtonBackgroundActiveColor    = GetNSColor(UI.Theme.Colors.Secondary3);
    public static NSColor? ButtonBackgroundSelectedColor    = GetNSColor(UI.Theme.Colors.Accent4);
    public static NSColor? BackupHoverRowColor            => GetNSColor(UI.Theme.Colors.Secondary5);

    public static NSColor? DividerColor       => GetNSColor(UI.Theme.Colors.Secondary4);
    public static NSColor? BackgroundColor    => GetNSColor(UI.Theme.Colors.Background);
    public static NSColor? ProgressBarCompletedItemsColor => AccentColor;
    public static NSColor? ProgressBarPendingItemsColor  => DividerColor;
    public static NSColor? NearQuotaColor                 => GetNSColor(UI.Theme.Colors.Warning);
    public static NSColor? OverQuotaColor                 => GetNSColor(UI.Theme.Colors.Danger);
    public static NSColor? NormalQuotaColor               => AccentColor;

    public static NSColor? NormalCircleQuotaColor => GetNSColor(UI.Theme.Colors.Accent2);

    public static NSColor? NormalStatusColor  => GetNSColor(UI.Theme.Colors.Primary);
    public static NSColor? InfoStatusColor    => GetNSColor(UI.Theme.Colors.Primary);
    public static NSColor? WarningStatusColor => GetNSColor(UI.Theme.Colors.Warning);
    public static NSColor? ErrorStatusColor   => GetNSColor(UI.Theme.Colors.DangerSmallText);
    public static NSColor? ErrorBannerColor   => GetNSColor(UI.Theme.Colors.Danger);
    public static NSColor? SuccessStatusColor => GetNSColor(UI.Theme.Colors.Success);

    public static NSColor? DefaultShadowColor => GetNSColor(UI.Theme.Colors.Secondary1);

    /// <summary>
    /// Fixed overlay colours that ignore the theme: black at 90% opacity with white text.
    /// </summary>
    public static NSColor OverlayBackground => NSColor.FromWhite(0.0f, 0.9f);
    public static NSColor OverlayTextColor  => NSColor.White;
    public static NSColor OverlayActiveColor => AccentColor;

    /// <summary>
    /// Alpha is given on the same 0 to 255 scale FromHex uses, through the Theme's Transparency70
    /// constant.
    /// </summary>
    public static NSColor? OverlayScanningBackground => GetNSColor(UI.Theme.Colors.Secondary3, UI.Theme.Transparency70);

    public static NSColor? ThisDayPhotoCollectionBackground => NSColor.Black;

    /// <summary>
    /// Returns the named Ember face at the requested size, regular or bold by weight. When
    /// FromFontName yields null, for example because that font is not installed, it falls back to
    /// the system font of the same weight.
    /// </summary>
    public static NSFont GetEmberFontOrDefault(NFloat size, FontWeight weight = FontWeight.Regular) {
        if (weight == FontWeight.Regular) {
            return NSFont.FromFontName("Amazon Ember", size) ??
                   NSFont.SystemFontOfSize(size, NSFontWeight.Regular);
        }
        return NSFont.FromFontName("Amazon Ember Bold", size) ??
               NSFont.SystemFontOfSize(size, NSFontWeight.Bold);
    }

    /// <summary>
    /// Builds an attributed string in the system font at the given point size. Colour and paragraph
    /// style are added only when supplied; otherwise the text keeps the attributed-string defaults.
    /// </summary>
    public static NSAttributedString FromString(
        string      text,
        float       font            = 12f,
        NSColor?    foregroundColor = null,
        NSParagraphStyle?    paragraphStyle  = null) {
        var stringAttributes = new NSStringAttributes();
        stringAttributes.Font = NSFont.SystemFontOfSize(font);

        if (foregroundColor != null) {
            stringAttributes.ForegroundColor = foregroundColor;
        }

        if (paragraphStyle != null) {
            stringAttributes.ParagraphStyle = paragraphStyle;
        }

        return new NSAttributedString(text, stringAttributes) !;
    }

    /// <summary>
    /// Overload that uses GetEmberFontOrDefault, so the text gets the Ember face or the system
    /// fallback at the chosen weight; the optional attributes behave as in the other overload.
    /// </summary>
    public static NSAttributedString FromString(
        string      text,
        float       fontSize        = 12f,
        FontWeight  fontWeight      = FontWeight.Regular,
        NSColor?    foregroundColor = null,
        NSParagraphStyle?    paragraphStyle  = null) {
        var stringAttributes = new NSStringAttributes();
        stringAttributes.Font = GetEmberFontOrDefault(fontSize, fontWeight);

        if (foregroundColor != null) {
            stringAttributes.ForegroundColor = foregroundColor;
        }

        if (paragraphStyle != null) {
            stringAttributes.ParagraphStyle = paragraphStyle;
        }

        return new NSAttributedString(text, stringAttributes) !;
    }

    /// <summary>
    /// Read-only, borderless, transparent, centred label in the bold Ember face and Primary colour.
    /// Long titles are truncated in the middle, keeping both ends visible.
    /// TranslatesAutoresizingMaskIntoConstraints is off, so the caller must add Auto Layout
    /// constraints.
    /// </summary>
    public static NSTextField NewTitle(string text, string? id = null, int fontSize = 24) {
        var label = new NSTextField {
            StringValue         = text,
            TextColor           = GetNSColor(UI.Theme.Colors.Primary),
            Font                = GetEmberFontOrDefault(fontSize, FontWeight.Bold),
            Editable            = false,
            Bordered            = false,
            Selectable          = false,
            DrawsBackground     = false,
            TranslatesAutoresizingMaskIntoConstraints = false,
            LineBreakMode       = NSLineBreakMode.TruncatingMiddle,
            Alignment           = NSTextAlignment.Center
        };

        // Identifier is set only when given; PrintControlHierarchy prints it for a view that does
        // not answer the title selector.
        if (id != null) {
            label.Identifier = id;
        }

        return label;
    }

    /// <summary>
    /// Body-text label in the system font and Secondary1 colour, wrapping by word unless another
    /// mode is passed. The tooltip repeats the full text so it can still be read on hover when the
    /// layout cuts it short.
    /// </summary>
    public static NSTextField NewDescription(
        string text,
        string?      id = null,
        int          fontSize = 14,
        NSLineBreakMode lineBreakMode = NSLineBreakMode.ByWordWrapping) {
        var label = new NSTextField {
            StringValue         = text,
            ToolTip             = text,
            TextColor           = GetNSColor(UI.Theme.Colors.Secondary1),
            Font                = NSFont.SystemFontOfSize(fontSize),
            Editable            = false,
            Bordered            = false,
            Selectable          = false,
            DrawsBackground     = false,
            TranslatesAutoresizingMaskIntoConstraints = false,
            LineBreakMode       = lineBreakMode,
            Alignment           = NSTextAlignment.Center
        };

        if (id != null) {
            label.Identifier = id;
        }

        return label;
    }

    /// <summary>
    /// Reuses NewDescription at 14 points with middle truncation instead of wrapping, then
    /// left-aligns the result.
    /// </summary>
    public static NSTextField NewInstruction(string text, string? id = null) {
        var label = NewDescription(text, id, 14, NSLineBreakMode.TruncatingMiddle);
        label.Alignment = NSTextAlignment.Left;
        return label;
    }

    /// <summary>
    /// Custom NSBox drawn as a line, with DividerColor for both fill and border. The colour is read
    /// once here, so an existing divider keeps it after a theme change; size and position come from
    /// the caller's constraints.
    /// </summary>
    public static NSBox NewDivider() {
        var divider = new NSBox {
            BoxType      = NSBoxType.NSBoxCustom,
            TitlePosition = NSTitlePosition.NoTitle,
            BorderType   = NSBorderType.LineBorder,
            FillColor    = DividerColor,
            BorderColor  = DividerColor,
            TranslatesAutoresizingMaskIntoConstraints = false
        };
        return divider;
    }
}
