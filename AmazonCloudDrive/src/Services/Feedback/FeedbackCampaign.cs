using System;

namespace Amazon.CloudDrive.Services.Feedback
{
    /// <summary>
    /// One campaign of the feedback-campaign settings: shown between StartDate and EndDate to the
    /// devices whose dial-up value is below DialUpValue, after NumEventsToIgnore ignored triggers,
    /// at most MaxRepeatCount times.
    /// </summary>
    public class FeedbackCampaign
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public DateTimeOffset StartDate { get; set; }

        public DateTimeOffset EndDate { get; set; }

        public int MaxRepeatCount { get; set; }

        public int NumEventsToIgnore { get; set; }

        public int DialUpValue { get; set; }
    }
}
