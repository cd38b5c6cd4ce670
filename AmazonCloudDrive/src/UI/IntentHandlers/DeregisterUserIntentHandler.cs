/*
 * Signs the user out after confirmation from the preferences window. The dialog text comes from
 * GetUserConfirmation, which the preferences window service calls with its dialog service. Only on
 * the positive action does the handler disable sync, close the preferences window and then await
 * sign-out, in that order.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.PreferencesWindow;
using Autofac;
using Strings = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class DeregisterUserIntentHandler : AsyncIntentEventHandler<DeregisterUserIntent>
    {
        private readonly IPreferencesWindowService _preferencesWindowService;
        private readonly ICustomerSignOut _customerSignOut;
        private readonly IAppModeHandler _appModeHandler;

        public DeregisterUserIntentHandler(IPreferencesWindowService preferencesWindowService, ICustomerSignOut customerSignOut, IAppModeHandler appModeHandler)
        {
            _preferencesWindowService = preferencesWindowService ?? throw new ArgumentNullException(nameof(preferencesWindowService));
            _customerSignOut = customerSignOut ?? throw new ArgumentNullException(nameof(customerSignOut));
            _appModeHandler = appModeHandler ?? throw new ArgumentNullException(nameof(appModeHandler));
        }

        protected override async Task ExecuteAsync(DeregisterUserIntent value)
        {
            // The preferences window owns the dialog, so the prompt is shown over that window.
            var userChoice = await _preferencesWindowService.ShowModalDialog(ds => GetUserConfirmation(ds)).ConfigureAwait(false);
            // Any other result, such as cancel or dismissal, returns before any state changes.
            if (userChoice != DialogResult.PositiveActionClicked)
            {
                return;
            }

            // Sync is turned off and the window closed before sign-out begins, so sign-out starts
            // with sync already stopped.
            _appModeHandler.DisableSync();
            _preferencesWindowService.Close();
            await _customerSignOut.SignOut(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Static because it uses only the passed dialog service. It returns the user's button
        /// choice unchanged.
        /// </summary>
        private static async Task<DialogResult> GetUserConfirmation(IDialogService dialogService)
        {
            return await dialogService.ShowModalDialog(Strings.clouddrive_desktop_preferences_signout_dialog_title,
                                                       Strings.clouddrive_desktop_signout_message,
                                                       Strings.clouddrive_desktop_preferences_okButton,
                                                       Strings.clouddrive_desktop_cancel).ConfigureAwait(false);
        }
    }
}
