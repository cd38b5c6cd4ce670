using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.Services.Feedback
{
    /// <summary>
    /// The campaigns of feedback-campaign.config, keyed by the trigger that shows them (the
    /// business metric "EVENT_PAGE_TAG"), reloaded when the worker rewrites the file.
    /// </summary>
    public class FeedbackCampaignSettings : ReloadSettingsOnChange, IFeedbackCampaignSettings
    {
        private readonly ISettingsDatabase _db;

        public FeedbackCampaignSettings(ISettingsDatabase db)
        {
            _db = db ?? throw new ArgumentNullException(nameof(db), "[NullGuard] db is null.");

            SetupWatcher(_db);
        }

        public IDictionary<string, FeedbackCampaign> Campaigns => _db.AutoGet(new Dictionary<string, FeedbackCampaign>());

        public int IntervalBetweenFeedbackCampaignInDays => _db.AutoGet(30);
    }
}
