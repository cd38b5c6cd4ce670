/*
 * Decides whether the cloud service is available by fetching a status resource over HTTP. A
 * Forbidden or NotFound status counts as available. Any other response body is read as JSON into
 * kill settings for the customer's region, and this device's dial-up value is compared against the
 * threshold in those settings. Every outcome goes through the IsAvailable setter, which publishes
 * an event to the subject. CheckAvailability, WaitUntilServiceIsAvailable and outside subscribers
 * consume those events.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using JetBrains.Annotations;
using NullGuard;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Serilog;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Infrastructure
{
    public class ServiceDetector : ReactiveLiteObject, IServiceDetector
    {
        bool _isAvailable;
        KillMessageSettings _avaialabilityMessage;

        readonly Subject<ServiceAvailabilityEventArgs> _serviceAvailabilitySubject;
        readonly ILogger _logger;
        readonly IAppInfo _appInfo;
        readonly ILocalization _localization;
        readonly HttpClient _httpClient;
        readonly INetworkDetector _networkDetector;

        /// <summary>
        /// Returns a new instance on every read.
        /// </summary>
        public static KillMessageSettings DefaultServiceUnavailableSettings => new KillMessageSettings()
        {
            Message = Strings.clouddrive_desktop_serviceunavailable_message,
            Information = Strings.clouddrive_desktop_serviceunavailable_info
        };

        public ServiceDetector(ILogger logger, IAppInfo appInfo, ILocalization localization, HttpClient httpClient, INetworkDetector networkDetector)
        {
            _logger = logger;
            _appInfo = appInfo;
            _localization = localization;
            _httpClient = httpClient;
            _networkDetector = networkDetector;
            // Starting as unavailable means WaitUntilServiceIsAvailable waits for the first
            // published true.
            _isAvailable = false;
            _serviceAvailabilitySubject = new Subject<ServiceAvailabilityEventArgs>();
        }

        /// <summary>
        /// For example, a device dial-up value of 40 against a threshold of 50 is unavailable and
        /// records a health metric, while a value of 50 or more is available.
        /// </summary>
        public bool IsServiceAvailableForCustomer(KillSettings settings)
        {
            string clientId = _appInfo.DeviceSerialId;
            uint dialupValue = clientId.ToDialupValue();
            bool isAvailable = dialupValue >= settings.DialUpValue;
            if (!isAvailable)
            {
                App.AddHealthMetric(HealthMetrics.CloudDriveService.Unavailable, 1);
            }

            return isAvailable;
        }

        public async Task ProcessKillSettings(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.NotFound)
            {
                // notfound indicates everything is okay 
                _avaialabilityMessage = null;
                IsAvailable = true;
                return;
            }

            // An empty object is used when there is no content or it cannot be read as JSON, so
            // KillSettings is always built.
            JObject killJsonObj = new JObject();

            if (response.Content != null)
            {
                JObject _killObject = await response.Content.TryReadAsJsonObjectAsync().ConfigureAwait(false);
                if (_killObject != null)
                {
                    killJsonObj = _killObject;
                }
            }
            
            var settings = new KillSettings(killJsonObj, _localization.CustomerRegion);
            if (IsServiceAvailableForCustomer(settings))
            {
                // The message is cleared before IsAvailable is set, so the event that is published
                // carries no message.
                _avaialabilityMessage = null;
                IsAvailable = true;
                return;
            }

            // The message must be assigned before IsAvailable, because the setter reads
            // _avaialabilityMessage into the event it publishes.
            _avaialabilityMessage = settings.GetRegionalKillMessageSettings(DefaultServiceUnavailableSettings);
            IsAvailable = false;
        }

        public bool IsAvailable
        {
            get => _isAvailable;
            private set
            {
                _logger.Information("ServiceAvailable={IsAvailable}", value);
                // The property-change notification fires only when the value changes, but the
                // subject publishes on every assignment, so repeated results still reach anyone
                // waiting.
                this.RaiseAndSetIfChanged(ref _isAvailable, value);
                _serviceAvailabilitySubject.OnNext(new ServiceAvailabilityEventArgs(value, _avaialabilityMessage));
            }
        }

        [CanBeNull]
        public KillMessageSettings AvailabilityMessage
        {
            get => _avaialabilityMessage;
        }
        public async Task<bool> CheckAvailability()
        {
            // When the network is down, false is returned without running the check and without
            // changing IsAvailable.
            bool isAvailableForNetwork = await _networkDetector.CheckAvailabilityAsync(isStartup : false).ConfigureAwait(false);
            if (!isAvailableForNetwork)
            {
                _logger.Information($"Network unavailable. Can't check for service unavailable file");
                return false;
            }

            var tcs = new TaskCompletionSource<bool>();

            // The subscription is made before the check starts so its published result cannot be
            // missed; TrySetResult ignores later events, and the using block ends the subscription
            // once the result is known.
            using (_serviceAvailabilitySubject.Subscribe(arg => tcs.TrySetResult(arg.IsAvailable)))
            {
                // InnerCheckAvailabilityAsync sets IsAvailable on every path, including each
                // exception path, so the awaited task always completes.
                Task _unusedTask = Task.Run(InnerCheckAvailabilityAsync);
                bool result = await tcs.Task.ConfigureAwait(false);
                return result;
            }
        }

        async Task InnerCheckAvailabilityAsync()
        {
            try
            {
                string killUrl = "https://service-status.example/kill/service.unavailable";
                HttpResponseMessage response = await _httpClient.GetAsync(killUrl).ConfigureAwait(false);
                await ProcessKillSettings(response).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                //Keep the last state; setting it again publishes it, so a waiting check ends.
                IsAvailable = _isAvailable;
            }
            catch (WebException)
            {
                // A WebException counts as unavailable and is not logged.
                IsAvailable = false;
            }
            catch (Exception e)
            {
                IsAvailable = false;
                _logger.Error(e, "Unknown service check failure");
            }
        }

        public IObservable<ServiceAvailabilityEventArgs> WaitUntilServiceIsAvailable(int timeoutMilliseconds)
        {
            // A value of -1 means no timeout.
            if (-1 != timeoutMilliseconds)
            {
                return WaitUntilServiceIsAvailable(TimeSpan.FromMilliseconds(timeoutMilliseconds));
            }
            return WaitUntilServiceIsAvailable();
        }

        public IObservable<ServiceAvailabilityEventArgs> WaitUntilServiceIsAvailable(TimeSpan timeout)
        {
            if (Timeout.InfiniteTimeSpan != timeout)
            {
                // On timeout, the fallback event carries IsAvailable as it was when this method
                // was called, not as it is when the timeout fires.
                return WaitUntilServiceIsAvailable().Timeout(timeout, Observable.Return(new ServiceAvailabilityEventArgs(IsAvailable)));
            }
            return WaitUntilServiceIsAvailable();
        }

        public IObservable<ServiceAvailabilityEventArgs> WaitUntilServiceIsAvailable()
        {
            if (IsAvailable)
            {
                _logger.Debug("Service is already available, no need to wait");
                return Observable.Return(new ServiceAvailabilityEventArgs(IsAvailable));
            }
            // The subject is hot, so only events published after subscription count; this
            // completes on the first available event and does not start a check itself.
            return _serviceAvailabilitySubject.Where(x => x.IsAvailable).FirstAsync();
        }

        public IDisposable Subscribe(IObserver<ServiceAvailabilityEventArgs> observer)
        {
            return _serviceAvailabilitySubject.Subscribe(observer);
        }
    }
}
