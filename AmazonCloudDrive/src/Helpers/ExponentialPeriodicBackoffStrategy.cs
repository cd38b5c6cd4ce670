using System;

namespace Amazon.CloudDrive.Helpers {
  /// <summary>
  /// Retries in rounds: the attempts of one round (MaxAttemptsPerRetry) are LinearBackOffInSeconds
  /// apart, and the rounds are FirstRetryPeriod, then twice as long each time, apart, for at most
  /// MaxRetries rounds (the last period then repeats).
  /// </summary>
  public class ExponentialPeriodicBackoffStrategy : IBackoffStrategy {
    public const int MaxRetries = 6;

    public static readonly TimeSpan FirstRetryPeriod = TimeSpan.FromMinutes(5);

    private readonly IAppSettings _appSettings;

    public ExponentialPeriodicBackoffStrategy(IAppSettings appSettings) {
      _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");
    }

    public int MaxAttemptsPerRetry => Math.Max(1, _appSettings.MaxAttemptsPerRetry);

    /// <summary>
    /// The round an attempt count falls in, from 0 to MaxRetries.
    /// </summary>
    public int CountToRetry(int count) {
      return Math.Min(Math.Max(0, count) / MaxAttemptsPerRetry, MaxRetries);
    }

    public TimeSpan GetBackOff(int currentRetryCount) {
      // The last attempt of a round waits for the next round; the others wait the linear delay.
      if ((currentRetryCount + 1) % MaxAttemptsPerRetry != 0) {
        return TimeSpan.FromSeconds(_appSettings.LinearBackOffInSeconds);
      }

      return GetRetryPeriod(CountToRetry(currentRetryCount));
    }

    public DateTimeOffset CalculateNextRetry(int count, DateTimeOffset now) {
      return now + GetBackOff(count);
    }

    /// <summary>
    /// A manual retry overlaps the automatic one when it comes within the overlap window
    /// (ManualRetryOverlapWindowPercentage of the round's period) before the next retry.
    /// </summary>
    public bool IsManualRetryOverlapping(DateTimeOffset changed, DateTimeOffset? nextRetry, int retries) {
      if (!nextRetry.HasValue) {
        return false;
      }

      var window = TimeSpan.FromTicks((long)(GetRetryPeriod(CountToRetry(retries)).Ticks * _appSettings.ManualRetryOverlapWindowPercentage));
      return nextRetry.Value - changed <= window;
    }

    private static TimeSpan GetRetryPeriod(int retry) {
      return TimeSpan.FromTicks(FirstRetryPeriod.Ticks << Math.Min(retry, MaxRetries - 1));
    }
  }
}
