/*
 * Contract for a disposable watcher that reports changes under one path, and error messages as
 * text, as two observable streams.
 */
using System;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public interface IObservableFileSystemWatcher : IDisposable
    {
        IObservable<FileSystemEvent> Changed { get; }
        IObservable<string> Errored { get; }
        string Path { get; }
    }
}
