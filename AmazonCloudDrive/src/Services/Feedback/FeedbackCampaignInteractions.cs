/*
 * Keeps per-campaign feedback stats, keyed by campaign id, in a settings database: reads use
 * AutoGet with an empty dictionary as the default and writes use AutoSet.
 */
namespace Amazon.CloudDrive.Services.Feedback
{
    using System;
    using System.Collections.Generic;
    using Amazon.CloudDrive.Database;
    using Amazon.CloudDrive.Infrastructure;
    using JetBrains.Annotations; 

    public class FeedbackCampaignInteractions : ReloadSettingsOnChange, IFeedbackCampaignInteractions
    {
        private readonly ISettingsDatabase _db;
        public const string InteractionsFile = "feedback-campaign-interactions.json";

        public FeedbackCampaignInteractions([NotNull]ISettingsDatabase db)
        {
            if (db == null) throw new ArgumentNullException("db", "[NullGuard] db is null."); 

            _db = db;
            // The watcher is set up on the same database that backs LatestInteraction, after the
            // field is assigned.
            SetupWatcher(_db);
        }

        public IDictionary<string, FeedbackCampaignStats> LatestInteraction
        {
            get { return _db.AutoGet(new Dictionary<string, FeedbackCampaignStats>()); }
            set { _db.AutoSet(value); }
        }
    }
}
