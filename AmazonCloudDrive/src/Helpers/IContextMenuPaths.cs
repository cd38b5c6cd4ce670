/*
 * Declares adding a path and an observable stream of paths to back up.
 */
using System;

namespace Amazon.CloudDrive.Helpers
{
    public interface IContextMenuPaths
    {
        IObservable<string> PathsToBackup { get; }
        void AddPath(string path);
    }
}
