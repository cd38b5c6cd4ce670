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

            // The whole string is percent-escaped, so a URL whose characters are already escaped
            // has its percent signs escaped again.
            var encodedUrl = new NSString(urlString).CreateStringByAddingPercentEscapes(NSStringEncoding.UTF8);
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(encodedUrl));
        }
    }
}
