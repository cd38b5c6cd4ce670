/*
 * Opens the first-run window on its Get Started page when a LaunchGetStartedIntent arrives, and
 * records one business metric per launch.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.FtueWindow;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.IntentHandlers;

[UsedImplicitly]
public class LaunchGetStartedIntentHandler : AsyncIntentEventHandler<LaunchGetStartedIntent>
{
    public LaunchGetStartedIntentHandler(IFtueWindowService ftueWindowService)
    {
        _ftueWindowService = ftueWindowService;
    }

    protected override async Task ExecuteAsync(LaunchGetStartedIntent value)
    {
        // The metric is added before the dialog is awaited, so it is counted even if showing the
        // dialog throws or never completes.
        App.AddBusinessMetric(BusinessMetrics.FtueOpenGetStarted, 1);
        await _ftueWindowService.ShowDialog(FtueWindowSource.GetStarted).ConfigureAwait(false);
    }

    private readonly IFtueWindowService _ftueWindowService;
}
