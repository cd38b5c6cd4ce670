using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents.Onboarding;
using Amazon.CloudDrive.UI.OnboardingWindow;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// "Other..." in the onboarding sync folder menu: lets the customer pick where the sync folder goes.
    /// </summary>
    public class ChooseSyncFolderIntentHandler : IntentEventHandler<ChooseSyncFolderIntent>
    {
        [AllowNull] private readonly LateBound<SyncOnboardingPageViewModel> _syncOnboardingPage;

        public ChooseSyncFolderIntentHandler([AllowNull] LateBound<SyncOnboardingPageViewModel> syncOnboardingPage)
        {
            _syncOnboardingPage = syncOnboardingPage ?? throw new ArgumentNullException(nameof(syncOnboardingPage));
        }

        protected override void Execute(ChooseSyncFolderIntent value)
        {
            _syncOnboardingPage().ChooseSyncFolder();
        }
    }
}
