/*
 * Collects paths handed in through AddPath and exposes them as an observable stream.
 */
using System;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.Helpers {
  public class ContextMenuPaths : IContextMenuPaths {
    private ReplaySubject<string> _addPathsToBackup;
    public IObservable<string> PathsToBackup => _addPathsToBackup;

    public ContextMenuPaths() {
      // A ReplaySubject without a buffer size keeps every path, so a late subscriber still
      // receives all earlier ones.
      _addPathsToBackup = new ReplaySubject<string>(); 
    }

    public void AddPath(string path) {
      if (path == null)
        throw new ArgumentNullException(nameof(path), "[NullGuard] path is null.");

      _addPathsToBackup.OnNext(path);
    }
  }
}
