/*
 * Registers this desktop installation as an upload source for the signed-in customer and keeps the
 * returned source id in customer settings. InternalRun first sets up the account through one of
 * two services, which SetupAccount picks from a remote experiment treatment. Only after that call
 * succeeds does it send a SetupSource request built from customer, environment and app details.
 * The pair of calls is tried up to three times, and the loop stops early only when both return
 * success.
 */
using Amazon.CloudDrive.Services.CloudDrive.Model;
using System.IO;
using System;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Weblab;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    public class CustomerDeviceRegistrationTask : StartupTask
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly ICloudDriveAccountService _cloudDriveAccountService;
        private readonly ICloudDriveService _service;
        private readonly ICustomerInfo _customerInfo;
        private readonly IEnvironment _environment;
        private readonly IAppInfo _appInfo;
        private readonly IAppSettings _appSettings;
        private readonly IRemoteExperimentHelper _remoteExperimentHelper;

        public CustomerDeviceRegistrationTask(
            ICustomerSettings customerSettings,
            ICustomerInfo customerInfo,
            IEnvironment environment,
            IAppInfo appInfo,
            IAppSettings appSettings,
            ICloudDriveAccountService cloudDriveAccountService,
            ICloudDriveService service,
            IRemoteExperimentHelper remoteExperimentHelper)
        {
            Check.NotNull(customerSettings, nameof(customerSettings));
            Check.NotNull(customerInfo, nameof(customerInfo));
            Check.NotNull(environment, nameof(environment));
            Check.NotNull(appInfo, nameof(appInfo));
            Check.NotNull(appSettings, nameof(appSettings));
            Check.NotNull(cloudDriveAccountService, nameof(cloudDriveAccountService));
            Check.NotNull(service, nameof(service));
            Check.NotNull(remoteExperimentHelper, nameof(remoteExperimentHelper));

            _customerSettings = customerSettings;
            _cloudDriveAccountService = cloudDriveAccountService;
            _service = service;
            _customerInfo = customerInfo;
            _environment = environment;
            _appInfo = appInfo;
            _appSettings = appSettings;
            _remoteExperimentHelper = remoteExperimentHelper;
        }

        protected override async Task InternalRun(StartupContext args)
        {
            // There are three attempts in all. A non-success status from either call, or any
            // caught exception, moves on to the next attempt, and using up all attempts ends the
            // task without throwing.
            int maxRetryCount = 3;
            for (int attempt = 1; attempt <= maxRetryCount; attempt++)
            {
                try
                {
                    var setupResponse = await SetupAccount().ConfigureAwait(false);
                    if (setupResponse.IsSuccessStatusCode)
                    {
                        // The device class is fixed, and the platform is the OS model upper-cased
                        // with invariant culture rules.
                        var request = new SetupSourceRequest
                        {
                            customerId = _customerInfo.CustomerId,
                            deviceClass = "DESKTOP",
                            deviceFriendlyName = _customerSettings.DeviceName,
                            devicePlatform = _environment.OSModel.ToUpperInvariant(),
                            deviceSerialNumber = _appInfo.DeviceSerialId,
                            osVersion = _environment.OS,
                            sourceApplicationName = _appInfo.InternalAppName,
                            sourceVersion = _appInfo.Version,
                        };
                        var response = await _service.SetupSource(request).ConfigureAwait(false);
                        if (response.IsSuccessStatusCode)
                        {
                            // Saving the source id is what marks success, and the break skips the
                            // remaining attempts.
                            _customerSettings.DeviceSourceId = response?.Data.sourceId;
                            break;
                        }
                    }
                }
                catch (System.Net.Http.HttpRequestException e) when (e.InnerException is IOException ioException)
                {
                    // An IO failure on the first or second attempt is logged under Transfer with a
                    // fixed message. On the third attempt it is logged under App.
                    if (attempt == maxRetryCount)
                    {
                        App.WriteCrashLog(HealthMetrics.Crash.App, ioException);
                    }
                    else
                    {
                        App.WriteCrashLog(HealthMetrics.Crash.Transfer, ioException, "Unknown IO Exception");
                    }
                }
                catch (Exception e)
                {
                    // Any other exception, including an HttpRequestException with no IOException
                    // inside, is logged as an app crash, and the loop still goes on to the next
                    // attempt.
                    App.WriteCrashLog(HealthMetrics.Crash.App, e);
                }
            }
        }

        private Task<AmazonHttpResponse> SetupAccount()
        {
            // Only the exact treatment "T1" routes account setup to the account service. Any other
            // value goes through the general cloud drive service.
            string enableAccountOperationsOnCdas = _remoteExperimentHelper.GetTreatment(_appSettings.EnableAccountOperationsOnCdas);
            return enableAccountOperationsOnCdas == "T1" ? _cloudDriveAccountService.SetupAccount() : _service.SetupAccount();
        }
    }
}
