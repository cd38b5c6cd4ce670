/*
 * Wraps a temporary file so that disposing the wrapper removes the file through the injected file
 * system, letting callers scope the file's lifetime with a using block.
 */
using System;
using System.IO;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Helpers {
  public class DisposableTemporaryFile : IDisposable {
    private readonly IFileSystem _fileSystem;
    public FileInfo FileInfo { get; }

    public DisposableTemporaryFile(FileInfo fileInfo, IFileSystem fileSystem) {
      if (fileInfo == null)
        throw new ArgumentNullException(nameof(fileInfo), "[NullGuard] fileInfo is null.");
      if (fileSystem == null)
        throw new ArgumentNullException(nameof(fileSystem), "[NullGuard] fileSystem is null.");

      _fileSystem = fileSystem;
      FileInfo = fileInfo;
    }

    public void Dispose() {
      // Deletion goes by full path through TryDelete, and disposing twice calls it again.
      _fileSystem.TryDelete(FileInfo.FullName);
    }
  }
}
