/*
 * Downloads a single cloud drive record to local disk. Folders are created in place with their
 * timestamps. Files are fetched through the parallel download manager into a temporary file,
 * timestamped and then moved to their final path. Execute dispatches on the record's node kind.
 * DownloadFile first checks for an identical or conflicting file already on disk; for a live photo
 * it also downloads the paired video asset, and it moves both files only after both downloads
 * succeed. TryMoveTempFileCore owns the final move, turning file-exists failures into a
 * FileConflictException or, when the remote experiment flag is on, into a new path from the
 * conflict resolver.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.Weblab;
using Serilog;

namespace Amazon.CloudDrive.Services.ManualDownload
{
    [ExcludeFromCodeCoverage]
    public class ManualDownloadCommand
    {
        /// <summary>
        /// Shared by all instances and used only to pick the random delay before a file download.
        /// </summary>
        private static readonly Random R = new Random();

        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly INodeService _nodeService;
        private readonly ParallelDownloadManager _downloadManager;
        private readonly IRemoteExperimentHelper _remoteExperimentHelper;
        private readonly IDownloadFilesConflictResolver _conflictResolver;

        /// <summary>
        /// Read once in the constructor from the remote experiment treatment. In
        /// TryMoveTempFileCore it decides whether a file-exists failure at move time goes to the
        /// conflict resolver or becomes a FileConflictException.
        /// </summary>
        private bool EnablePostDownloadFileConflictCheck;

        /// <summary>
        /// HResult values that IsFileExistsException matches to recognise a move that failed
        /// because the target already exists.
        /// </summary>
        private const int FILE_EXISTS_HRESULT_CODE = unchecked((int)0x80070050);
        private const int FIL_ALREADY_EXISTS_HRESULT_CODE = unchecked((int)0x800700B7);

        public ManualDownloadCommand([NotNull] IAppSettings appSettings, [NotNull] ILogger logger,
            [NotNull] IFileSystem fileSystem, [NotNull] INodeService nodeService, [NotNull] ParallelDownloadManager downloadManager,
            [NotNull] IDownloadFilesConflictResolver conflictResolver, [NotNull] IRemoteExperimentHelper remoteExperimentHelper)
        {
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
            if (downloadManager == null) throw new ArgumentNullException(nameof(downloadManager));
            if (conflictResolver == null) throw new ArgumentNullException(nameof(conflictResolver));
            if (remoteExperimentHelper == null) throw new ArgumentNullException(nameof(remoteExperimentHelper));

            _appSettings = appSettings;
            _logger = logger;
            _fileSystem = fileSystem;
            _nodeService = nodeService;
            _downloadManager = downloadManager;
            _remoteExperimentHelper = remoteExperimentHelper;
            _conflictResolver = conflictResolver;

            // True only when the treatment string is exactly "T1"; any other treatment leaves the
            // post-download check off for the lifetime of this instance.
            EnablePostDownloadFileConflictCheck = _remoteExperimentHelper.GetTreatment(_appSettings.EnablePostDownloadFileConflictCheck) == "T1";
        }

        /// <summary>
        /// Dispatches on NodeKind. Folders and visual collections are created synchronously and
        /// files are downloaded asynchronously. Any other kind returns Errored rather than
        /// throwing. Cancellation is checked once before dispatch.
        /// </summary>
        public async Task<TransferStatus> Execute([NotNull] DownloadRecord record, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            cancellationToken.ThrowIfCancellationRequested();

            switch (record.NodeKind)
            {
                case "FOLDER":
                case "VISUAL_COLLECTION":
                    return DownloadFolder(record);
                case "FILE":
                    return await DownloadFile(record, cancellationToken).ConfigureAwait(false);
                default:
                    return TransferStatus.Errored;
            }
        }

        /// <summary>
        /// Creates the local directory for a folder record. A directory that already exists returns
        /// Ignored without its timestamps being touched.
        /// </summary>
        private TransferStatus DownloadFolder([NotNull] DownloadRecord record)
        {
            if (record.NodeKind != "FOLDER" && record.NodeKind != "VISUAL_COLLECTION")
            {
                throw new ArgumentException($"{nameof(record)} should be equal to FOLDER|VISUAL_COLLECTION but was {record.NodeKind}");
            }

            var dir = new DirectoryInfo(record.Path);

            if (dir.Exists)
            {
                return TransferStatus.Ignored;
            }
            try
            {
                dir.Create();
            }
            catch (DirectoryNotFoundException) when (dir.FullName.Length >= 260)
            {
                throw new PathTooLongException();
            }

            // Timestamps are best effort. Each of the three writes is tried separately and a
            // failure is only logged, so the folder still counts as created.
            try
            {
                dir.CreationTimeUtc = record.CreatedDate.UtcDateTime;
            }
            catch (Exception e)
            {
                _logger.Information(e, "failed to write creation time ({time}) to {path}", record.CreatedDate, record.Path);
            }
            try
            {
                dir.LastWriteTimeUtc = record.ModifiedDate.UtcDateTime;
            }
            catch (Exception e)
            {
                _logger.Information(e, "failed to write modified time ({time}) to {path}", record.ModifiedDate, record.Path);
            }
            try
            {
                dir.LastAccessTimeUtc = DateTime.UtcNow;
            }
            catch (Exception e)
            {
                _logger.Information(e, "failed to write last access time ({time}) to {path}", DateTime.UtcNow, record.Path);
            }
            // DirectoryInfo caches its state from the first Exists check, so Refresh is needed
            // before checking again that the directory is really there.
            dir.Refresh();

            // Do not assume folder was successfully created and reflects in filesystem.
            if (!dir.Exists)
            {
                return TransferStatus.Retrying;
            }
            return TransferStatus.Completed;
        }

        /// <summary>
        /// True only when the file exists, its length equals record.Size and its MD5 matches
        /// record.Md5 ignoring case. The length check runs first, so a file of the wrong size is
        /// never hashed. The stream lets other handles read, write or delete while hashing.
        /// </summary>
        private bool DoesExactFileAlreadyExistOnDisk([NotNull] FileInfo fileInfo, [NotNull] DownloadRecord record, CancellationToken cancellationToken)
        {
            if (!fileInfo.Exists) return false;
            if (fileInfo.Length != record.Size) return false;

            using (var fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                var md5Watch = Stopwatch.StartNew();
                var fileMd5 = fileStream.ToHashString(cancellationToken);
                md5Watch.Stop();
                _logger.Information("MD5 completed in {Elapsed:F0}s for {Path} - {MD5}", md5Watch.Elapsed.TotalSeconds, fileInfo.FullName, fileMd5);
                return string.Equals(fileMd5, record.Md5, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Downloads a file record in a fixed order. An identical file on disk ends as Ignored and
        /// a different existing file is a conflict. Then the parent directory is created, the
        /// optional delay runs and node metadata is loaded, and only then does the download start.
        /// </summary>
        private async Task<TransferStatus> DownloadFile([NotNull] DownloadRecord record, CancellationToken cancellationToken = default(CancellationToken))
        {
            Require.AreEqual(record.NodeKind, "FILE", nameof(record));

            cancellationToken.ThrowIfCancellationRequested();

            var fileNodeFileInfo = new FileInfo(record.Path);

            if (DoesExactFileAlreadyExistOnDisk(fileNodeFileInfo, record, cancellationToken))
            {
                return TransferStatus.Ignored;
            }

            if (fileNodeFileInfo.Exists)
            {
                // File exists and is not known about in database. Do not overwrite.
                throw new FileConflictException();
            }

            // A missing parent directory is created first, with the same long-path handling as in
            // DownloadFolder.
            if (fileNodeFileInfo.Directory != null && !fileNodeFileInfo.Directory.Exists)
            {
                try
                {
                    fileNodeFileInfo.Directory.Create();
                }
                catch (DirectoryNotFoundException) when (fileNodeFileInfo.FullName.Length >= 260)
                {
                    throw new PathTooLongException();
                }
            }

            if (_appSettings.DownloadDelayInSeconds > 0)
            {
                // Random.Next excludes its upper bound, so a setting of 5 waits a whole number of
                // seconds from 5 to 9. Cancellation ends the wait early.
                await Task.Delay(TimeSpan.FromSeconds(R.Next(_appSettings.DownloadDelayInSeconds, _appSettings.DownloadDelayInSeconds * 2)), cancellationToken).ConfigureAwait(false);
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Uses the database copy of the node when it is present and goes to the network only
            // otherwise.
            var fileNode = await _nodeService.GetNode(record.NodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);

            // If file node does not have child asset perform a network call to ensure most up to date metadata 
            if (fileNode.ChildAssetTypeInfo == null && IsLivePhotoCandidate(fileNode))
            {
                fileNode = await _nodeService.GetNode(record.NodeId, NodeSource.Network).ConfigureAwait(false);
            }

            // Only a LIVE_VIDEO child asset type makes this a live photo; a null list counts as
            // not one.
            var isLivePhoto = fileNode.ChildAssetTypeInfo?.Any(childInfo => childInfo.AssetType == Constants.NodeAssetType.LIVE_VIDEO) ?? false;

            if (isLivePhoto) // Node is a live photo, get the live photo video child and download both nodes
            {
                var assetChildren = await _nodeService.GetChildren(record.NodeId, Constants.NodeKind.ASSET, Constants.NodeStatus.AVAILABLE, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
                // The video child is looked up among the available asset children. If none has
                // asset type LIVE_VIDEO, although the metadata said one exists, the pair cannot be
                // built and AssetNodeMissingException is thrown.
                var assetIfLivePhoto = assetChildren.FirstOrDefault(c => c.AssetProperties.AssetType == Constants.NodeAssetType.LIVE_VIDEO);
                
                if (assetIfLivePhoto == null)
                {
                    throw new AssetNodeMissingException($"Missing expected child 'LIVE_VIDEO' asset node for node '{fileNode.NodeId}'");
                }

                // The video is saved beside the main file, named from the asset's local name plus
                // its own extension.
                var filename = $"{assetIfLivePhoto.GetLocalName()}.{assetIfLivePhoto.ContentProperties.Extension}";
                var assetPath = Path.Combine(fileNodeFileInfo.DirectoryName, filename);
                var assetDestinationFileInfo = new FileInfo(assetPath);

                // Each part is downloaded into its own temporary file before either is moved. If
                // either download fails, the method returns Retrying and no file has been moved to
                // the destination.
                using (var assetWorkingFile = GetTemporaryFile())
                {
                    var assetResult = await DownloadFileCore(assetIfLivePhoto, assetWorkingFile.FileInfo, assetDestinationFileInfo, cancellationToken)
                        .ConfigureAwait(false);

                    if (!assetResult.Success)
                    {
                        return TransferStatus.Retrying;
                    }

                    using (var fileWorkingFile = GetTemporaryFile())
                    {
                        var downloadResult = await DownloadFileCore(fileNode, fileWorkingFile.FileInfo, fileNodeFileInfo, cancellationToken)
                            .ConfigureAwait(false);

                        if (!downloadResult.Success)
                        {
                            return TransferStatus.Retrying;
                        }

                        // Ensures that if a failure occurs, we move the entire live asset pair into place since move operations may occur at different points in time leading to inconsistency
                        if (TryMoveTempFileCore(assetResult, record, cancellationToken))
                        {
                            try
                            {
                                // The video has already been moved at this point. If the main file
                                // then hits a conflict, the moved video is deleted before
                                // rethrowing so that no half pair stays on disk. A false result
                                // from either move returns Retrying.
                                return TryMoveTempFileCore(downloadResult, record, cancellationToken)
                                    ? TransferStatus.Completed
                                    : TransferStatus.Retrying;
                            }
                            catch(FileConflictException)
                            {
                                CleanUp(assetResult.DestinationInfo);
                                throw;
                            }
                        }

                        return TransferStatus.Retrying;
                    }
                }
            }

            // Plain files and non-live photos use one temporary file. Retrying covers both a
            // failed download and a move whose destination did not appear.
            using (var workingFile = GetTemporaryFile())
            {
                var result = await DownloadFileCore(fileNode, workingFile.FileInfo, fileNodeFileInfo, cancellationToken).ConfigureAwait(false);
                if (result.Success && TryMoveTempFileCore(result, record, cancellationToken))
                {
                    return TransferStatus.Completed;
                }
            }

            return TransferStatus.Retrying;
        }

        /// <summary>
        /// Each call gets a fresh temporary path from PathEx and wraps it, together with the file
        /// system, in a DisposableTemporaryFile. Callers keep it in a using block around the
        /// download and the move.
        /// </summary>
        private DisposableTemporaryFile GetTemporaryFile()
        {
            var destinationFileInfo = new FileInfo(PathEx.GetTempFilePath());
            return new DisposableTemporaryFile(destinationFileInfo, _fileSystem);
        }

        /// <summary>
        /// Hands the node to the download manager with a working file and the final destination. A
        /// null download, or one whose produced file is missing, becomes DownloadResult.Failure.
        /// Otherwise the result pairs that produced file with the destination for
        /// TryMoveTempFileCore.
        /// </summary>
        private async Task<DownloadResult> DownloadFileCore([NotNull] Node node, [NotNull] FileInfo workingFile, [NotNull] FileInfo destinationFileInfo, CancellationToken cancellationToken)
        {
            var download = await _downloadManager.Download(node, workingFile, destinationFileInfo, cancellationToken).ConfigureAwait(false);

            if (download == null || !download.DestinationFile.Exists)
            {
                return DownloadResult.Failure;
            }

            // Checked after the download so that a cancelled run does not go on to move the file.
            cancellationToken.ThrowIfCancellationRequested();

            return new DownloadResult(download.DestinationFile, destinationFileInfo);
        }

        /// <summary>
        /// Moves the downloaded temporary file into place and returns whether the final file exists
        /// afterwards. A destination that already exists before the move is a conflict: the
        /// temporary file is deleted and FileConflictException is thrown.
        /// </summary>
        private bool TryMoveTempFileCore([NotNull] DownloadResult result, [NotNull] DownloadRecord record, CancellationToken cancellationToken)
        {
            if (result.DestinationInfo.Exists)
            {
                CleanUp(result.TemporaryInfo);
                throw new FileConflictException();
            }

            // Timestamps are written to the temporary file before the move so that the moved file
            // carries the record's created and modified times.
            TimeStampFileInfo(result.TemporaryInfo, record);

            var destinationFilePath = result.DestinationInfo.FullName;

            try
            {
                _fileSystem.Move(result.TemporaryInfo.FullName, destinationFilePath);
            }
            catch (DirectoryNotFoundException) when (destinationFilePath.Length >= 260)
            {
                throw new PathTooLongException();
            }
            catch (Exception ex) when (IsFileExistsException(ex)) 
            {
                App.Logger.Warning(ex.Message);

                // Check if we should resolve this conflict post-download
                if (EnablePostDownloadFileConflictCheck)
                {
                    // For the record's own file, the expected hash is already known from
                    // record.Md5. For the live photo video, whose path differs, the temporary file
                    // is hashed instead.
                    var isRecordFile = string.Equals(destinationFilePath, new FileInfo(record.Path).FullName, StringComparison.Ordinal);
                    string contentMd5;
                    if (isRecordFile)
                    {
                        contentMd5 = record.Md5;
                    }
                    else
                    {
                        using (var tempStream = result.TemporaryInfo.OpenRead())
                        {
                            contentMd5 = tempStream.ToHashString(cancellationToken);
                        }
                    }
                    var newFile = _conflictResolver.ResolveConflictAtMoveTime(destinationFilePath, contentMd5, cancellationToken);
                    // A null or empty path from the resolver means no new location is used. The
                    // temporary file is deleted and the move counts as successful without the
                    // destination being checked.
                    if (string.IsNullOrEmpty(newFile))
                    {
                        CleanUp(result.TemporaryInfo);
                        return true;
                    }

                    try
                    {
                        _fileSystem.Move(result.TemporaryInfo.FullName, newFile);
                        // For the record's own file, the record now points at the resolved path,
                        // so callers see where the file actually landed.
                        if (isRecordFile)
                        {
                            record.Path = newFile;
                        }
                        // The final existence check below then looks at the resolved path instead
                        // of the original one.
                        destinationFilePath = newFile;
                    }
                    catch (Exception ex2)
                    {
                        _logger.Error(ex2, "Failed to move file to resolved path {path}", newFile);
                        throw;
                    }
                }
                else
                {
                    // With the flag off, a file-exists failure is handled the same way as the
                    // conflict found before the move.
                    CleanUp(result.TemporaryInfo);
                    throw new FileConflictException();
                }
            }

            // Refresh reloads the file state before Exists is read. The temporary file is cleaned
            // up either way, whether or not the move left it behind.
            var destinationFile = new FileInfo(destinationFilePath);
            destinationFile.Refresh();
            CleanUp(result.TemporaryInfo);
            return destinationFile.Exists;
        }

        /// <summary>
        /// Recognises a target-exists failure from an IOException carrying either HResult constant,
        /// or from an AmazonNSErrorException with code 516. Any other exception returns false.
        /// </summary>
        private static bool IsFileExistsException(Exception e)
        {
            if (e is IOException ioEx)
            {
                return ioEx.HResult == FILE_EXISTS_HRESULT_CODE || ioEx.HResult == FIL_ALREADY_EXISTS_HRESULT_CODE;
            }

            if (e is AmazonNSErrorException nsError)
            {
                return nsError.Code == 516;
            }

            return false;
        }

        /// <summary>
        /// Deletes each given file through TryDelete. Used on temporary files, and on an already
        /// moved video when its pair fails.
        /// </summary>
        private void CleanUp(params FileInfo[] fileInfos)
        {
            foreach (var fileInfo in fileInfos)
            {
                _fileSystem.TryDelete(fileInfo.FullName);
            }
        }

        /// <summary>
        /// Only HEIC and JPEG content types are checked for a live video child; other files skip
        /// the extra network lookup.
        /// </summary>
        private static bool IsLivePhotoCandidate([NotNull] Node node)
            => node.ContentProperties.ContentType == "image/heic" || node.ContentProperties.ContentType == "image/jpeg";

        /// <summary>
        /// Applies the same best-effort timestamp writes as DownloadFolder to a file. Each failure
        /// is logged and the remaining writes still run.
        /// </summary>
        private void TimeStampFileInfo(FileInfo fileInfo, DownloadRecord record)
        {
            try
            {
                fileInfo.CreationTimeUtc = record.CreatedDate.UtcDateTime;
            }
            catch (Exception ex)
            {
                _logger.Information(ex, $"failed to write creation time ({record.CreatedDate}) to {fileInfo.FullName}");
            }

            try
            {
                fileInfo.LastWriteTimeUtc = record.ModifiedDate.UtcDateTime;
            }
            catch (Exception ex)
            {
                _logger.Information(ex, $"failed to write modified time ({record.ModifiedDate}) to {fileInfo.FullName}");
            }

            try
            {
                fileInfo.LastAccessTimeUtc = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                _logger.Information(ex, $"failed to write last access time ({DateTime.UtcNow}) to {fileInfo.FullName}");
            }
        }
    }
}
