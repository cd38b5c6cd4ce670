/*
 * Shows the view for one FeedbackCampaign.
 */
using Amazon.CloudDrive.Services.Feedback;

namespace Amazon.CloudDrive.UI.Feedback
{
    public interface IFeedbackViewService
    {
        void Show(FeedbackCampaign feedbackCampaign);
    }
}
