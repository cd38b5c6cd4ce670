/*
 * Works out the account's status and reacts to it before the rest of the app continues. It first
 * asks the endpoints call whether a customer exists and stops there if not. Otherwise it fetches
 * account info from one of two services, picked by an experiment treatment, and parses the status
 * text. It stores the result on the shared account info object, records a health metric and, for
 * states other than active, shows a non-closeable error prompt. Callers pass the returned status
 * to IsAccountValid to decide whether to go on, and SignOut records a metric before handing off to
 * the sign-out helper.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive.Model.CloudDriveAccountService;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.UI;
using Serilog;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    public class AccountStatusValidator : IAccountStatusValidator
    {
        private readonly IAccountInfo _accountInfo;
        private readonly IAppSettings _appSettings;
        private readonly ICloudDriveAccountService _cloudDriveAccountService;
        private readonly ICloudDriveService _cloudDriveService;
        private readonly IDialogService _dialogService;
        private readonly ILogger _logger;
        private readonly IRemoteExperimentHelper _remoteExperimentHelper;
        private readonly ICustomerSignOut _signOutHelper;

        public AccountStatusValidator(IAccountInfo accountInfo, IAppSettings appSettings, ICloudDriveAccountService cloudDriveAccountService, ICloudDriveService cloudDriveService, IRemoteExperimentHelper remoteExperimentHelper, ICustomerSignOut signOutHelper, IDialogService dialogService, ILogger logger)
        {
            _accountInfo = accountInfo ?? throw new ArgumentNullException(nameof(accountInfo));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _cloudDriveAccountService = cloudDriveAccountService ?? throw new ArgumentNullException(nameof(cloudDriveAccountService));
            _cloudDriveService = cloudDriveService ?? throw new ArgumentNullException(nameof(cloudDriveService));
            _remoteExperimentHelper = remoteExperimentHelper ?? throw new ArgumentNullException(nameof(remoteExperimentHelper));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _signOutHelper = signOutHelper ?? throw new ArgumentNullException(nameof(signOutHelper));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<AccountInfoStatus> ValidateAccountStatus()
        {
            var preferenceResponse = await _cloudDriveService.GetEndpoints().ConfigureAwait(false);
            // Comparing a bool? to false is true only when the value is present and false, so a
            // null Data or a null customerExists falls through to the account-info lookup instead
            // of returning NONE.
            if (preferenceResponse.Data?.customerExists == false)
            {
                App.AddHealthMetric(HealthMetrics.AccountStatus.None);
                return AccountInfoStatus.NONE;
            }

            var status = await GetAccountStatus().ConfigureAwait(false);
            _logger.Information($"Current account status {status}");
            switch (status)
            {
                // Default shares the active branch, so any status not listed below, such as NONE
                // if the service ever reported it, is recorded under the Active metric with no
                // dialog.
                case AccountInfoStatus.ACTIVE:
                default:
                    App.AddHealthMetric(HealthMetrics.AccountStatus.Active);
                    break;
                case AccountInfoStatus.LOCKED:
                    App.AddHealthMetric(HealthMetrics.AccountStatus.Locked);
                    // The status is returned only after this awaited prompt task completes; a
                    // locked account still returns LOCKED so the caller decides what happens next.
                    await _dialogService.ShowModalPrompt(Strings.clouddrive_desktop_lockedaccount_title, Strings.clouddrive_desktop_lockedaccount_subtitle, Strings.clouddrive_desktop_preferences_okButton, closeable: false, icon: DialogIcon.Error).ConfigureAwait(false);
                    break;
                case AccountInfoStatus.DELETE_IN_PROGRESS:
                    App.AddHealthMetric(HealthMetrics.AccountStatus.DeleteInProgress);
                    await ShowUnsupportedStateDialog().ConfigureAwait(false);
                    break;
                // These four states share one Error metric and the same generic dialog used for
                // delete-in-progress.
                case AccountInfoStatus.PRECREATED:
                case AccountInfoStatus.REPARTITIONING_TO_BE_DELETED:
                case AccountInfoStatus.MIGRATED:
                case AccountInfoStatus.ERROR:
                    App.AddHealthMetric(HealthMetrics.AccountStatus.Error);
                    await ShowUnsupportedStateDialog().ConfigureAwait(false);
                    break;
            }

            return status;
        }

        /// <summary>
        /// NONE counts as valid, so the no-customer path from ValidateAccountStatus lets startup
        /// continue just as ACTIVE does.
        /// </summary>
        public bool IsAccountValid(AccountInfoStatus status)
        {
            return status == AccountInfoStatus.ACTIVE || status == AccountInfoStatus.NONE;
        }

        public async Task SignOut(bool shouldRestart = false)
        {
            App.AddHealthMetric(HealthMetrics.Startup.SignOut);
            await _signOutHelper.SignOut(shouldRestart);
        }

        /// <summary>
        /// Never throws: a parse failure or any exception along the way becomes ERROR.
        /// </summary>
        private async Task<AccountInfoStatus> GetAccountStatus()
        {
            try
            {
                var accountInfoResponse = await GetAccountInfo().ConfigureAwait(false);
                // Parsing ignores case, so "active" or "Active" both give ACTIVE; text that
                // matches no member makes success false and the stored status ERROR.
                bool success = Enum.TryParse(accountInfoResponse.Data.Status, true, out AccountInfoStatus accountStatus);
                // The injected IAccountInfo must be the concrete AccountInfo to set Status; any
                // other implementation throws InvalidCastException here, which the catch below
                // turns into ERROR without storing anything.
                var accountInfo = (AccountInfo)_accountInfo;
                accountInfo.Status = success ? accountStatus : AccountInfoStatus.ERROR;
                return accountInfo.Status;
            }
            catch (Exception e)
            {
                // Also catches a null Data in the response, which throws when Status is read
                // above.
                _logger.Error(e, string.Empty);
                return AccountInfoStatus.ERROR;
            }
        }

        /// <summary>
        /// Only the exact, case-sensitive treatment string "T1" routes to the account service; any
        /// other value, including null, uses the cloud drive service.
        /// </summary>
        private Task<AmazonHttpResponse<GetAccountInfoResponse>> GetAccountInfo()
        {
            var treatment = _remoteExperimentHelper.GetTreatment(_appSettings.EnableAccountOperationsOnCdas);
            if (treatment == "T1")
            {
                _logger.Information("GetAccountInfo using CDAS ({Treatment})", treatment);
                return _cloudDriveAccountService.GetAccountInfo();
            }
            return _cloudDriveService.GetAccountInfo();
        }

        /// <summary>
        /// Shared by the delete-in-progress and error states so they show identical text and a
        /// non-closeable error icon.
        /// </summary>
        private async Task ShowUnsupportedStateDialog()
        {
            await _dialogService.ShowModalPrompt(Strings.clouddrive_desktop_kill_message, Strings.clouddrive_desktop_crashfrequency_kill_message, Strings.clouddrive_desktop_preferences_okButton, closeable: false, icon: DialogIcon.Error).ConfigureAwait(false);
        }
    }
}
