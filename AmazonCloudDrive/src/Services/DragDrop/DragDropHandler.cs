/*
 * Sends dropped paths to the enumeration service as a one-time backup upload, targeting either a
 * given cloud node id or a default Pictures/Desktop destination that the path mapper gets or
 * creates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Schedules;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.DragDrop
{
    public class DragDropHandler : IDragDropHandler
    {
        /// <summary>
        /// Path segments handed to the mapper when no destination id is given.
        /// </summary>
        private static readonly string[] DefaultDragDropDestination = {"Pictures", "Desktop"};
        private readonly IBackupPathMapper _pathMapper;
        private readonly IEnumerationService _enumerationService;

        public DragDropHandler(IBackupPathMapper pathMapper, 
            IEnumerationService enumerationService)
        {
            _pathMapper = pathMapper;
            _enumerationService = enumerationService;
        }

        public async Task Dispatch(IEnumerable<string> paths, 
            [CanBeNull] string destinationNodeId = null)
        {
            // Both null and empty ids count as missing, so an empty string also falls back to the
            // default destination.
            if (string.IsNullOrEmpty(destinationNodeId))
            {
                var destinationNode = await _pathMapper.GetOrCreateBackupDestination(DefaultDragDropDestination)
                    .ConfigureAwait(false);
                destinationNodeId = destinationNode.NodeId;
            }
            
            _enumerationService.EnumerateOneTimeBackupUploadPaths(paths, destinationNodeId);
        }
    }
}
