/*
 * Handles dropped paths for the option tagged "Default" by sending them, with no prompt, as a
 * one-time backup to the destination named by Constants.DefaultDragDropDestination, which the path
 * mapper gets or creates.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Schedules;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.DragDrop
{
    [UsedImplicitly]
    public class DefaultFolderBackupOption : BaseOption
    {
        private readonly IBackupPathMapper _backupPathMapper;

        public DefaultFolderBackupOption(
            IEnumerationService enumerationService, 
            IBackupPathMapper backupPathMapper,
            IEventService eventService,
            Amazon.CloudDrive.UI.DriveWindow.IDriveWindowService windowService,
            IAppSettings appSettings) : base(enumerationService, eventService, windowService, appSettings)
        {
            _backupPathMapper = backupPathMapper;
        }

        protected override string MetricTagName => "Default";

        protected override async Task DoOnDrop(IEnumerable<string> paths)
        {
            var nodeId = await GetDefaultNodeId().ConfigureAwait(false);
            await EnumerateOneTimeBackup(paths, nodeId).ConfigureAwait(false);
        }

        /// <summary>
        /// The default destination is resolved again on every drop; the returned node's id is the
        /// upload target, and any exception from the mapper propagates out of DoOnDrop.
        /// </summary>
        private async Task<string> GetDefaultNodeId()
        {
            var node = await _backupPathMapper.GetOrCreateBackupDestination(
                    Constants.DefaultDragDropDestination)
                .ConfigureAwait(false);

            return node.NodeId;
        }
    }
}
