/*
 * On a timer, pages through the cloud's reupdate node list, drops nodes that are deleted, and
 * marks the rest as waiting in both the manual upload and sync databases. InternalRun only
 * registers OnTick with the TickTockTimer; all work happens per tick. Each tick first gathers
 * every page, then checks each node, then records health metrics for retrieval counts, elapsed
 * time, missing nodes and trashed nodes. A failed page ends the tick without touching either
 * database.
 */
using Amazon.CloudDrive.Services.ReUpdate.Model;
using System.Linq;
using System.Collections.Generic;
using Amazon.CloudDrive.Diagnostics;
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Net.Http;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Serilog.Events;

namespace Amazon.CloudDrive.StartupTasks
{
    public class ReupdateBackupsTask : StartupTask
    {
        private readonly IAppSettings _appSettings;
        private readonly TickTockTimer _timer;
        private readonly IManualUploadDatabase _manualUploadDb;
        /// <summary>
        /// Set with an as cast from the ICloudDriveService argument; GetReupdateList is called
        /// through this field.
        /// </summary>
        private readonly RetriableCloudDriveService _cloudDriveService;
        private readonly IFilesSyncDatabase _syncDb;
        private readonly INodeService _nodeService;

        public ReupdateBackupsTask(IAppSettings appSettings, TickTockTimer timer, IManualUploadDatabase manualUploadDb, ICloudDriveService cloudDriveService,
            IFilesSyncDatabase syncDb, INodeService nodeService)
        {
            Guard.NotNull(appSettings, nameof(appSettings));
            Guard.NotNull(timer, nameof(timer));
            Guard.NotNull(manualUploadDb, nameof(manualUploadDb));
            Guard.NotNull(cloudDriveService, nameof(cloudDriveService));
            Guard.NotNull(syncDb, nameof(syncDb));
            Guard.NotNull(nodeService, nameof(nodeService));

            _appSettings = appSettings;
            _timer = timer;
            _manualUploadDb = manualUploadDb;
            _cloudDriveService = cloudDriveService as RetriableCloudDriveService;
            _syncDb = syncDb;
            _nodeService = nodeService;
        }

        protected override Task InternalRun(StartupContext args)
        {
            // The interval is given as a function reading ReupdateIntervalInHours, not as a fixed
            // TimeSpan.
            _timer.TickEvery(() => TimeSpan.FromHours(_appSettings.ReupdateIntervalInHours), OnTick);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Being async void, its exceptions cannot reach the timer's caller, so both phases catch
        /// everything and write a crash log instead.
        /// </summary>
        async void OnTick(DateTimeOffset tick)
        {
            // EnableReupdate is checked on each tick, so turning it off skips later ticks without
            // removing the timer registration.
            if (!_appSettings.EnableReupdate) return;

            var reupdateNodeList = new List<ReupdateNode>();
            string nextToken = null;
            var sw = Stopwatch.StartNew();
            App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RetrievalStarted, 1);
            do
            {
                try
                {
                    // Requests pages of 200; the loop ends when a response carries no next token.
                    var reupdateResult =
                        await _cloudDriveService.GetReupdateList(nextToken, 200)
                            .ConfigureAwait(false);

                    if (reupdateResult.IsSuccessStatusCode)
                    {
                        nextToken = reupdateResult?.Data?.NextToken;
                        reupdateNodeList.AddRange(reupdateResult?.Data?.Data);
                    }
                    else
                    {
                        // The failure metric carries how many nodes had been gathered before the
                        // failing page.
                        App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RetrievalFailure, reupdateNodeList.Count);
                        return;
                    }
                }
                catch (HttpRequestException ex) when (ex.InnerException is OperationCanceledException)
                {
                    //a cancel operation should not count toward a query failure
                    //continue the outer while loop to try again
                }
                catch (Exception ex)
                {
                    // After a crash log, the batch is dropped and the next tick starts over.
                    App.WriteCrashLog(HealthMetrics.Crash.Background, ex);
                    App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RetrievalFailure, reupdateNodeList.Count);
                    return;
                }
            } while (nextToken != null);

            sw.Stop();

            App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RetrievalSuccess, reupdateNodeList.Count);
            App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RetrievalTimeInMilliseconds, sw.ElapsedMilliseconds);

            // An empty list skips the node checks, but the success metrics above are still
            // recorded.
            if (reupdateNodeList.Count == 0) return;

            try
            {
                var nodeIdList = new List<string>(reupdateNodeList.Count);
                var trashedAndPurgedNodes = 0;
                // Each node is checked one at a time; the lookup goes to the network only when the
                // node is not in the local database.
                foreach (var nodeId in reupdateNodeList.Select(reupdateNode => reupdateNode.NodeId))
                {
                    var isDeletedNode = await _nodeService.IsNodeDeleted(nodeId, NodeSource.NetworkIfNotInDatabase)
                        .ConfigureAwait(false);

                    if (!isDeletedNode)
                    {
                        nodeIdList.Add(nodeId);
                        continue;
                    }
                    
                    trashedAndPurgedNodes += 1;
                }

                // Both databases get the same list of live node ids, and each returns how many of
                // those it found.
                var nodesFoundInManualUploadDatabase = _manualUploadDb.SetReupdateNodesToWaiting(nodeIdList);
                var nodesFoundInSyncDatabase = _syncDb.SetReupdateNodesToWaiting(nodeIdList);

                // A node found in both databases is subtracted twice: with 10 nodes, 2 deleted, 5
                // in manual upload and 4 in sync, the result is -1, which the Math.Max below
                // reports as 0.
                var nodesNotPresent = reupdateNodeList.Count -
                                      nodesFoundInManualUploadDatabase -
                                      nodesFoundInSyncDatabase - 
                                      trashedAndPurgedNodes;
                
                App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.NodeIdNotPresent, Math.Max(0, nodesNotPresent));
                App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.NodeTrashedOrPurged, trashedAndPurgedNodes);
            }
            catch (Exception ex)
            {
                App.WriteCrashLog(HealthMetrics.Crash.Background, ex);
            }
        }
    }
}
