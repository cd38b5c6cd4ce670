/*
 * Feedback actions: send a result, cancel a campaign, or request one by identifier string.
 */
namespace Amazon.CloudDrive.Services.Feedback
{
    public interface IFeedbackService
    {
        void SendFeedback(FeedbackResult feedbackResult);
        void Cancel(FeedbackCampaign campaignIdentifier);
        void RequestFeedback(string campaignIdentifier);
    }
}
