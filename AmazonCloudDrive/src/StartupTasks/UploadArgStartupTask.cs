/*
 * At startup, queues the path given by --upload or -u for a one-time upload, but only for a
 * signed-in customer. With the AutoPlay startup source, the path goes to OneTimeMediaImport, which
 * is awaited; with any other source, it goes to EnumerateOneTimeBackupUploadPaths.
 */
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.Enumeration;
using Autofac;
using Autofac.Features.Indexed;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Frequency = RunFrequency.Always)]
    public class UploadArgStartupTask : StartupTask
    {
        private readonly Mutable<IEnumerationService> _enumeratingService;
        private readonly ILogger _logger;
        private readonly IAppStatus _appStatus;

        public UploadArgStartupTask(IAppStatus appStatus, Mutable<IEnumerationService> enumeratingService, ILogger logger)
        {
            _enumeratingService = enumeratingService ?? throw new ArgumentNullException(nameof(enumeratingService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _appStatus = appStatus ?? throw new ArgumentNullException(nameof(appStatus));
        }

        protected override async Task InternalRun(StartupContext args)
        {
            if (!_appStatus.IsCustomerSignedIn)
                return;

            // TryInvoke can yield null, and then the task ends quietly without logging.
            var enumeratingService = _enumeratingService.TryInvoke();
            if (enumeratingService == null)
                return;

            if (string.IsNullOrWhiteSpace(args.UploadPath))
            {
                _logger.Debug("No upload path passed in from the command line.");
            }
            else
            {
                // Wrapped in a one-element array because both enumeration calls take a collection
                // of paths.
                var paths = new[] { args.UploadPath };
                // Only the AutoPlay source counts as media; the log line reports 'photos & videos'
                // or 'all files' to match the branch taken.
                var isMedia = args.StartupSource == AppStartupFlags.AutoPlay;
                _logger.Information("Uploading {0} from '{1}' passed in from the command line.", isMedia ? "photos & videos" : "all files", args.UploadPath);
                if (isMedia)
                {
                    await enumeratingService.OneTimeMediaImport(paths)
                        .ConfigureAwait(false);
                }else
                {
                    enumeratingService.EnumerateOneTimeBackupUploadPaths(paths);
                } 
            }
        }
    }
}
