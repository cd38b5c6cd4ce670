/*
 * Mutable counters for a feedback campaign: how many events were ignored, how often it was shown,
 * and when it was last shown.
 */
namespace Amazon.CloudDrive.Infrastructure
{
    using System;

    public class FeedbackCampaignStats
    {
        public FeedbackCampaignStats(int eventsIgnored, int timesShown, DateTimeOffset lastDateShown)
        {
            EventsIgnored = eventsIgnored;
            TimesShown = timesShown;
            LastDateShown = lastDateShown;
        }

        public int EventsIgnored { get; set; }

        public int TimesShown { get; set; }

        public DateTimeOffset LastDateShown { get; set; }
    }
}
