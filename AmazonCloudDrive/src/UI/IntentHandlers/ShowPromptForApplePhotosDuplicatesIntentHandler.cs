using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Asks once whether the likely duplicates of the Apple Photos library are to be left out of
    /// backups, and keeps the answer. The enumeration publishes the intent per batch until the
    /// prompt is seen, so it is marked seen before the dialog opens.
    /// </summary>
    public class ShowPromptForApplePhotosDuplicatesIntentHandler : AsyncIntentEventHandler<ShowPromptForApplePhotosDuplicatesIntent>
    {
        [AllowNull] private readonly ICustomerSettings _customerSettings;
        [AllowNull] private readonly IDialogService _dialogService;

        public ShowPromptForApplePhotosDuplicatesIntentHandler([AllowNull] ICustomerSettings customerSettings, [AllowNull] IDialogService dialogService)
        {
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        }

        protected override async Task ExecuteAsync(ShowPromptForApplePhotosDuplicatesIntent value)
        {
            if (_customerSettings.HasCustomerSeenApplePhotosDuplicatesPrompt)
            {
                return;
            }

            _customerSettings.HasCustomerSeenApplePhotosDuplicatesPrompt = true;

            var result = await _dialogService.ShowModalDialog(
                    Strings.clouddrive_desktop_preferences_filter_potentialduplicates_title,
                    Strings.clouddrive_desktop_preferences_filter_potentialduplicates_description)
                .ConfigureAwait(false);

            _customerSettings.FilterOutPotentialDuplicatesFromApplePhotosLibrary = result == DialogResult.PositiveActionClicked;
        }
    }
}
