/*
 * Opens the customer's sync folder in the shell through Process.Start. The file also declares the
 * exception type that this launch step catches without logging.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Commands
{
    public class OpenSyncFolderCommand : CommandBase
    {
        private readonly Mutable<IAppSyncFolder> _appSyncFolder;

        public OpenSyncFolderCommand(Mutable<IAppSyncFolder> appSyncFolder)
        {
            _appSyncFolder = appSyncFolder;
        }
        public override void Execute(object parameter)
        {
            // TryInvoke may give null; that case is reported through Assume as unexpected, and the
            // command then does nothing.
            var appSyncFolder = _appSyncFolder.TryInvoke();

            if (appSyncFolder == null)
            {
                Assume.ShouldNotHappen("When this is called the customer object should be populated.");
                return;
            }
            
            try
            {
                // The metric is recorded after the path is normalized and before Process.Start. A
                // throw during normalization therefore skips the metric, while a failed launch is
                // still counted. A Win32Exception is logged, but a
                // CustomerSettingsNotProvidedException is dropped silently.
                var path = appSyncFolder.Path.NormalizePathWithTrailingSlash();
                
                App.AddBusinessMetric(BusinessMetrics.SyncMenuClick, 1, "OpenSyncFolder");
                Process.Start(path);
            }
            catch (CustomerSettingsNotProvidedException)
            {
            }
            catch (Win32Exception exception)
            {
                App.Logger.Error(exception, "Failed to launch sync folder.");
            }
        }
    }
    public class CustomerSettingsNotProvidedException : Exception
    {

    }
}
