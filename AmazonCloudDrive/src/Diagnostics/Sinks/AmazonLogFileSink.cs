/*
 * File sink that puts a diagnostic header at the top of a log file, before the base file writing,
 * describing the machine, the app build and the customer's region and domain. The data is pulled
 * from the Splat service locator each time a header is written rather than passed in through the
 * constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using Serilog.Formatting;
using Splat;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    [ExcludeFromCodeCoverage]
    public class AmazonLogFileSink : FileSink
    {
        public AmazonLogFileSink(string path,
                ITextFormatter textFormatter,
                long? fileSizeLimitBytes,
                Encoding? encoding = null,
                Action? fileSizeLimitExceededCallBack = null)
            : base(path, textFormatter, fileSizeLimitBytes, encoding, fileSizeLimitExceededCallBack)
        {
            ArgumentNullException.ThrowIfNull(path);
            ArgumentNullException.ThrowIfNull(textFormatter);
        }

        protected override void AddHeader(StreamWriter writer)
        {
            var environment = Locator.Current.GetService<IEnvironment>();
            var appInfo = Locator.Current.GetService<IAppInfo>();

            var domainProvider = environment.DomainProvider;
            var domain = domainProvider.GetDomain();
            var region = domainProvider.GetAmazonOfficalRegion();

            if (!string.IsNullOrWhiteSpace(domain))
            {
                // keep log parsing systems from treating the domain as an email address.
                domain = domain.Replace("amazon", "");
            }

            // Index 0 is the newline, so each label sits on its own line after "[Info]" and the
            // header ends with an empty line, e.g. "[Info]", "OS: ...", ... "Domain: x", then a
            // blank line before the first event.
            writer.Write("[Info]{0}OS: {1}{0}DotNet: {2}{0}DSN: {3}{0}DeviceType: {4}{0}CloudDriveDesktop: {5}{0}Region: {6}{0}Domain: {7}{0}{0}",
                Environment.NewLine, environment.OS, environment.DotNet, appInfo.DeviceSerialId, appInfo.DeviceTypeId, appInfo.Version, region, domain
            );
        }
    }
}
