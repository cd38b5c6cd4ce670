/*
 * Base for operations driven by a cloud node: the file hash it reports is the node's MD5, and on
 * conflicts or a unique constraint violation it asks the file scanner to rescan the affected local
 * paths.
 */
using System.Linq;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations;

public abstract class CloudOperation : Operation
{
    protected CloudOperation([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger, [NotNull] IFileScannerService fileScanner)
        : base(filesSyncDatabase, logger)
    {
        FileScanner = fileScanner;
    }

    public IFileScannerService FileScanner { get; }

    public override FileHashType FileHashType => FileHashType.MD5;

    /// <summary>
    /// Null when CloudNode or its content properties are null.
    /// </summary>
    public override string FileHash => CloudNode?.ContentProperties?.MD5;

    public override void RescanConflicts()
    {
        // rescan the children
        var pathsToScan = Conflicts.ToList();
        // Iterates a list copy of Conflicts, skipping any entry that lacks a file record or local
        // path.
        foreach (var child in pathsToScan)
        {
            if (child?.FileRecord?.LocalPath is not null)
            {
                FileScanner.RequestScan(new FileScanRequest(child.FileRecord.LocalPath));
            }
        }
    }

    public override void RescanOnUniqueConstraintViolation()
    {
        // Empty or whitespace-only paths are not sent to the scanner.
        if (!string.IsNullOrWhiteSpace(FileRecord?.LocalPath))
        {
            FileScanner.RequestScan(new FileScanRequest(FileRecord.LocalPath));
        }
    }
}
