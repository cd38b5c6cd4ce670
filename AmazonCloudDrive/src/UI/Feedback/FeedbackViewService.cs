/*
 * Rejects a null campaign; any other campaign goes to the drive window service, which displays the
 * feedback panel.
 */
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.UI.DriveWindow;
using System;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.UI.Feedback
{
    public class FeedbackViewService : IFeedbackViewService
    {
        private readonly IDriveWindowService _driveWindowService;

        public FeedbackViewService([NullGuard.NullGuardIgnore]IDriveWindowService driveWindowService)
        {
            _driveWindowService = driveWindowService ?? throw new ArgumentNullException(nameof(driveWindowService));
        }

        public void Show([NullGuard.NullGuardIgnore] FeedbackCampaign feedbackCampaign)
        {
            // Checking here makes a null fail at this call instead of inside the window service.
            if (feedbackCampaign == null)
            {
                throw new ArgumentNullException(nameof(feedbackCampaign));
            }
            _driveWindowService.ShowFeedback(feedbackCampaign);

        }
    }
}
