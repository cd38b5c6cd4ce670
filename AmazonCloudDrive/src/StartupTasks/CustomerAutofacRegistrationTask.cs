using System;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.CloudDrive.StartupTasks
{
    /// <summary>
    /// Once signed in, reads the customer's profile and registers the customer, the customer's
    /// settings and campaign interactions for the rest of the app (CustomerSettingsAvailableEvent).
    /// </summary>
    public class CustomerAutofacRegistrationTask : StartupTask
    {
        private readonly IAuthService _authService;
        private readonly IPandaService _pandaService;

        public CustomerAutofacRegistrationTask(IAuthService authService, IPandaService pandaService)
        {
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
            _pandaService = pandaService ?? throw new ArgumentNullException(nameof(pandaService));
        }

        protected override async Task InternalRun(StartupContext args)
        {
            var accessToken = await _authService.GetAccessTokenAsync().ConfigureAwait(false);
            var profile = await _pandaService.GetUserProfileAsync(accessToken).ConfigureAwait(false);
            profile.RegisterCustomerAndCustomerSettingsWithAutoFac();
        }
    }
}
