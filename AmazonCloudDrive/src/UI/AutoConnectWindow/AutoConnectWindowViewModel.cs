/*
 * Holds the state and commands behind the auto-connect prompt for one drive. It takes the drive
 * details and the display name for the header, and carries the one-time-backup choice that the
 * controller copies in before Start runs. Start either launches a one-time media import in the
 * background or publishes a request for the backup configuration window with the drive as a fixed
 * source; Do-not-ask-again turns auto-connect off. Every path ends by running CloseCommand, which
 * calls the close action supplied at construction.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.AutoConnectWindow
{
    public class AutoConnectWindowViewModel : ReactiveLiteObject
    {
        public const string EventTag = "AutoConnect";
        private readonly DriveDetails _driveDetails;
        private readonly ICustomerSettings _customerSettings;
        private readonly IEnumerationService _enumerationService;
        private readonly Services.IEventService _eventService;
        private bool _isOneTimeBackup;
        public string DeviceName { get; }

        public ICommand CloseCommand { get; }
        public ICommand DontAskAgainCommand { get; }
        public ICommand StartCommand { get; }

        public bool IsOneTimeBackup
        {
            get => _isOneTimeBackup;
            set => this.RaiseAndSetIfChanged(ref _isOneTimeBackup, value);
        }


        /// <summary>
        /// onClose is checked first, so a missing close action throws before any other argument is
        /// checked.
        /// </summary>
        public AutoConnectWindowViewModel(
            DriveDetails driveDetails,
            ICustomerSettings customerSettings,
            IEnumerationService enumerationService,
            Services.IEventService eventService,
            Action onClose)
        {
            if (onClose == null) throw new ArgumentNullException(nameof(onClose));

            _driveDetails = driveDetails ?? throw new ArgumentNullException(nameof(driveDetails));
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            _enumerationService = enumerationService ?? throw new ArgumentNullException(nameof(enumerationService));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            DeviceName = driveDetails.DisplayName;

            // All three commands can always execute; their predicates return true unconditionally.
            CloseCommand = new DelegateCommand(o => onClose(), _ => true);
            DontAskAgainCommand = new DelegateCommand(OnDontAskAgain, _ => true);
            StartCommand = new DelegateCommand(OnStart, _ => true);
        }

        /// <summary>
        /// The setting is turned off before the window closes, so it takes effect even though the
        /// prompt disappears right after.
        /// </summary>
        private void OnDontAskAgain(object param)
        {
            App.AddBusinessMetric(BusinessMetrics.AutoConnectDontAskAgain, 1);
            _customerSettings.EnableAutoConnect = false;
            CloseCommand.Execute(param);
        }

        private void OnStart(object param)
        {
            // GetFullPath normalizes the volume path, for example "/Volumes/USB/../USB" becomes
            // "/Volumes/USB", and resolves a relative path against the current directory.
            string sourcePath = Path.GetFullPath(_driveDetails.Volume);

            if(IsOneTimeBackup)
            {
                // The import is started without waiting, so the window closes right away; a
                // failure surfaces only in the continuation, where a non-null Exception means the
                // task faulted and is logged with the source path.
                Task.Run(() => _enumerationService.OneTimeMediaImport(
                    LinqExtensions.FromSingle(sourcePath)
                )).ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        App.Logger.Error(t.Exception, "One time media-import failed for path: " + sourcePath);
                    }
                });
            }
            else
            {
                // The drive becomes the source of a scheduled backup item; the source is locked
                // while the destination may be chosen in the window that handles this intent.
                _eventService.Publish(new ShowBackupConfigurationWindowIntent(new BackupConfigurationParams(new ScheduledBackupItem(sourcePath))
                {
                    BackupConfigurationMode = BackupConfigurationMode.AutoConnect,
                    CanChangeSource = false,
                    CanChangeDestination = true
                }));
            }

            // Both branches close the prompt, whether the import was started or the configuration
            // request was published.
            CloseCommand.Execute(param);
        }
    }
}
