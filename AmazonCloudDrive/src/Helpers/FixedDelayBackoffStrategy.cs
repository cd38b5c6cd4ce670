/*
 * Back-off policy that gives the same kind of delay for every retry, as supplied by a delegate.
 */
using System;

namespace Amazon.CloudDrive.Helpers {
  public class FixedDelayBackoffStrategy : IBackoffStrategy {
    private readonly Func<TimeSpan> _fixedBackoff;

    public FixedDelayBackoffStrategy(Func<TimeSpan> fixedBackoff) {
      if (fixedBackoff == null)
        throw new ArgumentNullException(nameof(fixedBackoff), "[NullGuard] fixedBackoff is null.");

      _fixedBackoff = fixedBackoff;
    }

    public TimeSpan GetBackOff(int currentRetryCount) {
      // The retry count is ignored, but the delegate runs on each call, so its value can change
      // over time.
      return _fixedBackoff();
    }
  }
}
