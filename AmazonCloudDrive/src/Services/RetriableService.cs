/*
 * Runs calls that return TResponse values and retries them, keeping one back-off delay shared by
 * all calls on an instance. Failures, or responses that subclasses flag through
 * ResponseShouldBeBackedOff, lengthen the delay through an exponential strategy, and successes
 * shorten it again. Each attempt first waits out the current delay and asks the subclass for a
 * network-error response that ends the call at once. An app-status subscription keeps
 * IsServiceAvailable current, and while it is false the delay is held at its maximum. Dispose ends
 * that subscription.
 */
using System;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using NullGuard;
using Serilog;
using Splat;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Services {

	public abstract class RetriableService<TResponse> : IDisposable {

		#region Private Fields

		private readonly IAppSettings _appSettings;
		/// <summary>
		/// Guards _backoffRetryCount, BackOffTime and the two timestamps while back-off and advance
		/// run on several threads.
		/// </summary>
		private readonly object _backOffTimeLock = new object();
		private int _backoffRetryCount;
		private readonly ILogger _logger;
		private readonly Func<int> _maxRetries;
		private readonly Func<int> _maxBackOffInSeconds;
		private readonly IBackoffStrategy _strategy;
		private readonly IDisposable _subscriptions;
		private TimeSpan _backoffTime;
		/// <summary>
		/// A single static instance used for jitter by every service instance.
		/// </summary>
		private static readonly Random _r = new Random();

		#endregion Private Fields

		#region Protected Constructors

		protected RetriableService(ILogger logger, IAppStatus appStatus,
			IAppSettings appSettings, Func<int> maxRetries, Func<double> backOffFactor,
			Func<int> maxBackOffInSeconds) {
			_logger = logger;
			_appSettings = appSettings;
			_maxRetries = maxRetries;
			_maxBackOffInSeconds = maxBackOffInSeconds;
			_backoffRetryCount = 0;
			// The ceiling is read through the delegate on each call, so a changed setting applies
			// without building a new service.
			_strategy = new ExponentialBackoffStrategy(() => 0, () => TimeSpan.FromSeconds(1),
				() => TimeSpan.FromSeconds(maxBackOffInSeconds()));
			IsServiceAvailable = appStatus.IsServiceAvailable;
			_subscriptions = appStatus.Changed.Subscribe(OnStatusChanged);
			BackOffTime = TimeSpan.Zero;
		}

		private void OnStatusChanged([AllowNull] IAppStatus appStatus) {
			IsServiceAvailable = appStatus.IsServiceAvailable;
		}

		#endregion Protected Constructors

		#region Public Properties

		private int MaxLinearRetries => _appSettings.MaxLinearRetries;

		private int LinearBackOffInSeconds => _appSettings.LinearBackOffInSeconds;

		public bool IsServiceAvailable { get; private set; }

		/// <summary>
		/// Reading the property while the service is unavailable also stores the maximum, e.g. 60 s
		/// when maxBackOffInSeconds returns 60, so the delay stays there until it is advanced.
		/// </summary>
		public TimeSpan BackOffTime {
			get {
				if (!IsServiceAvailable) {
					_backoffTime = TimeSpan.FromSeconds(_maxBackOffInSeconds());
				}

				return _backoffTime;
			}
			set => _backoffTime = value;
		}

		public DateTimeOffset LastBackOffReceived { get; private set; }
		public DateTimeOffset LastAdvanceReceived { get; private set; }

		#endregion Public Properties

		#region Public Methods

		public void BackOffRetryTimer(Exception exc) {
			if (exc == null) {
				throw new ArgumentNullException(nameof(exc));
			}

			lock (_backOffTimeLock) {
				var now = DateTimeOffset.Now;
				// Reports arriving less than a second after the last counted one are dropped, so a
				// burst of parallel failures raises the count only once.
				if (now - LastBackOffReceived < TimeSpan.FromSeconds(1)) {
					return;
				}

				LastBackOffReceived = now;
				_backoffRetryCount = Math.Max(_backoffRetryCount + 1, 0);
				BackOffTime = _strategy.GetBackOff(_backoffRetryCount);
				_logger.Warning(exc,
					$"Backing off retry timer to {BackOffTime}, retryCount= {_backoffRetryCount}, Error= '{exc.Message}'");
			}
		}

		public void AdvanceRetryTimer() {
			lock (_backOffTimeLock) {
				// Nothing to shorten when no back-off is in force.
				if (BackOffTime == TimeSpan.Zero) {
					return;
				}

				var now = DateTimeOffset.Now;
				if (now - LastAdvanceReceived < TimeSpan.FromSeconds(1)) {
					return;
				}

				LastAdvanceReceived = now;
				// The count never drops below zero, so repeated successes settle at the strategy's
				// value for zero.
				_backoffRetryCount = Math.Max(_backoffRetryCount - 1, 0);
				BackOffTime = _strategy.GetBackOff(_backoffRetryCount);
				_logger.Warning($"Advancing retry timer to {BackOffTime}");
			}
		}

		protected TimeSpan GetJitteredBackoffTime() {
			var backOffTime = BackOffTime;
			// The upper bound of Next is exclusive and fractions are truncated, e.g. a 4 s
			// back-off gives 4 to 7 s and 1.5 s always gives 1 s.
			var sleepTimeInSeconds = _r.Next((int)backOffTime.TotalSeconds, (int)backOffTime.TotalSeconds * 2);
			return TimeSpan.FromSeconds(sleepTimeInSeconds);
		}

		public Task BackOffIfNeeded(CancellationToken cancellationToken) {
			if (BackOffTime == TimeSpan.Zero) {
				return Task.FromResult(0);
			}

			var backOffTime = GetJitteredBackoffTime();
			// Logs the delay before jitter, not the time actually waited.
			_logger.Warning($"Waiting for {BackOffTime}");
			return Task.Delay(backOffTime, cancellationToken);
		}

		[return: AllowNull]
		public abstract T GetMaxRetriesExceededResponse<T>(int retries) where T : TResponse, new();

		[return: AllowNull]
		public abstract Task<T> GetNetworkErrorIfOneOccurs<T>() where T : TResponse, new();

		public virtual bool ExceptionShouldBeBackedOff(Exception e) {
			if (e == null) {
				throw new ArgumentNullException(nameof(e));
			}

			// Unrecognised exceptions are judged by their inner exception, walking the chain until
			// a known type or the end.
			switch (e) {
				case null:
					return false;
				case OperationCanceledException oce:
					return false;
				case SocketException se:
					return SocketExceptionShouldBeBackedOff(se);
				case System.Net.WebException we:
					return WebExceptionShouldBeBackedOff(we);
				default:
					return e.InnerException != null && ExceptionShouldBeBackedOff(e.InnerException);
			}
		}

		public virtual bool SocketExceptionShouldBeBackedOff(SocketException e) {
			if (e == null) {
				throw new ArgumentNullException(nameof(e));
			}

			return true;
		}

		public virtual bool WebExceptionShouldBeBackedOff(System.Net.WebException e) {
			if (e == null) {
				throw new ArgumentNullException(nameof(e));
			}

			switch (e.Status) {
				case System.Net.WebExceptionStatus.ConnectionClosed:
				case System.Net.WebExceptionStatus.ConnectFailure:
				case System.Net.WebExceptionStatus.KeepAliveFailure:
				case System.Net.WebExceptionStatus.NameResolutionFailure:
				case System.Net.WebExceptionStatus.PipelineFailure:
				case System.Net.WebExceptionStatus.ProxyNameResolutionFailure:
				case System.Net.WebExceptionStatus.ReceiveFailure:
				case System.Net.WebExceptionStatus.SecureChannelFailure:
				case System.Net.WebExceptionStatus.SendFailure:
				case System.Net.WebExceptionStatus.TrustFailure:
					return true;
			}

			return false;
		}

		public async Task<T> Retriable<T>(Func<Task<T>> func, CancellationToken cancellationToken = default(CancellationToken))
			where T : TResponse, new() {
			var maxRetries = _maxRetries();
			for (var retries = 0; retries < maxRetries; retries++) {
				try {
					// Each attempt waits out the shared delay before running, so other calls'
					// failures also slow this one.
					await BackOffIfNeeded(cancellationToken).ConfigureAwait(false);
					var networkError = await GetNetworkErrorIfOneOccurs<T>().ConfigureAwait(false);
					if (networkError != null) {
						return networkError;
					}

					var response = await func().ConfigureAwait(false);
					// A flagged response counts as a failed attempt: it lengthens the delay and
					// moves on to the next attempt instead of being returned.
					if (ResponseShouldBeBackedOff(response)) {
						var exc = ConvertResponseToException(response);
						BackOffRetryTimer(exc);
						continue;
					}

					AdvanceRetryTimer();
					return response;
				} catch (Exception e) when (ExceptionShouldBeBackedOff(e)) {
					BackOffRetryTimer(e);
				}
			}

			return GetMaxRetriesExceededResponse<T>(maxRetries);
		}

		public async Task<T> LinearRetriable<T>(Func<Task<T>> func,
			CancellationToken cancellationToken = default(CancellationToken))
			where T : TResponse, new() {
			for (var retries = 0; retries < MaxLinearRetries; retries++) {
				try {
					// The random wait grows with the attempt number, e.g. with 5 s it is 0 on the
					// first attempt and 0 to 9 s on the third; this path leaves the shared timer
					// alone.
					var delayInSeconds = _r.Next(0, LinearBackOffInSeconds * retries);
					await Task.Delay(TimeSpan.FromSeconds(delayInSeconds), cancellationToken).ConfigureAwait(false);
					var networkError = await GetNetworkErrorIfOneOccurs<T>().ConfigureAwait(false);
					if (networkError != null) {
						return networkError;
					}

					var response = await func().ConfigureAwait(false);
					if (!ResponseShouldBeBackedOff(response)) {
						return response;
					}
				} catch (Exception e) when (ExceptionShouldBeBackedOff(e)) {
				}
			}

			return GetMaxRetriesExceededResponse<T>(MaxLinearRetries);
		}

		public IObservable<T> Retriable<T>(Func<IObservable<T>> func) where T : TResponse, new() {
			if (func == null) {
				throw new ArgumentNullException(nameof(func));
			}

			// Deferring makes every subscription, including each resubscription for a retry, check
			// for a network error and call func again.
			IObservable<T> observable = Observable.DeferAsync(async token => {
					var response = await GetNetworkErrorIfOneOccurs<T>();
					return response != null ? Observable.Return(response) : func();
				})
				.Select(response => {
					if (ResponseShouldBeBackedOff(response)) {
						var exc = ConvertResponseToException(response);
						// Throwing turns a flagged response into an error, so the retry policy
						// below handles it like any other failure.
						throw exc;
					}

					AdvanceRetryTimer();
					return response;
				})
				.RetryWithBackoffStrategy(_maxRetries(),
					a => GetJitteredBackoffTime(),
					exc => {
						// Only back-off-worthy exceptions ask for a retry, and each one also
						// lengthens the shared delay used for the next wait.
						if (ExceptionShouldBeBackedOff(exc)) {
							BackOffRetryTimer(exc);
							return true;
						}

						return false;
					});
			return observable;
		}

		public abstract bool ResponseShouldBeBackedOff<T>([AllowNull] T response) where T : TResponse;
		public abstract Exception ConvertResponseToException<T>(T response) where T : TResponse;

		/// <summary>
		/// Ends the app-status subscription, after which IsServiceAvailable stops updating.
		/// </summary>
		public virtual void Dispose() => _subscriptions?.Dispose();

		#endregion Public Methods
	}
}
