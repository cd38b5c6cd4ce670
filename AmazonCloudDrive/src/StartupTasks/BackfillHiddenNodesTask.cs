/*
 * A one-time startup task copies the available nodes flagged hidden on the cloud service into the
 * local node database. Customer settings record that it has done so. InternalShouldRun reads that
 * flag and InternalRun sets it, so the task keeps being offered at startup until one run reaches
 * its end. A single listing call is made, with no continuation token.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive.StartupTasks
{
    public sealed class BackfillHiddenNodesTask : StartupTask
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly ICloudDriveService _cloudDriveService;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;

        public BackfillHiddenNodesTask(
            ICustomerSettings customerSettings,
            ICloudDriveService cloudDriveService,
            ICloudDriveDatabase cloudDriveDatabase)
        {
            if (customerSettings == null)
            {
                throw new ArgumentNullException("customerSettings");
            }

            if (cloudDriveService == null)
            {
                throw new ArgumentNullException("cloudDriveService");
            }

            if (cloudDriveDatabase == null)
            {
                throw new ArgumentNullException("cloudDriveDatabase");
            }

            _customerSettings = customerSettings;
            _cloudDriveService = cloudDriveService;
            _cloudDriveDatabase = cloudDriveDatabase;
        }

        /// <summary>
        /// Runs only while the backfill flag is still false.
        /// </summary>
        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
            return Task.FromResult(!_customerSettings.HasBackfilledHiddenNodes);
        }

        protected override async Task InternalRun(StartupContext args)
        {
            var hiddenNodes = await _cloudDriveService.ListNodes("status:AVAILABLE AND settings.hidden:true").ConfigureAwait(false);
            // A null payload or null node list is treated as an empty list, so a listing that
            // returned nothing does not throw here.
            var nodes = hiddenNodes.Data?.Data ?? Enumerable.Empty<Services.CloudDrive.Model.Node>();

            // With no hidden nodes the database is not touched, but the flag below is still set.
            if (nodes.Any())
            {
                _cloudDriveDatabase.SaveNode(nodes.ToList());
            }

            // This is set only after the listing and save return. An exception from either leaves
            // the flag false, so InternalShouldRun offers the task again.
            _customerSettings.HasBackfilledHiddenNodes = true;
        }
    }
}
