namespace Amazon.CloudDrive.Services
{
    using System;
    using System.Diagnostics;
    using AppKit;
    using Foundation;
    using Serilog;

    public class BrowserLauncher : IBrowserLauncher
    {
        private ILogger _logger;

        public BrowserLauncher(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void LaunchUrl(string urlString)
        {
            if (urlString == null) throw new ArgumentNullException(nameof(urlString));

            _logger.Debug("Launching {urlString}", urlString);

            // A string that is already a valid URL is used as it is; otherwise the whole string
            // is percent-escaped first.
            var url = NSUrl.FromString(urlString)
                ?? new NSUrl(new NSString(urlString).CreateStringByAddingPercentEscapes(NSStringEncoding.UTF8));
            NSWorkspace.SharedWorkspace.OpenUrl(url);
        }
    }
}
