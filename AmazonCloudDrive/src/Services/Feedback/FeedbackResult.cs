namespace Amazon.CloudDrive.Services.Feedback
{
    /// <summary>
    /// The rating the customer gave a campaign.
    /// </summary>
    public class FeedbackResult
    {
        public FeedbackResult(FeedbackCampaign campaign, int rating)
        {
            Campaign = campaign;
            Rating = rating;
        }

        public FeedbackCampaign Campaign { get; }

        public int Rating { get; }
    }
}
