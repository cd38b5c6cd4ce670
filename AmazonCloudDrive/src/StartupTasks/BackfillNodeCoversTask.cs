/*
 * Finds nodes in the local database that lack a cover and asks the node service to fetch each one
 * again from the network. All fetches start at once and are awaited together. Each fetch's failure
 * is logged with its node id rather than passed on, so the task finishes after every request has
 * settled.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Serilog;

namespace Amazon.CloudDrive.StartupTasks
{
    public class BackfillNodeCoversTask : StartupTask
    {
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly INodeService _nodeService;
        private readonly ILogger _logger;

        /// <summary>
        /// Each dependency is checked for null before any is stored, so a built task always has all
        /// three.
        /// </summary>
        public BackfillNodeCoversTask(ICloudDriveDatabase cloudDriveDatabase, INodeService nodeService, ILogger logger)
        {
            if (cloudDriveDatabase == null)
            {
                throw new ArgumentNullException("cloudDriveDatabase");
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException("nodeService");
            }

            if(logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            _cloudDriveDatabase = cloudDriveDatabase;
            _nodeService = nodeService;
            _logger = logger;
        }

        /// <summary>
        /// Refetches every node that has no cover from the network, all in parallel.
        /// </summary>
        protected override async Task InternalRun(StartupContext args)
        {
            // The ids come from the local database; any network request happens only in the loop
            // below.
            var nodeIds = _cloudDriveDatabase.GetNodesWithNoCovers();

            // With no ids, the task returns at once and makes no network calls.
            if(!nodeIds.Any())
            {
                return;
            }

            // The continuation logs any fault, which observes the exception so one
            // failing node does not fail the whole task.
            await Task.WhenAll(nodeIds.Select(nodeId => _nodeService.GetNode(nodeId, NodeSource.Network)
                                                                    .ContinueWith(t =>
                                                                    {
                                                                        // A cancelled fetch has a null Exception, so
                                                                        // cancellation is not logged, and the continuation
                                                                        // still completes normally.
                                                                        if (t.Exception != null)
                                                                        {
                                                                            // The node id comes from the lambda's own element,
                                                                            // so each log entry names the node that failed.
                                                                            _logger.Error(
                                                                                t.Exception,
                                                                                $"Failed to query node '{nodeId}' during {nameof(BackfillNodeCoversTask)} startup task.");
                                                                        }
                                                                    },
                                                                    TaskContinuationOptions.None)))
                      .ConfigureAwait(false);
        }
    }
}
