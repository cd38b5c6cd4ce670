/*
 * Supplies the menu bar icon that matches the current light or dark appearance. Each image is
 * loaded by name on its first request and then cached, while the appearance is checked on every
 * GetImage call, so a mode switch shows up the next time the image is fetched.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.MenuBar
{
    public sealed class ColoredMenuBarImage : IMenuBarImage
    {
        private readonly Lazy<NSImage> _lightImageLazy;
        private readonly Lazy<NSImage> _darkImageLazy;

        public ColoredMenuBarImage(string lightImageName, string darkImageName)
        {
            ArgumentNullException.ThrowIfNull(lightImageName);
            ArgumentNullException.ThrowIfNull(darkImageName);

            _lightImageLazy = new Lazy<NSImage>(() => NSImage.ImageNamed(lightImageName));
            _darkImageLazy = new Lazy<NSImage>(() => NSImage.ImageNamed(darkImageName));
        }

        public NSImage GetImage()
        {
            // Only the image for the current mode is loaded, so an app that never enters dark mode
            // never loads the dark image.
            return UIExtensions.IsDarkMode() ? _darkImageLazy.Value! : _lightImageLazy.Value!;
        }
    }
}
