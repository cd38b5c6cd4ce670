using System;
using System.IO;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.ManualDownload
{
    /// <summary>
    /// Maps a cloud node to the local path it is downloaded to: its local name inside the folder
    /// its parent is downloaded to. The cloud's root has no name: it maps to that folder itself,
    /// so a restore of the root puts the root's children straight in the download folder.
    /// </summary>
    public class DownloadDestinationMapper
    {
        private readonly ILogger _logger;

        public DownloadDestinationMapper([NotNull] ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public string GetLocalPathForNode([NotNull] string parentPath, [NotNull] Node node)
        {
            var localPath = node.IsRoot || string.IsNullOrEmpty(node.Name)
                ? parentPath
                : Path.Combine(parentPath, PathEx.GetLocalName(node.Name));
            _logger.Verbose("Node {nodeId} maps to {path}", node.NodeId, localPath);
            return localPath;
        }
    }
}
