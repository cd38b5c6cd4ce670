using System;

namespace Amazon.CloudDrive.Helpers {
  /// <summary>
  /// The first minRetriesBeforeBackoff retries wait minBackoff; each later one waits twice the
  /// one before, up to maxBackoff. The delegates run on every call, so setting changes apply.
  /// </summary>
  public class ExponentialBackoffStrategy : IBackoffStrategy {
    private readonly Func<int> _minRetriesBeforeBackoff;
    private readonly Func<TimeSpan> _minBackoff;
    private readonly Func<TimeSpan> _maxBackoff;

    public ExponentialBackoffStrategy(Func<int> minRetriesBeforeBackoff, Func<TimeSpan> minBackoff, Func<TimeSpan> maxBackoff) {
      _minRetriesBeforeBackoff = minRetriesBeforeBackoff ?? throw new ArgumentNullException(nameof(minRetriesBeforeBackoff), "[NullGuard] minRetriesBeforeBackoff is null.");
      _minBackoff = minBackoff ?? throw new ArgumentNullException(nameof(minBackoff), "[NullGuard] minBackoff is null.");
      _maxBackoff = maxBackoff ?? throw new ArgumentNullException(nameof(maxBackoff), "[NullGuard] maxBackoff is null.");
    }

    public TimeSpan GetBackOff(int currentRetryCount) {
      var min = _minBackoff();
      var max = _maxBackoff();
      var exponent = Math.Max(0, currentRetryCount - _minRetriesBeforeBackoff());
      var ticks = min.Ticks * Math.Pow(2, Math.Min(exponent, 62));
      return ticks >= max.Ticks ? max : TimeSpan.FromTicks((long)ticks);
    }
  }
}
