/*
 * Decides what a ShowYourPlanIntent opens by asking the upsell availability service whether the
 * upsell window should be displayed. If it should, the upsell dialog for the intent's upsell type
 * is started and left running. If not, the injected link command is run with the manage-storage
 * link. Execute itself is synchronous and returns before the dialog closes.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.Upsell;
using Amazon.CloudDrive.UI.UpsellWindow;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.IntentHandlers;

[UsedImplicitly]
public class ShowYourPlanIntentHandler : IntentEventHandler<ShowYourPlanIntent>
{
    public ShowYourPlanIntentHandler(LaunchCloudDriveLinkCommand launchCloudDriveLink, IUpsellWindowService upsellWindowService, IUpsellAvailabilityService upsellAvailabilityService)
    {
        _launchCloudDriveLink = launchCloudDriveLink;
        _upsellWindowService = upsellWindowService;
        _upsellAvailabilityService = upsellAvailabilityService;
    }

    /// <summary>
    /// Shows the upsell dialog when it is available, otherwise opens the manage storage page.
    /// </summary>
    protected override void Execute(ShowYourPlanIntent value)
    {
        if (_upsellAvailabilityService.ShouldDisplayUpsellWindow())
        {
            // The dialog task is not awaited; ObserveFaults keeps its exceptions from going
            // unobserved.
            ShowUpsellWindow(value.UpsellType).ObserveFaults();
        }
        else
        {
            OpenManageStorage();
        }
    }

    /// <summary>
    /// Wraps the service call in an async method, which gives Execute a single Task to hand to
    /// ObserveFaults.
    /// </summary>
    private async Task ShowUpsellWindow(UpsellType upsellType)
    {
        await _upsellWindowService.ShowDialog(upsellType).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs the command directly with the ManageStorage link, without checking upsell availability
    /// again.
    /// </summary>
    private void OpenManageStorage()
    {
        _launchCloudDriveLink.Execute(CloudDriveLink.ManageStorage);
    }

    private readonly LaunchCloudDriveLinkCommand _launchCloudDriveLink;
    private readonly IUpsellWindowService _upsellWindowService;
    private readonly IUpsellAvailabilityService _upsellAvailabilityService;
}
