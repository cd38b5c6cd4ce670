/*
 * Factory that builds a new hardware change watcher on each CreateWatcher call, handing every
 * instance the same drive service and logger it received when it was constructed.
 */
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public class ObservableHardwareChangeWatcherFactory : IObservableHardwareChangeWatcherFactory
    {
        private readonly IExternalDriveService _driveService;
        private readonly ILogger _logger;

        public ObservableHardwareChangeWatcherFactory([NotNull] IExternalDriveService driveService, [NotNull] ILogger logger)
        {
            _driveService = driveService;
            _logger = logger;
        }

        public IObservableHardwareChangeWatcher CreateWatcher()
        {
            return new ObservableHardwareChangeWatcher(_driveService, _logger);
        }
    }
}
