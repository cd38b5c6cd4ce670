/*
 * Loads the named template image on the first GetImage call and returns that same instance on
 * every later call.
 */
using AppKit;
using JetBrains.Annotations;
using System;

namespace Amazon.CloudDrive.Services.MenuBar
{
	public sealed class TemplatedMenuBarImage : IMenuBarImage
	{
		private readonly Lazy<NSImage> _imageLazy;

		public TemplatedMenuBarImage([NotNull] string imageName)
		{
			if (imageName == null) throw new ArgumentNullException("imageName");
			_imageLazy = new Lazy<NSImage>(() => imageName.TemplateImageNamed());
		}

		public NSImage GetImage()
		{
			return _imageLazy.Value;
		}
	}
}
