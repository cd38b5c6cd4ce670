/*
 * Completes a TaskCompletionSource without throwing when it is already finished: the Try methods
 * report the failure, and the attempt is logged as a warning with the current stack trace.
 */
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers {
  public static class TaskCompletionSourceExtensions {
    public static void SafeSetException<T>(this TaskCompletionSource<T> tcs, Exception ex) {
      if (tcs == null)
        throw new ArgumentNullException(nameof(tcs), "[NullGuard] tcs is null.");
      if (ex == null)
        throw new ArgumentNullException(nameof(ex), "[NullGuard] ex is null.");

      // TrySetException returns false if the task already completed, faulted or was cancelled,
      // where SetException would throw.
      if (!tcs.TrySetException(ex)) {
        App.Logger.Warning($"Attempted to set Exception {ex} on a Task that is in a finalized state. {Environment.NewLine}" +
                           $"{Environment.StackTrace}");
      }
    }

    public static void SafeSetResult<T>(this TaskCompletionSource<T> tcs, T result) {
      if (tcs == null)
        throw new ArgumentNullException(nameof(tcs), "[NullGuard] tcs is null.");
      // A null result is rejected outright; for value types this check never fires.
      if (result == null)
        throw new ArgumentNullException(nameof(result), "[NullGuard] result is null.");

      if (!tcs.TrySetResult(result)) {
        App.Logger.Warning($"Attempted to set Result {result} on a Task that is in a finalized state or disposed. {Environment.NewLine}" +
                           $"{Environment.StackTrace}");
      }
    }
  }
}
