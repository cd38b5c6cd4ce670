/*
 * Event carrying the trigger string that selects a feedback campaign; construction rejects null,
 * so CampaignTrigger is never null.
 */
namespace Amazon.CloudDrive.Services.Feedback
{
    using System;
    using Amazon.CloudDrive.Services.Events;
    using JetBrains.Annotations;

    public class FeedbackRequestEvent : ICloudDriveEvent
    {
        public FeedbackRequestEvent([NotNull]string trigger)
        {
            if (trigger == null) throw new ArgumentNullException("trigger", "[NullGuard] trigger is null.");

            CampaignTrigger = trigger;
        }

        public string CampaignTrigger { get; }
    }
}
