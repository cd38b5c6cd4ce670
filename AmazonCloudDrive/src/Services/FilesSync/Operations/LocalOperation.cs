using System.Linq;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations;

/// <summary>
/// Base of the operations that change the local side to match the cloud: after a conflict or a
/// unique constraint violation the nodes involved are scanned again from the cloud.
/// </summary>
public abstract class LocalOperation : Operation
{
    protected LocalOperation([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger, [NotNull] ICloudDriveScannerService cloudScanner)
        : base(filesSyncDatabase, logger)
    {
        CloudScanner = cloudScanner;
    }

    public ICloudDriveScannerService CloudScanner { get; }

    public override void RescanConflicts()
    {
        foreach (var child in Conflicts.ToList())
        {
            if (child?.CloudNode?.NodeId is not null)
            {
                CloudScanner.ScanNode(child.CloudNode.NodeId);
            }
        }
    }

    public override void RescanOnUniqueConstraintViolation()
    {
        if (!string.IsNullOrWhiteSpace(CloudNode?.NodeId))
        {
            CloudScanner.ScanNode(CloudNode.NodeId);
        }
    }
}
